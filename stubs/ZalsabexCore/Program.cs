// Stand-in for the music server (a server that commands audio players): a plain console program
// that plays the server's part for the extension, from the zones and browse tree in zones.json and
// browse.json beside it. Options: --address A (127.0.0.2), --tcp-port N (9100), --http-port N
// (9101), --core-id ID (zalsabex-core).
using System;
using System.Threading;

namespace ZalsabexCore
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Options();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--address": options.Address = args[i + 1]; break;
                    case "--tcp-port": options.TcpPort = int.Parse(args[i + 1]); break;
                    case "--http-port": options.HttpPort = int.Parse(args[i + 1]); break;
                    case "--core-id": options.CoreId = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option: " + args[i]); return 2;
                }
            }
            var server = new CoreServer(options);
            server.Log += Console.WriteLine;
            server.Start();
            Console.WriteLine("stand-in server {0} on {1}: MOO tcp {2}, http {3}, SOOD udp 9003", options.CoreId, options.Address, options.TcpPort, options.HttpPort);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Dispose();
            return 0;
        }
    }
}
