/*
 * Connects an extension to discovered cores and keeps its registration data current. The
 * constructor builds _reginfo from ExtensionInfo and registers PingService. InitServices adds the
 * required, provided and optional services, and each change is copied into _reginfo's id lists.
 * Discovery events pass through Post under _lock: they create a Core per unique id, connect it,
 * and save every address seen so StartDiscovery can search those addresses first next time. Core
 * connect and disconnect events flow to OnCoreFound and OnCoreLost. These call the pairing
 * service, which exists only while CorePaired or CoreUnpaired has a handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.Reflection;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api {
    public class Extension : IDisposable {
        #region Discovery
        /// <summary>
        /// Key under which the '|'-joined list of discovered addresses is stored in ExtensionState;
        /// StartDiscovery reads it back.
        /// </summary>
        private const string _addresses_key  = "21e25eb3-d472-4364-8d7b-3253bc20ffa7";

        private readonly ExtensionInfo _info;
        /// <summary>
        /// Its Discovered event is wired in the constructor, and Dispose disposes it.
        /// </summary>
        private readonly Discovery _discovery = new Discovery();
        /// <summary>
        /// Guards the connection and address tables, the pairing service and the service maps; Post
        /// and the pairing event accessors take it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Open cores keyed by discovery unique id; an entry is removed when its core disconnects
        /// or fails to connect.
        /// </summary>
        private readonly Dictionary<string, Core> _connections = new Dictionary<string, Core>();
        /// <summary>
        /// Used as a set of address strings; only the keys matter and every value stored is true.
        /// </summary>
        private readonly Dictionary<string, bool> _discovered_addresses = new Dictionary<string, bool>();

        /// <summary>
        /// Registration payload: extension identity fields plus three JLists of service ids that
        /// UpdateServices rebuilds from the dictionaries.
        /// </summary>
        internal readonly JDictionary _reginfo;
        private bool _isdisposed;
        #endregion

        /// <summary>
        /// Answers pairing requests from cores and remembers one paired core id, which it persists
        /// through ExtensionState and reports to the callbacks Extension passes in.
        /// </summary>
        [ProvidesService("com.roonlabs.pairing:1")]
        private class PairingService : IServiceProvider {
            private Action<Core>      _core_paired;
            private Action<Core>      _core_unpaired;
            /// <summary>
            /// Read from ExtensionState at construction and replaced when a different core sends
            /// pair.
            /// </summary>
            private string            _paired_core_id;
            private Extension         _extension;
            /// <summary>
            /// Holds subscribe_pairing subscribers so a change of paired core can be pushed to
            /// them.
            /// </summary>
            private SubscriptionManager _pairing_subscription = new SubscriptionManager();

            internal PairingService(Extension extension, Action<Core> core_paired, Action<Core> core_unpaired)
            {
                _extension = extension;
                _core_paired = core_paired;
                _core_unpaired = core_unpaired;
                // Restores the saved pairing so OnCoreFound can recognize the previously paired
                // core after a restart.
                _extension.ExtensionState.TryGetPairedCoreId(out _paired_core_id);
            }

            public void ProcessRequest(Core core, Zalsabex.Moo.MooRequestContext rcx, string svcname, string reqname, JDictionary data)
            {
                Debug.WriteLine("PairingService, process request, name: {0}", reqname);
                switch (reqname) {
                // Registers under the client's subscription key and replies at once with the
                // current paired id as a Continue message.
                case "subscribe_pairing":
                    _pairing_subscription.Subscribe(rcx, data.GetString("subscription_key"));
                    rcx.Continue("Subscribed", new JDictionary { { "paired_core_id", _paired_core_id } });
                    break;
                case "unsubscribe_pairing":
                    // Replies SubscriptionNotFound when no subscription has that key.
                    rcx.Complete(_pairing_subscription.Unsubscribe(data.GetString("subscription_key"))
                                 ? "Success" : "SubscriptionNotFound");
                    break;
                case "pair":
                    Debug.WriteLine("process pair request, core id: {0}, paired id: {1}", core.UniqueId, _paired_core_id);
                    // A pair request from the core that is already paired changes nothing and
                    // still gets Success.
                    if (core.UniqueId != _paired_core_id) {
                        // The old core is reported as unpaired only if it is still in the
                        // connection table.
                        if (_core_unpaired != null && _paired_core_id != null) {
                            Core old_core;
                            if (_extension._connections.TryGetValue(_paired_core_id, out old_core))
                                _core_unpaired(old_core);
                        }

                        _paired_core_id = core.UniqueId;
                        // Saved before subscribers are notified and before the paired callback
                        // runs.
                        _extension.ExtensionState.SavePairedCoreId(core.UniqueId);
                        _pairing_subscription.NotifyChanged(new JDictionary { { "paired_core_id", _paired_core_id } });

                        if (_core_paired != null)
                            _core_paired(core);
                    }
                    rcx.Complete("Success");
                    break;
                case "get_pairing":
                    rcx.Complete("Success", new JDictionary { { "paired_core_id", _paired_core_id } });
                    break;
                default:
                    // Every request name not listed above gets InvalidRequest.
                    rcx.Complete("InvalidRequest");
                    break;
                }
            }

            /// <summary>
            /// Called for every connected core; the paired callback fires only for the remembered
            /// core id.
            /// </summary>
            internal void OnCoreFound(Core core)
            {
                Debug.WriteLine("pairingservice, OnCoreFound, id: {0}, paired id: {1}",
                                core.UniqueId, _paired_core_id);
                if (core.UniqueId == _paired_core_id &&
                    _core_paired != null)
                    _core_paired(core);
            }

            /// <summary>
            /// Mirrors OnCoreFound: only the paired core's loss reaches the unpaired callback.
            /// </summary>
            internal void OnCoreLost(Core core)
            {
                Debug.WriteLine("pairingservice, OnCoreLost, id: {0}, paired id: {1}",
                                core.UniqueId, _paired_core_id);
                if (core.UniqueId == _paired_core_id &&
                    _core_unpaired != null)
                    _core_unpaired(core);
            }
        }

        /// <summary>
        /// Registered by every Extension constructor; answers ping with Success and anything else
        /// with InvalidRequest.
        /// </summary>
        [ProvidesService("com.roonlabs.ping:1")]
        public class PingService : IServiceProvider {
            public IList<string> ServiceIds
            {
                get { return new[] { "com.roonlabs.ping:1" }; }
            }

            public void ProcessRequest(Core core, Zalsabex.Moo.MooRequestContext rcx, string svcname, string reqname, JDictionary data)
            {
                switch (reqname) {
                case "ping":
                    rcx.Complete("Success");
                    break;
                default:
                    rcx.Complete("InvalidRequest");
                    break;
                }
            }
        }
        /// <summary>
        /// Service id to handler; the pairing service's ids are added and removed here as pairing
        /// handlers come and go.
        /// </summary>
        private Dictionary<string, IServiceProvider> provided_services_;
        public Dictionary<string, IServiceProvider> ProvidedServices
        {
            get => provided_services_;
            private set => provided_services_ = value;
        }
        /// <summary>
        /// Consumed service id, from ConsumesServiceAttribute, to consumer type; filled by
        /// InitServices.
        /// </summary>
        private Dictionary<string, Type> required_services_;
        public Dictionary<string, Type> RequiredServices
        {
            get => required_services_;
            private set => required_services_ = value;
        }
        private Dictionary<string, Type> optional_services_;
        public Dictionary<string, Type> OptionalServices
        {
            get => optional_services_;
            private set => optional_services_ = value;
        }
        private Extension.PairingService _pairing_service;

        private string paired_core_id_;
        public string PairedCoreId
        {
            get => paired_core_id_;
            private set => paired_core_id_ = value;
        }
        /// <summary>
        /// Replace this before adding a CorePaired or CoreUnpaired handler, because the pairing
        /// service reads the saved paired id only when it is created.
        /// </summary>
        private IExtensionState extension_state_;
        public IExtensionState ExtensionState
        {
            get => extension_state_;
            set => extension_state_ = value;
        }

        /// <summary>
        /// Validates the info, fills the identity part of _reginfo with empty service lists,
        /// installs a CrestronExtensionState keyed by the extension id and registers PingService.
        /// </summary>
        public Extension(ExtensionInfo info)
        {
            _info = info;
            _discovery.Discovered += ev_discovered;

            _info.Validate();

            ProvidedServices = new Dictionary<string, IServiceProvider>();
            RequiredServices = new Dictionary<string, Type>();
            OptionalServices = new Dictionary<string, Type>();

            _reginfo = new JDictionary();
            _reginfo.AddValue("extension_id",     _info.ExtensionId);
            _reginfo.AddValue("display_name",     _info.DisplayName);
            _reginfo.AddValue("display_version",  _info.DisplayVersion);
            _reginfo.AddValue("publisher",        _info.Publisher);
            _reginfo.AddValue("email",            _info.Email);
            _reginfo.AddValue("website",          _info.Website);
            _reginfo.AddValue("required_services",new JList());
            _reginfo.AddValue("provided_services",new JList());
            _reginfo.AddValue("optional_services",new JList());

            ExtensionState = new CrestronExtensionState(_info.ExtensionId);

            ProvideService(new PingService());
        }

        /// <summary>
        /// Runs the action at once on the calling thread under _lock, so discovery updates to the
        /// tables happen one at a time.
        /// </summary>
        private void Post(Action a)
        {
            lock (_lock) {
                a();
            }
        }

        /// <summary>
        /// Adds the handler under each ProvidesService id on its class; Dictionary.Add throws if an
        /// id is already taken.
        /// </summary>
        private void ProvideService(IServiceProvider service)
        {
            foreach (var id in Utils.GetProvidedServiceIds(service))
                ProvidedServices.Add(id, service);
        }

        public event Action<Extension, Core> CoreFound;

        public ExtensionInfo ExtensionInfo {
            get {
                return _info;
            }
        }

        public event Action<Extension, Core> CoreLost;
        /// <summary>
        /// Backing delegate for CorePaired; ev_core_paired invokes it.
        /// </summary>
        public event Action<Extension, Core> _CorePaired;
        /// <summary>
        /// Adding or removing a handler under _lock reruns _Locked_UpdatePairingService, so the
        /// pairing service exists only while some pairing handler is attached.
        /// </summary>
        public event Action<Extension, Core> CorePaired {
            add
            {
                lock (_lock) {
                    _CorePaired += value;
                    _Locked_UpdatePairingService();
                }
            }
            remove
            {
                lock (_lock) {
                    _CorePaired -= value;
                    _Locked_UpdatePairingService();
                }
            }
        }
        public event Action<Extension, Core> _CoreUnpaired;
        /// <summary>
        /// Same start and stop logic as CorePaired, driven by the unpaired handler list.
        /// </summary>
        public event Action<Extension, Core> CoreUnpaired {
            add
            {
                lock (_lock) {
                    _CoreUnpaired += value;
                    _Locked_UpdatePairingService();
                }
            }
            remove
            {
                lock (_lock) {
                    _CoreUnpaired -= value;
                    _Locked_UpdatePairingService();
                }
            }
        }

        /// <summary>
        /// Caller holds _lock. It creates the pairing service when the first pairing handler
        /// appears and drops its ids when the last one goes, then refreshes _reginfo. Example:
        /// attaching a CorePaired handler when none existed adds the pairing id to
        /// ProvidedServices. Detaching it later removes that id again.
        /// </summary>
        void _Locked_UpdatePairingService()
        {
            var update_required = _CoreUnpaired != null || _CorePaired != null;
            if (update_required && _pairing_service == null) {
                // start the pairing consumer because somebody wants to know
                _pairing_service = new PairingService(this, ev_core_paired, ev_core_unpaired);
                foreach (var id in Utils.GetProvidedServiceIds(_pairing_service))
                    ProvidedServices.Add(id, _pairing_service);
            }
            else if (!update_required && _pairing_service != null) {
                // stop any pairing consumer activity
                foreach (var id in Utils.GetProvidedServiceIds(_pairing_service))
                    ProvidedServices.Remove(id);
                // A later handler gets a fresh instance that reloads the paired id from
                // ExtensionState.
                _pairing_service = null;
            }

            // this can be touched with or without the lock depending on the context
            // of whether or not we're servicing requests or making a registration.
            UpdateServices();
        }

        /// <summary>
        /// Passed to PairingService as its paired callback; forwards to CorePaired handlers with
        /// this extension as sender.
        /// </summary>
        private void ev_core_paired(Core core)
        {
            Debug.WriteLine("ev_core_paired");
            if (_CorePaired != null)
                _CorePaired(this, core);
        }

        private void ev_core_unpaired(Core core)
        {
            // this only happens when we're paired and we see a new core
            if (_CoreUnpaired != null)
                _CoreUnpaired(this, core);
        }

        /// <summary>
        /// Adds each consumer type under its ConsumesService id and each provider under all its
        /// ProvidesService ids, skipping null lists, then refreshes _reginfo. Dictionary.Add throws
        /// on a duplicate id, including the ping id already registered. A type with no
        /// ConsumesServiceAttribute makes GetConsumedServiceId throw.
        /// </summary>
        public void InitServices(IList<Type> required_services, IList<IServiceProvider> provided_services, IList<Type> optional_services)
        {
            if (required_services != null)
                foreach (var t in required_services) {
                    var serviceid = Utils.GetConsumedServiceId(t);
                    RequiredServices.Add(serviceid, t);
                }

            if (provided_services != null)
                foreach (var service in provided_services)
                    foreach (var id in Utils.GetProvidedServiceIds(service))
                        ProvidedServices.Add(id, service);

            if (optional_services != null)
                foreach (var t in optional_services) {
                    var serviceid = Utils.GetConsumedServiceId(t);
                    OptionalServices.Add(serviceid, t);
                }

            UpdateServices();
        }

        /// <summary>
        /// Replaces each id list in _reginfo with the current dictionary keys, so the registration
        /// data matches the maps after every change.
        /// </summary>
        private void UpdateServices()
        {
            _reginfo["provided_services"] = 
                new JList(ProvidedServices.Keys.Select(x => (object)x));

            _reginfo["required_services"] =
                new JList(RequiredServices.Keys.Select(x => (object)x));

            _reginfo["optional_services"] =
                new JList(OptionalServices.Keys.Select(x => (object)x));
        }

        /// <summary>
        /// Adds every address saved by earlier discovery to the search, then starts discovery.
        /// </summary>
        public void StartDiscovery()
        {
            string addresses;
            if (ExtensionState.TryGetToken(_addresses_key, out addresses)) {
                // A saved value "A|B" yields two search entries, A and B.
                var ss = addresses.Split('|');
                foreach (var s in ss)
                    SOOD.Instance.AddIpToSearch(s);
            }
            _discovery.Start();
        }

        /// <summary>
        /// Ignores cores whose dev flag differs from the extension's. Otherwise it updates a known
        /// core or creates, wires and connects a new one. It then records the address and saves the
        /// whole list.
        /// </summary>
        private void ev_discovered(DiscoveryData dd)
        {
            Post(() => {
                if (dd.IsDev != _info.IsDev)
                    return;

                Core core;
                if (_connections.TryGetValue(dd.UniqueId, out core)) {
                    core.Update(dd);
                }
                else {
                    // The core is stored before connecting, and its handlers remove it on
                    // disconnect or failure. The Connect callback is empty, so results arrive only
                    // through these events.
                    core = new Core(this, dd);
                    _connections[dd.UniqueId] = core;
                    core.Connected           += ev_core_connected;
                    core.Disconnected        += ev_core_disconnected;
                    core.ConnectionFailed    += ev_core_connection_failed;
                    // all connections will go through this, including
                    // host names, so they'll get persisted.  Note that
                    // static addresses don't get persisted this way
                    core.Connect(result=>{
                    });
                }

                var s = dd.IPAddress.ToString();
                if (!_discovered_addresses.ContainsKey(s)) {
                    _discovered_addresses[s] = true;
                }
                // Joins every known address with '|', e.g. keys A and B give "A|B"; Aggregate
                // needs at least one key, which the lines above ensure.
                string t = _discovered_addresses.Keys.Aggregate((prefix, x) => prefix + "|" + x);
                ExtensionState.SaveToken(_addresses_key, t);
            });
        }

        /// <summary>
        /// Removes and disposes the core under _lock; no CoreLost is raised on this path.
        /// </summary>
        private void ev_core_connection_failed(Core core)
        {
            lock (_lock) {
                _connections.Remove(core.DiscoveryData.UniqueId);
                Debug.WriteLine("ev_core_connection_failed, id: {0}",core.UniqueId);

                core.Dispose();
            }
        }

        /// <summary>
        /// Treats a connected core as found, which also gives the pairing service its chance to
        /// fire CorePaired.
        /// </summary>
        private void ev_core_connected(Core core)
        {
            Debug.WriteLine("[core] ev_core_connected");
            OnCoreFound(core);
        }

        /// <summary>
        /// Removes the core and raises the lost notifications while still holding _lock.
        /// </summary>
        private void ev_core_disconnected(Core core)
        {
            lock (_lock) {
                _connections.Remove(core.DiscoveryData.UniqueId);
                Debug.WriteLine("ev_core_disconnected, id: {0}",core.UniqueId);
                OnCoreLost(core);
            }
        }

        /// <summary>
        /// Lets the pairing service see the core under _lock, then raises CoreFound from a local
        /// copy of the delegate, so a handler removed between check and call cannot cause a null
        /// call.
        /// </summary>
        private void OnCoreFound(Core core)
        {
            Debug.WriteLine("core found, id: {0}, pairing service == null? {1}", core.UniqueId, _pairing_service == null);
            Action<Extension, Core> ev;
            lock (_lock) {
                if (_pairing_service != null)
                    _pairing_service.OnCoreFound(core);
            }

            ev = CoreFound;

            if (ev != null)
                ev(this, core);
        }

        /// <summary>
        /// Same order as OnCoreFound. When reached from ev_core_disconnected, the outer _lock is
        /// still held, so CoreLost handlers run under it.
        /// </summary>
        private void OnCoreLost(Core core)
        {
            Action<Extension, Core> ev;
            lock (_lock) {
                if (_pairing_service != null)
                    _pairing_service.OnCoreLost(core);
            }

            ev = CoreLost;
            if (ev != null)
                ev(this, core);
        }

        /// <summary>
        /// Safe to call repeatedly: only the first call disposes the discovery source.
        /// </summary>
        public void Dispose()
        {
            lock (_lock) {
                if (_isdisposed)
                    return;
                _isdisposed = true;

                _discovery.Dispose();
            }
        }
    }
}
