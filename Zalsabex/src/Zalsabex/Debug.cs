/*
 * Gates console output on one static switch. Every level-tagged helper adds its tag and passes the
 * text to WriteLine, which prints through CrestronConsole only while Enable is true.
 */
using System;
using Crestron.SimplSharp;

namespace Zalsabex
{
    public static class Debug
    {
        /// <summary>
        /// Off by default. While false, no Write call prints anything, though each helper still
        /// builds its prefixed string first.
        /// </summary>
        public static bool Enable = false;

        public static void WriteLine(string s)
        {
			if (Enable) {CrestronConsole.PrintLine(s);}
        }
        public static void WriteLine(string s, params object[] os)
        {
            // string.Format runs only after the Enable check, so a disabled call never formats its
            // arguments.
            if (Enable) { CrestronConsole.PrintLine(string.Format(s, os)); }
        }

        public static void WriteInfo(string s)
        {
            WriteLine("[info] " + s);
        }
        public static void WriteInfo(string s, params object[] args)
        {
            WriteLine("[info] " + s, args);
        }
        public static void WriteTrace(string s)
        {
            WriteLine("[trace] " + s);
        }
        public static void WriteTrace(string s, params object[] args)
        {
            WriteLine("[trace] " + s, args);
        }
        public static void WriteDebug(string s)
        {
            WriteLine("[debug] " + s);
        }
        public static void WriteDebug(string s, params object[] args)
        {
            WriteLine("[debug] " + s, args);
        }
        public static void WriteWarning(string s)
        {
            WriteLine("[warning] " + s);
        }
        public static void WriteWarning(string s, params object[] args)
        {
            WriteLine("[warning] " + s, args);
        }
        public static void WriteException(string s, Exception e)
        {
            // Appends the exception's full ToString after a colon, which includes its type,
            // message and stack trace.
            WriteLine("[exception] " + s + ":" + e.ToString());
        }
        public static void WriteError(string s, Exception e)
        {
            WriteLine("[error ] " + s + ":" + e.ToString());
        }
    }
}
