// Stand-in for the SIMPL# logger (Crestron.SimplSharp.CrestronLogger): hands its lines to .NET tracing.
using System.Diagnostics;

namespace Crestron.SimplSharp.CrestronLogger
{
    public enum LoggerModeEnum
    {
        RM
    }

    public static class CrestronLogger
    {
        static uint _level;

        public static void Initialize(uint debugLevel, bool logToConsole, LoggerModeEnum mode) { _level = debugLevel; }

        public static void WriteToLog(string message, uint level)
        {
            if (level <= _level) Trace.WriteLine(message);
        }

        public static void ForceFlush() { Trace.Flush(); }
    }
}
