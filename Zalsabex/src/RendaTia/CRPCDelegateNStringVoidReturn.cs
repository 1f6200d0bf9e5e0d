/*
 * Defines a callback type that takes one SimplSharpString and returns nothing.
 */
using Crestron.SimplSharp;

namespace RendaTia
{
	public delegate void DELEGATESTRING (SimplSharpString s);
}
