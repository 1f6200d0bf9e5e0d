// Stand-in for the music server: SOOD answers, MOO over TCP, and images over HTTP. It keeps the
// zones' state and applies every request to it; it is not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Zalsabex;
using Zalsabex.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Moo;

namespace ZalsabexCore
{
    public class Options
    {
        public string Address = "127.0.0.2";
        public int TcpPort = 9100;
        public int HttpPort = 9101;
        public string CoreId = "zalsabex-core";
        public string DataDir = AppContext.BaseDirectory;
    }

    public class CoreServer : IDisposable
    {
        const string Group = "239.255.90.90";
        const int SoodPort = 9003;
        /// <summary>A blank 1x1 PNG: the only image this stand-in has.</summary>
        public static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
        public static readonly string[] ProvidedServices = {
            "com.roonlabs.transport:2", "com.roonlabs.image:1", "com.roonlabs.browse:1", "com.roonlabs.crestron:1", "com.roonlabs.ping:1" };

        readonly Options _options;
        readonly List<Socket> _sockets = new List<Socket>();
        readonly HttpListener _http = new HttpListener();
        /// <summary>Zone subscriptions by subscription key: the link and the request that Changed goes on.</summary>
        readonly Dictionary<string, KeyValuePair<Link, string>> _zone_subscriptions = new Dictionary<string, KeyValuePair<Link, string>>();

        public readonly object Lock = new object();
        public readonly Zones Zones;
        public readonly Browser Browser;
        public readonly HashSet<string> ImageKeys = new HashSet<string>();
        public readonly List<Link> Links = new List<Link>();
        public event Action<string> Log;

        public CoreServer(Options options)
        {
            _options = options;
            var zones = JSON.JsonDecode(File.ReadAllText(Path.Combine(options.DataDir, "zones.json")));
            var tree = JSON.JsonDecode(File.ReadAllText(Path.Combine(options.DataDir, "browse.json")));
            FindImageKeys(zones);
            FindImageKeys(tree);
            Zones = new Zones(zones.GetList("zones"));
            Browser = new Browser((JDictionary)tree, Zones);
        }

        void FindImageKeys(object node)
        {
            if (node is JDictionary d)
                foreach (var kv in d)
                    if ((string)kv.Key == "image_key") ImageKeys.Add((string)kv.Value); else FindImageKeys(kv.Value);
            else if (node is JList l)
                foreach (var x in l) FindImageKeys(x);
        }

        internal void Print(string format, params object[] args)
        {
            var h = Log;
            if (h != null) h(string.Format(format, args));
        }

        public void Start()
        {
            var mcast = Udp(new IPEndPoint(IPAddress.Parse(Group), SoodPort));
            mcast.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(Group), IPAddress.Loopback));
            var ucast = Udp(new IPEndPoint(IPAddress.Parse(_options.Address), SoodPort));
            ReceiveSood(mcast, ucast, "multicast");
            ReceiveSood(ucast, ucast, "unicast");

            var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Crestron.SimplSharp.CrestronSockets.Sockets.ReuseAddress(listener);
            listener.Bind(new IPEndPoint(IPAddress.Parse(_options.Address), _options.TcpPort));
            listener.Listen(16);
            _sockets.Add(listener);
            Task.Run(async () =>
            {
                while (true)
                {
                    var link = new Link(this, await listener.AcceptAsync());
                    lock (Lock) Links.Add(link);
                    link.Run();
                }
            });

            _http.Prefixes.Add("http://" + _options.Address + ":" + _options.HttpPort + "/");
            _http.Start();
            Task.Run(ServeHttp);
        }

        Socket Udp(IPEndPoint bind)
        {
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Crestron.SimplSharp.CrestronSockets.Sockets.ReuseAddress(s);
            s.Bind(bind);
            _sockets.Add(s);
            return s;
        }

        /// <summary>Answers each query for the server's service id from the unicast socket.</summary>
        void ReceiveSood(Socket from, Socket reply, string kind)
        {
            Task.Run(async () =>
            {
                var buf = new byte[65536];
                while (true)
                {
                    SocketReceiveFromResult r;
                    try { r = await from.ReceiveFromAsync(new ArraySegment<byte>(buf), SocketFlags.None, new IPEndPoint(IPAddress.Any, 0)); }
                    catch (Exception) { return; }
                    var query = ParseSood(buf, r.ReceivedBytes);
                    string sid, tid;
                    if (query == null || !query.TryGetValue("query_service_id", out sid) || sid != Discovery.ServiceId.ToString()) continue;
                    query.TryGetValue("_tid", out tid);
                    var answer = new Dictionary<string, string> {
                        { "service_id", Discovery.ServiceId.ToString() }, { "unique_id", _options.CoreId }, { "display_name", "Zalsabex stand-in" },
                        { "tcp_port", _options.TcpPort.ToString() }, { "http_port", _options.HttpPort.ToString() }, { "_tid", tid } };
                    reply.SendTo(SOODUtils.Build(SOODUtils.TYPE_RESPONSE, answer), r.RemoteEndPoint);
                    Print("sood: {0} query from {1}, answered", kind, r.RemoteEndPoint);
                }
            });
        }

        /// <summary>A SOOD query's key/value pairs, or null for anything else.</summary>
        static Dictionary<string, string> ParseSood(byte[] b, int n)
        {
            if (n < 6 || Encoding.ASCII.GetString(b, 0, 4) != "SOOD" || b[4] != 2 || b[5] != SOODUtils.TYPE_QUERY) return null;
            var map = new Dictionary<string, string>();
            for (int pos = 6; pos < n;)
            {
                int klen = b[pos++];
                if (klen == 0 || pos + klen + 2 > n) return null;
                var key = Encoding.UTF8.GetString(b, pos, klen);
                pos += klen;
                int vlen = (b[pos] << 8) | b[pos + 1];
                pos += 2;
                if (vlen == 0xffff) { map[key] = null; continue; }
                if (pos + vlen > n) return null;
                map[key] = Encoding.UTF8.GetString(b, pos, vlen);
                pos += vlen;
            }
            return map;
        }

        async Task ServeHttp()
        {
            while (true)
            {
                var cx = await _http.GetContextAsync();
                var path = cx.Request.Url.AbsolutePath;
                var key = path.StartsWith("/api/image/") ? path.Substring("/api/image/".Length) : null;
                using (var response = cx.Response)
                {
                    if (key != null && ImageKeys.Contains(key))
                    {
                        response.ContentType = "image/png";
                        response.OutputStream.Write(BlankPng, 0, BlankPng.Length);
                    }
                    else response.StatusCode = 404;
                }
                Print("http: GET {0} -> {1}", path, key != null && ImageKeys.Contains(key) ? 200 : 404);
            }
        }

        /// <summary>Handles one request from the extension, under the lock.</summary>
        internal void Handle(Link link, MooMessage req)
        {
            var body = req.ContentType == "application/json" ? JSON.JsonDecode(req.Content.AsString()) as JDictionary : null;
            var slash = req.Name.IndexOf('/');
            var service = slash < 0 ? req.Name : req.Name.Substring(0, slash);
            var method = slash < 0 ? "" : req.Name.Substring(slash + 1);
            Print("moo: {0} {1}", req.Name, body == null ? "" : body.ToOneLine());
            lock (Lock)
            {
                try
                {
                    switch (service.Split(':')[0])
                    {
                        case "com.roonlabs.registry": Register(link, req, body); break;
                        case "com.roonlabs.ping": link.Reply(req, MooVerb.Complete, "Success", null); break;
                        case "com.roonlabs.image": GetImage(link, req, body); break;
                        case "com.roonlabs.browse":
                            var changes = new Changes();
                            string name = "InvalidRequest";
                            var result = method == "browse" ? Browser.Browse(body, changes, out name) : method == "load" ? Browser.Load(body, out name) : null;
                            link.Reply(req, MooVerb.Complete, result == null ? "InvalidRequest" : name, result);
                            Broadcast(changes);
                            break;
                        case "com.roonlabs.transport": Transport(link, req, method, body); break;
                        default: link.Reply(req, MooVerb.Complete, "NotSupported", new JDictionary("message", "no such service: " + service)); break;
                    }
                }
                catch (JSONException e)
                {
                    link.Reply(req, MooVerb.Complete, "InvalidRequest", new JDictionary("message", e.Message));
                }
            }
        }

        void Register(Link link, MooMessage req, JDictionary body)
        {
            var missing = body.GetStringList("required_services").Where(x => !ProvidedServices.Contains(x)).ToList();
            if (missing.Count > 0)
            {
                link.Reply(req, MooVerb.Complete, "NotCompatible", new JDictionary("message", "not provided: " + string.Join(", ", missing)));
                return;
            }
            link.ExtensionId = body.GetString("extension_id");
            link.Provided = body.GetStringList("provided_services");
            // Any compatible extension is registered at once here, with the token it sent or a new
            // one; the real server answers only after a user enables the extension.
            link.Reply(req, MooVerb.Complete, "Registered", new JDictionary {
                { "core_id", _options.CoreId }, { "display_name", "Zalsabex stand-in" }, { "display_version", "1.0" },
                { "token", body.GetOptString("token") ?? Guid.NewGuid().ToString() },
                { "provided_services", new JList(ProvidedServices) }, { "http_port", _options.HttpPort } });
            Print("registered {0}, it provides {1}", link.ExtensionId, string.Join(", ", link.Provided));

            if (link.Provided.Contains("com.roonlabs.pairing:1"))
                link.Request("com.roonlabs.pairing:1/pair", null, m => Print("pair: {0}", m.Name));
            if (link.Provided.Contains("com.roonlabs.ping:1"))
                link.Request("com.roonlabs.ping:1/ping", null, m => Print("ping answered: {0}", m.Name));
            if (link.Provided.Contains("com.roonlabs.settings:1"))
                link.Request("com.roonlabs.settings:1/subscribe_settings", new JDictionary("subscription_key", "settings"), m => SettingsChanged(link, m));
            foreach (var svc in new[] { "com.roonlabs.sourcecontrol:1", "com.roonlabs.volumecontrol:1" })
                if (link.Provided.Contains(svc))
                {
                    var controls = link.Controls[svc] = new Dictionary<string, JDictionary>();
                    link.Request(svc + "/subscribe_controls", new JDictionary("subscription_key", "controls"), m => ControlsChanged(svc, controls, m));
                }
        }

        /// <summary>
        /// Each zone line of the settings page that has no output yet is saved with the next output
        /// that no line holds.
        /// </summary>
        void SettingsChanged(Link link, MooMessage m)
        {
            if (m.Name != "Subscribed" && m.Name != "Changed") return;
            var settings = m.ContentAsJSON().GetJDictionary("settings");
            var values = settings.GetJDictionary("values");
            var used = new HashSet<string>(values.Values.Select(v => (v as JDictionary)?.GetOptString("output_id")).Where(x => !string.IsNullOrEmpty(x)));
            bool changed = false;
            lock (Lock)
                foreach (var line in settings.GetList("layout").Cast<JDictionary>().Where(x => x.GetString("type") == "zone"))
                {
                    var key = line.GetString("setting");
                    object value;
                    if (values.TryGetValue(key, out value) && !string.IsNullOrEmpty((value as JDictionary)?.GetOptString("output_id"))) continue;
                    var free = Zones.All.SelectMany(z => z.Outputs).FirstOrDefault(o => !used.Contains(o.GetString("output_id")));
                    if (free == null) break;
                    used.Add(free.GetString("output_id"));
                    values[key] = new JDictionary { { "output_id", free.GetString("output_id") }, { "name", free.GetString("display_name") } };
                    Print("settings: zone line {0} ({1}) gets output {2}", key, line.GetOptString("title"), free.GetString("output_id"));
                    changed = true;
                }
            if (changed)
                link.Request("com.roonlabs.settings:1/save_settings", new JDictionary {
                    { "settings", new JDictionary { { "values", values }, { "layout", settings.GetList("layout") } } }, { "is_dry_run", false } },
                    r => Print("save_settings: {0}", r.Name));
        }

        void ControlsChanged(string svc, Dictionary<string, JDictionary> controls, MooMessage m)
        {
            var body = m.ContentAsJSON();
            Print("controls: {0} {1} {2}", svc, m.Name, body.ToOneLine());
            lock (controls)
            {
                foreach (var key in new[] { "controls", "controls_added", "controls_changed" })
                    foreach (JDictionary c in body.GetListOrEmpty(key))
                        controls[c.GetString("control_key")] = c;
                foreach (string key in body.GetListOrEmpty("controls_removed"))
                    controls.Remove(key);
            }
        }

        void GetImage(Link link, MooMessage req, JDictionary body)
        {
            var key = body.GetOptString("image_key");
            if (key == null || !ImageKeys.Contains(key))
            {
                link.Reply(req, MooVerb.Complete, "NotFound", null);
                return;
            }
            var scale = body.GetOptString("scale");
            if (scale != null && scale != "fit" && scale != "fill" && scale != "stretch")
            {
                link.Reply(req, MooVerb.Complete, "InvalidRequest", null);
                return;
            }
            // Width, height and format are not read, and every key gives the same 1x1 image; the
            // real server returns the image scaled to the requested size.
            var reply = new MooMessage { Name = "Success", ContentType = "image/png" };
            reply.Content.Set(BlankPng);
            link.Complete(req, reply);
        }

        void Transport(Link link, MooMessage req, string method, JDictionary body)
        {
            switch (method)
            {
                case "subscribe_zones":
                    _zone_subscriptions[body.GetString("subscription_key")] = new KeyValuePair<Link, string>(link, req.RequestId);
                    link.Reply(req, MooVerb.Continue, "Subscribed", new JDictionary("zones", new JList(Zones.All.Select(z => (object)Zones.ToJson(z)))));
                    break;
                case "unsubscribe_zones":
                    KeyValuePair<Link, string> sub;
                    if (_zone_subscriptions.TryGetValue(body.GetString("subscription_key"), out sub))
                    {
                        _zone_subscriptions.Remove(body.GetString("subscription_key"));
                        link.Send(new MooMessage { Verb = MooVerb.Complete, Name = "Unsubscribed", RequestId = sub.Value });
                    }
                    link.Reply(req, MooVerb.Complete, "Success", null);
                    break;
                default:
                    var changes = new Changes();
                    JDictionary result = null;
                    var name = Zones.Apply(method, body, changes, ref result);
                    link.Reply(req, MooVerb.Complete, name, result);
                    Broadcast(changes);
                    break;
            }
        }

        /// <summary>Sends the changed zones to every zone subscriber.</summary>
        void Broadcast(Changes changes)
        {
            if (changes.Empty) return;
            var jd = new JDictionary();
            if (changes.Removed.Count > 0) jd["zones_removed"] = new JList(changes.Removed);
            if (changes.Added.Count > 0) jd["zones_added"] = new JList(changes.Added.Select(z => (object)Zones.ToJson(z)));
            var changed = changes.Changed.Except(changes.Added).Where(z => Zones.All.Contains(z)).ToList();
            if (changed.Count > 0) jd["zones_changed"] = new JList(changed.Select(z => (object)Zones.ToJson(z)));
            foreach (var sub in _zone_subscriptions.Values.ToList())
            {
                var m = new MooMessage { Verb = MooVerb.Continue, Name = "Changed", RequestId = sub.Value, ContentType = "application/json" };
                m.Content.Set(jd.ToOneLine());
                sub.Key.Send(m);
            }
        }

        internal void Dropped(Link link)
        {
            lock (Lock)
            {
                Links.Remove(link);
                foreach (var key in _zone_subscriptions.Where(kv => kv.Value.Key == link).Select(kv => kv.Key).ToList())
                    _zone_subscriptions.Remove(key);
            }
            Print("connection from {0} closed", link.ExtensionId);
        }

        public void Dispose()
        {
            foreach (var s in _sockets) s.Close();
            _http.Close();
            lock (Lock) foreach (var l in Links.ToList()) l.Close();
        }
    }

    /// <summary>One extension's MOO connection: its requests go to the server, and the server's own
    /// requests to it are matched to their replies by request id.</summary>
    public class Link
    {
        readonly CoreServer _core;
        readonly Socket _socket;
        readonly MooMessageParser _parser = new MooMessageParser();
        readonly MooMessageFormatter _formatter = new MooMessageFormatter();
        readonly Dictionary<string, Action<MooMessage>> _pending = new Dictionary<string, Action<MooMessage>>();
        int _rid;

        public string ExtensionId;
        public IList<string> Provided = new List<string>();
        /// <summary>The source and volume controls that the extension provides, by service and key.</summary>
        public readonly Dictionary<string, Dictionary<string, JDictionary>> Controls = new Dictionary<string, Dictionary<string, JDictionary>>();

        internal Link(CoreServer core, Socket socket)
        {
            _core = core;
            _socket = socket;
        }

        internal void Run()
        {
            Task.Run(async () =>
            {
                var buf = new byte[65536];
                try
                {
                    int n;
                    while ((n = await _socket.ReceiveAsync(new ArraySegment<byte>(buf), SocketFlags.None)) > 0)
                        for (int off = 0, used; off < n; off += used)
                        {
                            MooMessage m;
                            if (_parser.Feed(buf, off, n - off, out used, out m)) Dispatch(m);
                        }
                }
                catch (Exception e) { _core.Print("connection error: {0}", e.Message); }
                _core.Dropped(this);
            });
        }

        void Dispatch(MooMessage m)
        {
            if (m.Verb == MooVerb.Request) { _core.Handle(this, m); return; }
            Action<MooMessage> cb;
            lock (_pending)
            {
                if (!_pending.TryGetValue(m.RequestId, out cb)) return;
                if (m.Verb == MooVerb.Complete) _pending.Remove(m.RequestId);
            }
            cb(m);
        }

        /// <summary>Sends a request to the extension; every reply to it goes to cb.</summary>
        public void Request(string name, JDictionary body, Action<MooMessage> cb)
        {
            var m = new MooMessage { Verb = MooVerb.Request, Name = name };
            lock (_pending) { m.RequestId = (++_rid).ToString(); _pending[m.RequestId] = cb; }
            if (body != null) { m.ContentType = "application/json"; m.Content.Set(body.ToOneLine()); }
            Send(m);
        }

        public void Reply(MooMessage req, string verb, string name, JDictionary body)
        {
            var m = new MooMessage { Verb = verb, Name = name, RequestId = req.RequestId };
            if (body != null) { m.ContentType = "application/json"; m.Content.Set(body.ToOneLine()); }
            Send(m);
        }

        public void Complete(MooMessage req, MooMessage reply)
        {
            reply.Verb = MooVerb.Complete;
            reply.RequestId = req.RequestId;
            Send(reply);
        }

        public void Send(MooMessage m)
        {
            var ms = new Crestron.SimplSharp.CrestronIO.MemoryStream();
            _formatter.FormatMessage(m, ms);
            lock (_formatter) _socket.Send(ms.ToArray());
        }

        public void Close() { _socket.Close(); }
    }
}
