using System;
using Zalsabex.Moo;

namespace Zalsabex.Api
{
    /// <summary>
    /// A server reply that is not a success; the message is the reply's name.
    /// </summary>
    public class ZalsabexApiException : Exception
    {
        public ZalsabexApiException(MooMessage message) : base(message.Name)
        {
        }
    }
}
