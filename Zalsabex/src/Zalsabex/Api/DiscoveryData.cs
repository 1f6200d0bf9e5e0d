using System.Collections.Generic;
using Crestron.SimplSharp;

namespace Zalsabex.Api
{
    /// <summary>
    /// Where a discovered server listens, read from its discovery reply: "unique_id", "tcp_port"
    /// (MOO), "http_port" (images) and an optional "is_dev".
    /// </summary>
    public sealed class DiscoveryData
    {
        public IPAddress IPAddress { get; private set; }
        public int TcpPort { get; private set; }
        public int HttpPort { get; private set; }
        public string UniqueId { get; private set; }
        public bool IsDev { get; private set; }

        /// <summary>
        /// A reply without a unique id, or with a port that is missing or not 1..65535, is not
        /// taken.
        /// </summary>
        public static bool TryParse(IPAddress ip, Dictionary<string, string> map, out DiscoveryData data)
        {
            data = null;
            string unique_id, is_dev;
            int tcp_port, http_port;
            if (!map.TryGetValue("unique_id", out unique_id) || string.IsNullOrEmpty(unique_id))
                return false;
            if (!TryGetPort(map, "tcp_port", out tcp_port) || !TryGetPort(map, "http_port", out http_port))
                return false;
            map.TryGetValue("is_dev", out is_dev);
            data = new DiscoveryData { IPAddress = ip, TcpPort = tcp_port, HttpPort = http_port, UniqueId = unique_id, IsDev = is_dev == "true" };
            return true;
        }

        static bool TryGetPort(Dictionary<string, string> map, string key, out int port)
        {
            string s;
            port = 0;
            return map.TryGetValue(key, out s) && int.TryParse(s, out port) && port > 0 && port <= 65535;
        }
    }
}
