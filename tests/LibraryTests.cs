/*
 * Drives library calls from a test's own code against the server held by SystemFixture and against
 * the core the module paired with, reached through RENDATIA_MODULE.Browse._core. Callback-style
 * calls are made blocking by Wait, which completes a TaskCompletionSource from the callback and
 * fails after 5 seconds; Call narrows it to plain ResultCallback calls. Server state is read under
 * _f.Server.Lock, and tests also hold that lock to keep requests unanswered while they act. The
 * paired core and server are shared by the whole "system" collection. ZoneControlExtras therefore
 * ungroups, transfers back and turns loop off before it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RendaTia;
using Xunit;
using Zalsabex;
using Zalsabex.Api;
using Zalsabex.Api.BridgeHiding;
using Zalsabex.JSONExtensions;
using Zalsabex.Moo;
using ZalsabexCore;

namespace Tests
{
    /// <summary>
    /// The library's calls that the program does not make, from a caller's code, against the
    /// stand-in server and the core that the system module paired with.
    /// </summary>
    [Collection("system")]
    public class LibraryTests
    {
        readonly SystemFixture _f;
        public LibraryTests(SystemFixture f) { _f = f; }

        /// <summary>
        /// Read on every use, so each test works with whatever core the module holds, not one it
        /// builds itself.
        /// </summary>
        static Core PairedCore { get { return RENDATIA_MODULE.Browse._core; } }

        static T Wait<T>(Action<Action<T>> start)
        {
            // TrySetResult means a callback that fires more than once does not throw; only its
            // first answer is kept.
            var done = new TaskCompletionSource<T>();
            start(x => done.TrySetResult(x));
            // The 5000 ms wait fails the assertion with "no answer" before Result is read, so a
            // callback that never fires cannot block the test forever.
            Assert.True(done.Task.Wait(5000), "no answer");
            return done.Task.Result;
        }

        /// <summary>
        /// Call wraps the ResultCallback in a lambda so the generic Wait can complete with the
        /// Result it is given.
        /// </summary>
        static Result Call(Action<ResultCallback> start) { return Wait<Result>(cb => start(r => cb(r))); }

        ZalsabexCore.Zone ServerZone(string id) { lock (_f.Server.Lock) return _f.Server.Zones.Find(id); }

        [Fact]
        public void ZoneControlExtras()
        {
            var transport = PairedCore.GetService<TransportService>();
            // The first subscription is awaited so that transport.Zones is filled with the three
            // zones before they are counted.
            Assert.True(Call(cb => transport.Subscribe(cb)).IsSuccess);
            Assert.Equal(3, transport.Zones.Count);
            // This second subscription is not awaited and nests inside the first. The two
            // unsubscribes at the end depend on there being exactly two.
            transport.Subscribe(r => { });
            Zalsabex.Api.Zone kitchen, office;
            Output patio;
            // An output id also resolves to its zone: "o-kitchen" gives the zone whose ZoneId is
            // "z-kitchen".
            Assert.True(transport.TryGetZone("o-kitchen", out kitchen));
            Assert.Equal("z-kitchen", kitchen.ZoneId);
            Assert.True(transport.TryGetOutput("o-patio", out patio));
            Assert.True(transport.TryGetZone("z-office", out office));

            // Grouping patio into kitchen drops the zone count from 3 to 2 and gives the kitchen
            // zone two outputs. Ungrouping patio brings back 3 zones and 1 kitchen output.
            Assert.True(Call(cb => transport.GroupOutputs(new ZoneOrOutput[] { kitchen, patio }, cb)).IsSuccess);
            // The call's Success alone does not show the new grouping, so Until polls the zone
            // list until it matches.
            SystemFixture.Until(() => transport.Zones.Count == 2 && kitchen.Outputs.Count == 2, "the group");
            Assert.True(Call(cb => transport.UngroupOutputs(new ZoneOrOutput[] { patio }, cb)).IsSuccess);
            SystemFixture.Until(() => transport.Zones.Count == 3 && kitchen.Outputs.Count == 1, "the ungroup");

            Assert.True(Call(cb => kitchen.TransportControl(ControlType.Pause, cb)).IsSuccess);
            Assert.True(Call(cb => kitchen.Seek(SeekType.Absolute, 12, cb)).IsSuccess);
            // Pause and seek are checked together; the seek position must read back as the
            // absolute 12 that was sent.
            SystemFixture.Until(() => kitchen.State == ZoneState.Paused && kitchen.NowPlaying.SeekPosition == 12, "pause and seek");
            Assert.True(Call(cb => kitchen.ChangeSettings(null, null, LoopType.Loop, cb)).IsSuccess);
            SystemFixture.Until(() => kitchen.Settings.Loop == LoopState.Loop, "loop");
            // Loop goes back to Disabled so that later tests in the shared collection do not start
            // with it on.
            Assert.True(Call(cb => kitchen.ChangeSettings(null, null, LoopType.Disabled, cb)).IsSuccess);

            // The server's queue length is taken before the round trip, so the check after the
            // second transfer can show that moving kitchen to office and back kept every track.
            var tracks = ServerZone("z-kitchen").Queue.Count;
            Assert.True(Call(cb => kitchen.Transfer(office, cb)).IsSuccess);
            SystemFixture.Until(() => office.NowPlaying != null && kitchen.NowPlaying == null, "the transfer");
            // The transfer back starts from the office Output rather than a Zone. This shows that
            // both sides of ZoneOrOutput can be the source of Transfer.
            Assert.True(Call(cb => transport.Outputs.First(o => o.OutputId == "o-office").Transfer(kitchen, cb)).IsSuccess);
            SystemFixture.Until(() => kitchen.NowPlaying != null && office.NowPlaying == null, "the transfer back");
            Assert.Equal(tracks, ServerZone("z-kitchen").Queue.Count);

            var source = kitchen.Outputs[0].SourceControls[0];
            Assert.True(Call(cb => source.ToggleStandby(cb)).IsSuccess);
            // The status is read again through kitchen.Outputs on each poll instead of through
            // source. The check then sees whatever object the zone holds after the change.
            SystemFixture.Until(() => kitchen.Outputs[0].SourceControls[0].Status == SourceStatus.Standby, "standby");
            Assert.True(Call(cb => kitchen.Outputs[0].SourceControls[0].ToggleStandby(cb)).IsSuccess);
            SystemFixture.Until(() => kitchen.Outputs[0].SourceControls[0].Status == SourceStatus.Selected, "selected");

            // MuteAll, UnmuteAll and PauseAll answer with Result<MooMessage>, so Wait is used
            // directly instead of Call.
            Assert.True(Wait<Result<MooMessage>>(cb => transport.MuteAll(r => cb(r))).IsSuccess);
            SystemFixture.Until(() => kitchen.Outputs[0].Volume.IsMuted && office.Outputs[0].Volume.IsMuted, "mute all");
            // The results of unmute, play and pause-all are not asserted; the Until after each one
            // checks the effect instead.
            Wait<Result<MooMessage>>(cb => transport.UnmuteAll(r => cb(r)));
            SystemFixture.Until(() => !kitchen.Outputs[0].Volume.IsMuted, "unmute all");
            Call(cb => kitchen.TransportControl(ControlType.Play, cb));
            SystemFixture.Until(() => kitchen.State == ZoneState.Playing, "play");
            Wait<Result<MooMessage>>(cb => transport.PauseAll(r => cb(r)));
            SystemFixture.Until(() => kitchen.State == ZoneState.Paused, "pause all");

            // the first of a nested pair of unsubscribes keeps the subscription
            transport.Unsubscribe(r => Assert.Fail("the first unsubscribe ends nothing"));
            // With one of the two nested subscriptions left, the zones are still readable.
            Assert.Equal(3, transport.Zones.Count);
            Assert.True(Call(cb => transport.Unsubscribe(cb)).IsSuccess);
            // Once the last subscription ends, Zones throws InvalidOperationException instead of
            // returning the old list.
            Assert.Throws<InvalidOperationException>(() => transport.Zones);
        }

        /// <summary>
        /// A provider-side control that acts as both a source control and a volume control under
        /// one key, and records each call in Calls. IVolumeControl.Changed is implemented
        /// explicitly and maps to VolumeChanged, while ISourceControl.Changed stays the public
        /// event. Change raises both events.
        /// </summary>
        class Control : ISourceControl, IVolumeControl
        {
            public string ControlKey { get; set; }
            public string DisplayName { get { return "Test " + ControlKey; } }
            public SourceControlStatus Status { get; set; }
            public bool SupportsStandby { get { return true; } }
            public string FailReason;
            public readonly List<string> Calls = new List<string>();
            public void Standby(ResultCallback cb) { Calls.Add("standby"); Status = SourceControlStatus.Standby; cb(Zalsabex.Status.Success); }
            public void ConvenienceSwitch(ResultCallback<ConvenienceSwitchResult> cb)
            {
                Calls.Add("switch");
                // Success follows FailReason. Null gives success with a null reason; any text
                // gives failure that carries that text, as "the amplifier is busy" does later.
                cb(new ConvenienceSwitchResult { IsSuccess = FailReason == null, Reason = FailReason });
            }
            public event Action<ISourceControl> Changed;
            event Action<IVolumeControl> IVolumeControl.Changed { add { VolumeChanged += value; } remove { VolumeChanged -= value; } }
            public event Action<IVolumeControl> VolumeChanged;
            public VolumeControlType VolumeType { get { return VolumeControlType.Number; } }
            public double VolumeMin { get { return 0; } }
            public double VolumeMax { get { return 100; } }
            public double VolumeValue { get; set; }
            public double VolumeStep { get { return 1; } }
            public bool IsMuted { get; set; }
            /// <summary>
            /// Only MuteAction.On sets IsMuted; any other action clears it. The entry in Calls is
            /// "mute " plus the mode, for example "mute On".
            /// </summary>
            public void SetMute(MuteAction mode, ResultCallback cb) { Calls.Add("mute " + mode); IsMuted = mode == MuteAction.On; cb(Zalsabex.Status.Success); }
            /// <summary>
            /// The mode is recorded but not used. The value is stored as given, so set_volume
            /// absolute 30 leaves "volume Absolute 30" in Calls.
            /// </summary>
            public void SetVolume(SetVolumeMode mode, double value, ResultCallback cb) { Calls.Add("volume " + mode + " " + value); VolumeValue = value; cb(Zalsabex.Status.Success); }
            public void Change() { Changed?.Invoke(this); VolumeChanged?.Invoke(this); }
        }

        [Fact]
        public void SourceAndVolumeControlProviders()
        {
            var amp = new Control { ControlKey = "amp" };
            // The same amp object is passed to both services, so the key "amp" appears under both
            // the volume and the source service.
            var sources = new SourceControlService(amp);
            var volumes = new VolumeControlService(amp);
            var extension = new Extension(new ExtensionInfo { ExtensionId = "com.example.provider", DisplayName = "p", DisplayVersion = "1", Publisher = "p", Email = "e" });
            // No services are required from the core; the two providers are the only services the
            // extension offers.
            extension.InitServices(null, new Zalsabex.Api.IServiceProvider[] { sources, volumes }, null);
            try
            {
                extension.StartDiscovery();
                Link link = null;
                // The server's Link for this extension id is looked up under the server lock and
                // polled until discovery has connected.
                SystemFixture.Until(() => { lock (_f.Server.Lock) link = _f.Server.Links.FirstOrDefault(l => l.ExtensionId == "com.example.provider"); return link != null; }, "the provider");
                // Copies one service's control map under its own lock so polling does not read it
                // while the server updates it. It returns null until that service has sent any
                // controls, which is why the callers use ?. and == true.
                Func<string, Dictionary<string, JDictionary>> controls = svc => { lock (link.Controls) return link.Controls.ContainsKey(svc) ? new Dictionary<string, JDictionary>(link.Controls[svc]) : null; };
                SystemFixture.Until(() => controls("com.roonlabs.volumecontrol:1")?.ContainsKey("amp") == true, "the volume control");
                SystemFixture.Until(() => controls("com.roonlabs.sourcecontrol:1")?.ContainsKey("amp") == true, "the source control");
                // Sends a request from the server side of the link to the extension and blocks
                // until the extension's reply message arrives.
                Func<string, JDictionary, MooMessage> ask = (name, body) => Wait<MooMessage>(cb => link.Request(name, body, m => cb(m)));
                Assert.Single(ask("com.roonlabs.sourcecontrol:1/get_controls", null).ContentAsJSON().GetList("controls"));
                amp.Status = SourceControlStatus.Deselected;
                // Change raises both events, and the server's copy of amp must then show the
                // status "deselected".
                amp.Change();
                SystemFixture.Until(() => controls("com.roonlabs.sourcecontrol:1")["amp"].GetString("status") == "deselected", "the first control's change");

                var tuner = new Control { ControlKey = "tuner" };
                sources.AddControl(tuner);
                // A second, separate object is added under the key "tuner" that is already in use.
                // The checks after it need only one "tuner" entry to appear and then go.
                sources.AddControls(new ISourceControl[] { new Control { ControlKey = "tuner" } });
                SystemFixture.Until(() => controls("com.roonlabs.sourcecontrol:1").ContainsKey("tuner"), "controls_added");
                tuner.Status = SourceControlStatus.Deselected;
                tuner.Change();
                SystemFixture.Until(() => controls("com.roonlabs.sourcecontrol:1")["tuner"].GetString("status") == "deselected", "controls_changed");
                // Removing the unregistered key "nothing" must not send controls_removed. The log
                // check below allows exactly one such message, the one for tuner.
                sources.RemoveControl(new Control { ControlKey = "nothing" });
                sources.RemoveControl(tuner);
                SystemFixture.Until(() => !controls("com.roonlabs.sourcecontrol:1").ContainsKey("tuner"), "controls_removed");
                Assert.Single(_f.ServerLog, l => l.Contains("controls_removed"));

                // The reply's Name carries the status. A key with no control ("x") gives
                // InvalidKey, and set_volume with mode "up" gives InvalidAction. Neither of these
                // reaches amp.
                Assert.Equal("Success", ask("com.roonlabs.volumecontrol:1/set_volume", new JDictionary { { "control_key", "amp" }, { "mode", "absolute" }, { "value", 30 } }).Name);
                Assert.Equal("Success", ask("com.roonlabs.volumecontrol:1/set_mute", new JDictionary { { "control_key", "amp" }, { "action", "on" } }).Name);
                Assert.Equal("InvalidKey", ask("com.roonlabs.volumecontrol:1/set_mute", new JDictionary { { "control_key", "x" }, { "action", "on" } }).Name);
                Assert.Equal("InvalidAction", ask("com.roonlabs.volumecontrol:1/set_volume", new JDictionary { { "control_key", "amp" }, { "mode", "up" }, { "value", 1 } }).Name);
                Assert.Equal("Success", ask("com.roonlabs.sourcecontrol:1/standby", new JDictionary("control_key", "amp")).Name);
                Assert.Equal("Success", ask("com.roonlabs.sourcecontrol:1/convenience_switch", new JDictionary("control_key", "amp")).Name);
                amp.FailReason = "the amplifier is busy";
                var failed = ask("com.roonlabs.sourcecontrol:1/convenience_switch", new JDictionary("control_key", "amp"));
                Assert.Equal("Failed", failed.Name);
                Assert.Equal("the amplifier is busy", failed.ContentAsJSON().GetString("reason"));
                // Calls lists only the accepted requests, in order. The InvalidKey and
                // InvalidAction requests left nothing, while both convenience_switch requests, the
                // successful one and the failed one, were recorded.
                Assert.Equal(new[] { "volume Absolute 30", "mute On", "standby", "switch", "switch" }, amp.Calls);
            }
            finally { extension.Dispose(); }

            // a resubscribe under the same key outlives the end of the older subscription
            var subs = new SubscriptionManager();
            var older = new Context();
            var newer = new Context();
            subs.Subscribe(older, "k");
            subs.Subscribe(newer, "k");
            // Dropping the older connection must not end the newer subscription under the same key
            // "k". NotifyChanged must then deliver exactly one "Changed", and only to newer.
            older.Drop();
            subs.NotifyChanged(new JDictionary());
            Assert.Equal(new[] { "Changed" }, newer.Sent);
        }

        /// <summary>
        /// Records the name of every message sent through Continue or Complete into Sent. Drop
        /// raises Disconnected so that a subscription manager sees the connection end.
        /// </summary>
        class Context : MooRequestContext
        {
            public readonly List<string> Sent = new List<string>();
            public void Continue(MooMessage msg) { Sent.Add(msg.Name); }
            public void Complete(MooMessage msg) { Sent.Add(msg.Name); }
            public event MooDisconnectedDelegate Disconnected;
            public void Drop() { Disconnected(new MooDisconnectReason()); }
        }

        [Fact]
        public void RequestsPendingWhenTheConnectionDropsFailAndAnUnknownVerbDropsIt()
        {
            // A separate extension with its own core, so that disposing that core and dropping its
            // connection leave the shared paired core alone.
            var extension = new Extension(new ExtensionInfo { ExtensionId = "com.example.dropped", DisplayName = "d", DisplayVersion = "1", Publisher = "p", Email = "e" });
            Core core = null;
            int lost = 0;
            extension.CoreFound += (e, c) => core = c;
            // The test ends by waiting for 2: one CoreLost from core.Dispose and one from the
            // connection dropped after the unknown verb.
            extension.CoreLost += (e, c) => lost++;
            extension.InitServices(new[] { typeof(TransportService), typeof(Zalsabex.Api.BrowseService) }, null, null);
            try
            {
                extension.StartDiscovery();
                SystemFixture.Until(() => core != null, "the core");
                var transport = core.GetService<TransportService>();
                var browse = core.GetService<Zalsabex.Api.BrowseService>();
                var subscribe = new TaskCompletionSource<Result>();
                var offset = new TaskCompletionSource<Result>();
                var group = new TaskCompletionSource<Result>();
                // the server answers nothing while its lock is held
                lock (_f.Server.Lock)
                {
                    transport.Subscribe(r => subscribe.TrySetResult(r));
                    browse.SetDisplayOffset(0, r => offset.TrySetResult(r));
                    transport.GroupOutputs(new ZoneOrOutput[0], r => group.TrySetResult(r));
                    // Dispose runs while the lock is still held. All three requests are therefore
                    // unanswered when the connection closes, and each must complete with
                    // NetworkError.
                    core.Dispose();
                }
                foreach (var pending in new[] { subscribe, offset, group })
                {
                    Assert.True(pending.Task.Wait(5000));
                    Assert.Equal("NetworkError", (string)pending.Task.Result.Status);
                }
                // the failed subscription is undone
                Assert.Throws<InvalidOperationException>(() => transport.Zones);

                // Cleared so that Until waits for a new CoreFound from the second discovery rather
                // than seeing the disposed core.
                core = null;
                extension.StartDiscovery();
                SystemFixture.Until(() => core != null, "the core again");
                Link link;
                // Last is used because the server's list may still hold the link from the first
                // connection.
                lock (_f.Server.Lock) link = _f.Server.Links.Last(l => l.ExtensionId == "com.example.dropped");
                // A NOTIFY verb sent from the server must make the extension drop the connection,
                // which raises the second CoreLost.
                link.Send(new MooMessage { Verb = "NOTIFY", Name = "com.example:1/x", RequestId = "1" });
                SystemFixture.Until(() => lost == 2, "the connection to drop");
            }
            finally { extension.Dispose(); }
        }

        [Fact]
        public void ImagesAndPing()
        {
            var images = PairedCore.GetService<ImageService>();
            // The URL is built without any request, from the core's address and http port, the
            // image key, the scale and the width. The null height and the Unspecified format add
            // no parameters.
            Assert.Equal("http://127.0.0.2:9111/api/image/img-outside?scale=fit&width=100", images.GetImageUrl("img-outside", ScaleType.Fit, 100, null, ImageFormat.Unspecified));
            // The returned stream is copied out and must equal the server's BlankPng byte for
            // byte.
            var image = Wait<Result<Crestron.SimplSharp.CrestronIO.Stream>>(cb => images.GetImage("img-outside", ScaleType.Fit, 100, 100, ImageFormat.Png, r => cb(r)));
            var bytes = new MemoryStream();
            image.Value.CopyTo(bytes);
            Assert.Equal(CoreServer.BlankPng, bytes.ToArray());
            // An unknown image key returns Status "NotFound" instead of throwing.
            var missing = Wait<Result<Crestron.SimplSharp.CrestronIO.Stream>>(cb => images.GetImage("img-none", ScaleType.None, null, null, ImageFormat.Png, r => cb(r)));
            Assert.Equal("NotFound", (string)missing.Status);
            Assert.True(Call(cb => PairedCore.GetService<Zalsabex.Api.PingService>().Ping(cb)).IsSuccess);
        }

        [Fact]
        public void BridgeRelaysAClientsRequestsToThePairedServer()
        {
            // ServerAddress is static and applies to every BridgeClient created after it.
            BridgeClient.ServerAddress = "127.0.0.1";
            // nothing listens on 9001 yet: the connect fails and conn_cb never runs
            bool connected = false;
            new BridgeClient("refused").Init(() => connected = true);
            // Waits 500 ms so that a callback from the refused connect would have had time to set
            // connected.
            System.Threading.Thread.Sleep(500);
            Assert.False(connected);
            // a peer that drops the connection: the pending requests fail with NetworkError
            var peer = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 9001);
            peer.Start();
            var dropped = new BridgeClient("dropped");
            // Init completes once the TCP connect succeeds. The two requests after it are
            // therefore pending when the accepted socket is closed.
            Wait<bool>(cb => dropped.Init(() => cb(true)));
            var group = new TaskCompletionSource<Result>();
            var convenience = new TaskCompletionSource<Result<ConvenienceSwitchResult>>();
            dropped.GroupOutputs(new ZoneOrOutput[0], r => group.TrySetResult(r));
            dropped._ConvenienceSwitch("o-kitchen", null, r => convenience.TrySetResult(r));
            peer.AcceptSocket().Close();
            // Stopping the listener frees port 9001 for the BridgeServer created next, which the
            // later clients connect to.
            peer.Stop();
            Assert.True(group.Task.Wait(5000) && convenience.Task.Wait(5000));
            Assert.Equal("NetworkError", (string)group.Task.Result.Status);
            Assert.Equal("NetworkError", (string)convenience.Task.Result.Status);

            var server = new BridgeServer();
            // The bridge server forwards client requests to the paired core.
            server.SetApiCore(PairedCore);
            var registered = new List<string>();
            // The handler records the request's name and completes it with "Registered", the reply
            // the clients check.
            server.RegisterEvent += (cx, m) => { registered.Add(m.Name); cx.Complete(new MooMessage { Name = "Registered" }); };
            var client = new BridgeClient("test");
            Wait<bool>(cb => client.Init(() => cb(true)));

            var transport = PairedCore.GetService<TransportService>();
            // The test's own subscription keeps transport.Zones available, so that kitchen and
            // patio can be looked up as Output objects to pass to the client.
            transport.Subscribe(r => { });
            SystemFixture.Until(() => transport.Zones.Count == 3, "the zones");
            Output kitchen, patio;
            transport.TryGetOutput("o-kitchen", out kitchen);
            transport.TryGetOutput("o-patio", out patio);
            Assert.True(Call(cb => client.GroupOutputs(new ZoneOrOutput[] { kitchen, patio }, cb)).IsSuccess);
            // The output id "o-patio" finds the zone that holds it: "z-kitchen" after grouping,
            // and "z-patio" again after ungrouping.
            SystemFixture.Until(() => ServerZone("o-patio").Id == "z-kitchen", "the group");
            Assert.True(Call(cb => client.UngroupOutputs(new ZoneOrOutput[] { patio }, cb)).IsSuccess);
            SystemFixture.Until(() => ServerZone("o-patio").Id == "z-patio", "the ungroup");
            transport.Unsubscribe(r => { });

            var changed = new TaskCompletionSource<MooMessage>();
            // Subscribe takes two callbacks. The first gets the first reply, which must be
            // "Subscribed". The second gets each later message, and the first "Changed" among them
            // completes changed.
            var first = Wait<Result<MooMessage>>(cb => client.Subscribe("com.roonlabs.transport:2/subscribe_zones", new JDictionary("subscription_key", "bridge"),
                r => cb(r), r => { if (r.Value.Name == "Changed") changed.TrySetResult(r.Value); }));
            Assert.Equal("Subscribed", first.Value.Name);
            // Turning shuffle on for the office output must produce a Changed on the "bridge"
            // subscription, which is awaited right after.
            var shuffle = Wait<Result<MooMessage>>(cb => client.Request("com.roonlabs.transport:2/change_settings", new JDictionary { { "zone_or_output_id", "o-office" }, { "shuffle", true } }, r => cb(r)));
            Assert.Equal("Success", shuffle.Value.Name);
            Assert.True(changed.Task.Wait(5000));
            // Ends the subscription under the same key "bridge"; its answer is ignored.
            client.Request("com.roonlabs.transport:2/unsubscribe_zones", new JDictionary("subscription_key", "bridge"), r => { });

            // Browsing through this service goes over the bridge client to the paired core.
            var bridge = new Zalsabex.Api.BridgeHiding.BrowseService(client);
            // PopAll returns to the root list, titled "Explore". Load then reads up to 10 items
            // from offset 0 under the same MultiSessionKey.
            var list = Wait<Result<BrowseResult>>(cb => bridge.Browse(new BrowseParams { Hierarchy = BrowseHierarchy.Browse, PopAll = true, MultiSessionKey = "bridge" }, r => cb(r)));
            Assert.Equal("Explore", list.Value.List.Title);
            var items = Wait<Result<LoadResult>>(cb => bridge.Load(BrowseHierarchy.Browse, 0, 10, null, "bridge", r => cb(r)));
            Assert.Equal(new[] { "Library", "Search", "Radio" }, items.Value.Items.Select(x => x.Title));

            Assert.Equal("Registered", Wait<Result<MooMessage>>(cb => client.Request("com.roonlabs.crestronbridge:1/register", null, r => cb(r))).Value.Name);
            // Exactly one name shows that the register request reached the handler once.
            Assert.Equal(new[] { "com.roonlabs.crestronbridge:1/register" }, registered);

            // a second client is served too
            var second = new BridgeClient("second");
            Wait<bool>(cb => second.Init(() => cb(true)));
            // The second client gets its own "Registered" reply while the first client is still
            // connected.
            Assert.Equal("Registered", Wait<Result<MooMessage>>(cb => second.Request("com.roonlabs.crestronbridge:1/register", null, r => cb(r))).Value.Name);
        }
    }
}
