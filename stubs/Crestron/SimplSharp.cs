// Stand-in for the SIMPL# processor runtime (Crestron.SimplSharp): only the members this program
// calls, each handing its work to .NET. The stand-in processor has one network adapter, the LAN
// adapter, at 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Crestron.SimplSharp
{
    public class SimplSharpString
    {
        readonly string _s;
        public SimplSharpString(string s) { _s = s; }
        public static implicit operator SimplSharpString(string s) { return new SimplSharpString(s); }
        public override string ToString() { return _s; }
    }

    public static class CrestronConsole
    {
        public static void PrintLine(string s) { Console.WriteLine(s); }
        public static void PrintLine(string format, params object[] args) { Console.WriteLine(format, args); }
    }

    public delegate void CTimerCallbackFunction(object userSpecific);

    /// <summary>One-shot timer; the processor logs an exception thrown by a callback and goes on.</summary>
    public class CTimer
    {
        static readonly HashSet<CTimer> _running = new HashSet<CTimer>();
        readonly Timer _timer;

        /// <summary>
        /// This stub has no Stop, Reset or Dispose, so a pending callback cannot be cancelled; the
        /// SIMPL# CTimer has all three.
        /// </summary>
        public CTimer(CTimerCallbackFunction callback, long dueTime)
        {
            lock (_running) _running.Add(this);
            _timer = new Timer(_ =>
            {
                lock (_running) _running.Remove(this);
                _timer.Dispose();
                Runtime.Run(() => callback(null));
            }, null, Timeout.Infinite, Timeout.Infinite);
            _timer.Change(Math.Max(0, dueTime), Timeout.Infinite);
        }
    }

    public class CEvent
    {
        readonly EventWaitHandle _handle;
        public CEvent() : this(false, false) { }
        public CEvent(bool autoReset, bool initialState)
        {
            _handle = new EventWaitHandle(initialState, autoReset ? EventResetMode.AutoReset : EventResetMode.ManualReset);
        }
        public bool Set() { return _handle.Set(); }
        public bool Reset() { return _handle.Reset(); }
        public bool Wait() { return _handle.WaitOne(); }
        public bool Wait(int timeOutInMs) { return _handle.WaitOne(timeOutInMs); }
        public void Close() { _handle.Close(); }
    }

    public class CMutex
    {
        readonly Mutex _mutex = new Mutex();
        public bool WaitForMutex() { return _mutex.WaitOne(); }
        public void ReleaseMutex() { _mutex.ReleaseMutex(); }
        public void Close() { _mutex.Close(); }
    }

    /// <summary>
    /// Empty in this stub; the SIMPL# class has Enter, Leave and TryEnter.
    /// </summary>
    public class CCriticalSection
    {
    }

    public class IPAddress
    {
        internal readonly System.Net.IPAddress Address;
        IPAddress(System.Net.IPAddress address) { Address = address; }
        public static IPAddress Parse(string s) { return new IPAddress(System.Net.IPAddress.Parse(s)); }
        public override string ToString() { return Address.ToString(); }
    }

    public class IPEndPoint
    {
        public IPEndPoint(IPAddress address, int port) { Address = address; Port = port; }
        public IPAddress Address { get; private set; }
        public int Port { get; private set; }
        internal System.Net.IPEndPoint ToSystem() { return new System.Net.IPEndPoint(Address.Address, Port); }
        public override string ToString() { return Address + ":" + Port; }
    }

    public enum EthernetAdapterType
    {
        EthernetUnknownAdapter,
        EthernetLANAdapter,
        EthernetWANAdapter
    }

    public static class CrestronEthernetHelper
    {
        public enum ETHERNET_PARAMETER_TO_GET
        {
            GET_CURRENT_IP_ADDRESS
        }

        /// <summary>The stand-in processor has only the LAN adapter; asking for another throws.</summary>
        public static short GetAdapterdIdForSpecifiedAdapterType(EthernetAdapterType type)
        {
            if (type != EthernetAdapterType.EthernetLANAdapter)
                throw new ArgumentException("adapter not present: " + type);
            return 0;
        }

        public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapterId)
        {
            return "127.0.0.1";
        }
    }

    /// <summary>How the processor runs a user callback: an exception is printed, not thrown on.</summary>
    internal static class Runtime
    {
        internal static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.Error.WriteLine("[runtime] callback exception: " + e); }
        }
    }
}
