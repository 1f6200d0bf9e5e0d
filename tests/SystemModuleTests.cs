/*
 * Drives the system module end to end against the CoreServer that SystemFixture starts in-process,
 * checking pairing, discovery, HTTP images, debug tracing, settings persistence and protocol edge
 * cases. Every test shares that single fixture, so the module maps, the SOOD singleton and UDP
 * port 9003 carry over from one test to the next. Checks against the server log first record a
 * baseline count, because earlier tests have already added lines to it. Some tests build their own
 * Discovery, Extension or Core objects, or call a private handler through reflection, to reach
 * cases the running system never produces on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using RendaTia;
using Xunit;
using Zalsabex;
using Zalsabex.Api;
using Zalsabex.Moo;
using ZalsabexCore;

namespace Tests
{
    /// <summary>
    /// Joining the "system" collection gives every test the same SystemFixture, and xUnit does not
    /// run tests in one collection in parallel, so the shared ports and singletons are never used
    /// by two tests at once.
    /// </summary>
    [Collection("system")]
    public class SystemModuleTests
    {
        readonly SystemFixture _f;
        public SystemModuleTests(SystemFixture f) { _f = f; }

        /// <summary>
        /// Reads Links under the server's Lock, as the fixture's other reads of server state do;
        /// First throws if the extension has no link open.
        /// </summary>
        Link ExtensionLink() { lock (_f.Server.Lock) return _f.Server.Links.First(l => l.ExtensionId == "com.roonlabs.crestron"); }

        [Fact]
        public void ReadyFindsRegistersAndPairs()
        {
            // The fixture already sent "system READY 1" at start, so the feedback is 1 before this
            // test does anything.
            Assert.Equal("1", _f.Value("system READY_FB"));
            _f.WaitForLog("pair: Success");
            Assert.NotNull(RENDATIA_MODULE.Browse);
            // The fixture made a fresh temporary directory the current directory, so this relative
            // path is the state file written during this run's pairing.
            Assert.Contains("\"paired_core_id\":\"zalsabex-core\"", File.ReadAllText("com.roonlabs.crestron.state.json"));
        }

        [Fact]
        public void IpSearchesThatAddressAndIgnoresAGarbledOne()
        {
            // The log is shared and other tests also send IP, so only growth past this baseline
            // counts.
            int before = _f.ServerLog.Count(l => l.StartsWith("sood: unicast"));
            // The garbled address must not throw out of Input; only the valid one below is
            // required to produce a new unicast query.
            _f.System.Input("system IP not.an.address");
            _f.System.Input("system IP 127.0.0.2");
            SystemFixture.Until(() => _f.ServerLog.Count(l => l.StartsWith("sood: unicast")) > before, "a unicast query");
        }

        [Fact]
        public void DebugModeTurnsTraceLinesOnAndOff()
        {
            var console = Console.Out;
            var captured = new StringWriter();
            // Trace lines are written from other threads, so the writer is synchronized to keep
            // concurrent writes from corrupting the buffer.
            Console.SetOut(TextWriter.Synchronized(captured));
            try
            {
                _f.System.Input("system ENABLEDEBUGMODE 1");
                _f.System.Input("system IP 127.0.0.2");
                SystemFixture.Until(() => captured.ToString().Contains("[SOOD]"), "a trace line");
                _f.System.Input("system ENABLEDEBUGMODE 0");
                // Marks where output stood once debug was turned off, so only text written after
                // this point is checked.
                var length = captured.ToString().Length;
                _f.System.Input("system IP 127.0.0.2");
                // There is no event that shows a trace was not written, so the test waits a fixed
                // time and then checks nothing new appeared.
                System.Threading.Thread.Sleep(300);
                Assert.DoesNotContain("[SOOD]", captured.ToString().Substring(length));
            }
            finally
            {
                // Resets the flag directly, so a failed assertion cannot leave tracing on for
                // later tests.
                Debug.Enable = false;
                Console.SetOut(console);
            }
        }

        [Fact]
        public void SettingsGiveEachModuleAnOutputThatOutlivesARestart()
        {
            _f.WaitForLog("settings: zone line 2");
            Assert.Equal("Kitchen", _f.Value("1 NAME_FB"));
            Assert.Equal("Office", _f.Value("2 NAME_FB"));
            Assert.Equal("Patio", _f.Value("3 NAME_FB"));
            // after a restart, the settings are read back from the state file
            var settings = new RendaTia.SettingsService(new CrestronExtensionState("com.roonlabs.crestron"));
            var outputs = settings.Service.Values.ToDictionary(kv => kv.Key, kv => (string)((JDictionary)kv.Value)["output_id"]);
            // Keys are zero-based module positions, so "0" is module 1 (Kitchen); module 4 has no
            // output and no entry.
            Assert.Equal(new Dictionary<string, string> { { "0", "o-kitchen" }, { "1", "o-office" }, { "2", "o-patio" } }, outputs);
        }

        [Fact]
        public async Task HttpServesBothImagesAndNothingElse()
        {
            // The expected bytes are the embedded resource itself, so the HTTP body must match it
            // exactly.
            var png = typeof(RENDATIA_MODULE).Assembly.GetManifestResourceStream("RendaTia.squeezebox_noimage.png");
            var expected = new MemoryStream();
            png.CopyTo(expected);
            var http = new HttpClient();
            Assert.StartsWith("http://127.0.0.1:90", RENDATIA_MODULE.NoImagePath);
            Assert.Equal(expected.ToArray(), await http.GetByteArrayAsync(RENDATIA_MODULE.NoImagePath));
            Assert.NotEmpty(await http.GetByteArrayAsync(RENDATIA_MODULE.PlayerIconPath));
            // GetByteArrayAsync throws on a non-success status, so this passes only if an unknown
            // name gets a success reply with an empty body.
            Assert.Empty(await http.GetByteArrayAsync(RENDATIA_MODULE.NoImagePath.Replace("noimage.png", "other.png")));
        }

        [Fact]
        public void ServerPingIsAnsweredAndAnUnprovidedServiceIsNotSupported()
        {
            _f.WaitForLog("ping answered: Success");
            var reply = new TaskCompletionSource<MooMessage>();
            // The extension does not provide this service; the reply callback completes the task
            // so the test can read the reply's name.
            ExtensionLink().Request("com.example.nothing:1/do", null, reply.SetResult);
            // Wait returns false on timeout, which fails the assertion instead of hanging the
            // test.
            Assert.True(reply.Task.Wait(5000));
            Assert.Equal("NotSupported", reply.Task.Result.Name);
        }

        [Fact]
        public void DiscoveryReplyForAnotherServiceIsIgnored()
        {
            // A separate Discovery is fed replies directly through its receive handler, without
            // going through the socket.
            var discovery = new Discovery();
            var found = new List<DiscoveryData>();
            discovery.Discovered += found.Add;
            // A random service_id cannot equal Discovery.ServiceId, so this reply must be dropped.
            var reply = new Dictionary<string, string> { { "service_id", Guid.NewGuid().ToString() }, { "unique_id", "c" }, { "tcp_port", "1" }, { "http_port", "2" } };
            discovery.ev_messagerecieved(Crestron.SimplSharp.IPAddress.Parse("127.0.0.2"), reply, null);
            Assert.Empty(found);
            reply["service_id"] = Discovery.ServiceId.ToString();
            discovery.ev_messagerecieved(Crestron.SimplSharp.IPAddress.Parse("127.0.0.2"), reply, null);
            Assert.Single(found);
            // a search ends: DiscoveryFinished follows some seconds after the query
            var finished = new TaskCompletionSource<bool>();
            discovery.DiscoveryFinished += () => finished.TrySetResult(true);
            discovery.Refresh();
            Assert.True(finished.Task.Wait(10000));
        }

        /// <summary>
        /// Declares a service the server does not provide, so registration against it cannot
        /// succeed.
        /// </summary>
        [ConsumesService("com.example.missing:1")]
        class MissingService : ServiceConsumerBase { public MissingService(Core core, string id) : base(core, id) { } }

        [Fact]
        public void AnIncompatibleOrUnreachableServerIsDropped()
        {
            int links;
            // Baseline link count taken under the lock; the test expects the count to return to it
            // once the server drops the new connection.
            lock (_f.Server.Lock) links = _f.Server.Links.Count;
            var found = false;
            var extension = new Extension(new ExtensionInfo { ExtensionId = "com.example.incompatible", DisplayName = "x", DisplayVersion = "1", Publisher = "p", Email = "e" });
            extension.CoreFound += (e, c) => found = true;
            extension.InitServices(new[] { typeof(MissingService) }, null, null);
            try
            {
                extension.StartDiscovery();
                _f.WaitForLog("com.example.missing:1");
                SystemFixture.Until(() => { lock (_f.Server.Lock) return _f.Server.Links.Count == links; }, "the connection to close");
                // CoreFound was never raised, so the incompatible server was not accepted.
                Assert.False(found);
            }
            finally { extension.Dispose(); }

            // a server that refuses the TCP connection: ConnectionFailed, and no register is sent
            DiscoveryData closed;
            // TryParse's result is not checked; nothing is expected to accept connections on TCP
            // port 1 on the loopback address.
            DiscoveryData.TryParse(Crestron.SimplSharp.IPAddress.Parse("127.0.0.1"), new Dictionary<string, string> { { "unique_id", "closed-core" }, { "tcp_port", "1" }, { "http_port", "2" } }, out closed);
            var failed = new TaskCompletionSource<bool>();
            var core = new Core(extension, closed);
            core.ConnectionFailed += c => failed.TrySetResult(true);
            // The result callback does nothing; only the ConnectionFailed event is awaited.
            core.Connect(r => { });
            Assert.True(failed.Task.Wait(5000));
        }

        [Fact]
        public void UnpairingOfAnotherCoreChangesNothing()
        {
            DiscoveryData dd;
            // The unique_id differs from the paired "zalsabex-core", so this unpair must leave the
            // pairing alone.
            DiscoveryData.TryParse(Crestron.SimplSharp.IPAddress.Parse("127.0.0.3"), new Dictionary<string, string> { { "unique_id", "other-core" }, { "tcp_port", "1" }, { "http_port", "2" } }, out dd);
            var browse = RENDATIA_MODULE.Browse;
            // ev_unpaired is private, so reflection calls it on the running module instance with a
            // null sender and the other core.
            typeof(RENDATIA_MODULE).GetMethod("ev_unpaired", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_f.System.System, new object[] { null, new Core(null, dd) });
            System.Threading.Thread.Sleep(200);
            // The same Browse reference means the browse service was neither cleared nor rebuilt.
            Assert.Same(browse, RENDATIA_MODULE.Browse);
            Assert.Equal("1", _f.Value("1 ISAVAILABLE_FB"));
        }

        [Fact]
        public void SoodPacketReadsBackWithNullApartFromEmpty()
        {
            var got = new TaskCompletionSource<Dictionary<string, string>>();
            // The SOOD singleton also receives ordinary discovery traffic, so only a map carrying
            // the "probe" key completes the task.
            SOOD.MessageReceivedDelegate handler = (ip, map, respond) => { if (map.ContainsKey("probe")) got.TrySetResult(map); };
            SOOD.Instance.MessageReceived += handler;
            try
            {
                var packet = SOODUtils.Build(SOODUtils.TYPE_QUERY, new Dictionary<string, string> { { "_tid", Guid.NewGuid().ToString() }, { "probe", "x" }, { "null", null }, { "empty", "" } });
                // an empty datagram ends a read with no bytes; discovery opens its sockets again
                using (var udp = new UdpClient()) udp.Send(new byte[0], 0, "127.0.0.1", 9003);
                // Gives discovery time to reopen its sockets before the real packet is sent.
                System.Threading.Thread.Sleep(300);
                using (var udp = new UdpClient()) udp.Send(packet, packet.Length, "127.0.0.1", 9003);
                Assert.True(got.Task.Wait(5000));
                // The expected map has no "_tid" entry, and it keeps a null value separate from an
                // empty string.
                Assert.Equal(new Dictionary<string, string> { { "probe", "x" }, { "null", null }, { "empty", "" } }, got.Task.Result);
            }
            finally { SOOD.Instance.MessageReceived -= handler; }
        }
    }
}
