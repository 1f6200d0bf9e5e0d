using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZalsabexCore;

namespace Tests
{
    /// <summary>
    /// The running system, shared by every test that needs it (the module maps, the SOOD singleton
    /// and UDP 9003 are process-wide): the stand-in server in-process, and the start's control
    /// system with four device modules (three get an output), made ready as at program start: the
    /// device modules first, then the system module.
    /// </summary>
    public class SystemFixture : IDisposable
    {
        public readonly CoreServer Server;
        public readonly ControlSystem.ControlSystem System;
        public readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>();
        public readonly ConcurrentQueue<string> ServerLog = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

        public SystemFixture()
        {
            var dir = Path.Combine(Path.GetTempPath(), "zalsabex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            ThreadPool.SetMinThreads(32, 32);
            Server = new CoreServer(new Options { TcpPort = 9110, HttpPort = 9111 });
            Server.Log += ServerLog.Enqueue;
            Server.Start();

            System = new ControlSystem.ControlSystem(new[] { "Kitchen", "Office", "Patio", "Spare" });
            System.Output += line =>
            {
                Lines.Enqueue(line);
                var eq = line.IndexOf(" = ");
                Values[line.Substring(0, eq)] = line.Substring(eq + 3);
            };
            for (int i = 1; i <= 4; i++) System.Input(i + " READY 1");
            System.Input("system READY 1");
            for (int i = 1; i <= 3; i++) WaitFor(i + " ISAVAILABLE_FB", "1");
        }

        public static void Until(Func<bool> condition, string what, int ms = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new Xunit.Sdk.XunitException("timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        public string Value(string key)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : null;
        }

        public void WaitFor(string key, string value) { Until(() => Value(key) == value, key + " = " + value + " (is " + Value(key) + ")"); }

        public void WaitForLog(string text) { Until(() => ServerLog.Any(l => l.Contains(text)), "server log: " + text + "\n" + string.Join("\n", ServerLog.Reverse().Take(8))); }

        /// <summary>A button press: the input goes to 1, then back to 0.</summary>
        public void Press(int zone, string signal)
        {
            System.Input(zone + " " + signal + " 1");
            System.Input(zone + " " + signal + " 0");
        }

        public void Dispose() { Server.Dispose(); }
    }

    [CollectionDefinition("system")]
    public class SystemCollection : ICollectionFixture<SystemFixture> { }
}
