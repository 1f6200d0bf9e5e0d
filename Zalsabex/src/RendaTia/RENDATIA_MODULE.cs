/*
 * Bridges a Crestron program to the Zalsabex extension API. Input methods raise events that the
 * constructor wires to handlers, and a ready input of 1 runs init, which builds the extension, its
 * settings service and discovery. Device modules register in static maps shared by every instance,
 * and once all have registered they get numeric slots by sorted name. Pairing with a core, output
 * changes and settings changes all lead to _refresh_devices, which hands each slot its mapped
 * output. A small HTTP server started in the constructor serves two embedded images whose URLs are
 * published in static paths.
 */
namespace RendaTia
{
    using System;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;
    using System.IO;
    using System.Collections.Generic;
    using Zalsabex;
    using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
    using Crestron.SimplSharp.CrestronLogger;
    using Crestron.SimplSharp.Net.Http;

    public class RENDATIA_MODULE {
        public delegate void intcallback(int i);
        public delegate void stringcallback(string s);
        public delegate void simplstringcallback(SimplSharpString s);

        public DELEGATESTRING PrintFn {get;set;}
        /// <summary>
        /// Writes to the Crestron log with an immediate flush, then forwards to PrintFn when one is
        /// set; any exception is only traced, so printing never throws to the caller.
        /// </summary>
        private void _print(string str)
        {
            try {
                Debug.WriteTrace ("test print");
                CrestronLogger.WriteToLog (str, 1);
                CrestronLogger.ForceFlush ();
                Debug.WriteTrace ("printcb1 == null? {0}", (PrintFn == null));
                if (PrintFn != null) {
                    PrintFn (str);
                    Debug.WriteTrace ("printfn != null");
                }
                Debug.WriteTrace (str);
            }
            catch (Exception e)
            {
                Debug.WriteTrace ("print exception: {0}", e.ToString ());
            }
        }
        /// <summary>
        /// Formats the message only for PrintFn; unlike the single-argument overload, it does not
        /// write to the Crestron log.
        /// </summary>
        private void _print(string str, params object[] args)
        {
            Debug.WriteTrace (str, args);
            if (PrintFn != null) PrintFn (String.Format (str, args));
        }

        /// <summary>
        /// Image URLs built by _init_http once the HTTP port and local address are known; the
        /// single-space value stands until then.
        /// </summary>
        public static string NoImagePath = " ";
        public static string PlayerIconPath = " ";
        /// <summary>
        /// Static, so device modules registered through any instance are shared; _devmod_from_id is
        /// filled only once every expected module has registered (see RegisterDevice).
        /// </summary>
        private static Dictionary<int, ZALSABEX_DEVICE_MODULE> _devmod_from_id = new Dictionary<int, ZALSABEX_DEVICE_MODULE>();
		private static List<string> _names = new List<string>();
		private static Dictionary<string, ZALSABEX_DEVICE_MODULE> _devmod_from_name = new Dictionary<string, ZALSABEX_DEVICE_MODULE>();
        private static object _lock = new Object();
        /// <summary>
        /// Maps a slot number to an output id, and is replaced wholesale by a copy of the settings
        /// map on each refresh.
        /// </summary>
        private Dictionary<int, string> _outputid_from_id = new Dictionary<int, string>();
        /// <summary>
        /// Settings passed to every device module; http_ip_port stays blank until a core pairs,
        /// then holds the core's discovered address and HTTP port joined by a colon.
        /// </summary>
        private JDictionary _dev_settings = new JDictionary();
        private string _local_ip = "";
        private Zalsabex.Api.Extension _ext = null;

        //this must be settable when paired so var is set 
        public static Zalsabex.Api.BrowseService Browse = null;

		public static string TestStr;
        private static object _sync;
		private static string _coreid;
        private Crestron.SimplSharp.CEvent _ev;
        /// <summary>
        /// Wires the input events first so inputs arriving later reach their handlers, then starts
        /// the HTTP server so NoImagePath and PlayerIconPath are set as soon as an instance exists.
        /// </summary>
        public RENDATIA_MODULE ()
        {
            Crestron.SimplSharp.CrestronConsole.PrintLine ("Rendatia initializing");
            _ev = new Crestron.SimplSharp.CEvent (false, false);
            CrestronLogger.Initialize (1, false, LoggerModeEnum.RM);
            // Extension setup runs on the first 1 of the ready input; any other value, and a later
            // 1, is ignored, so one extension runs per module.
            Ready_Read += (int x) => {
                Debug.WriteTrace("ready_read, val {0}", x);
                if (x == 1 && _ext == null) init ();
            };
            EnableDebugMode_Read += (int x) => {
                CrestronConsole.PrintLine("debug enable 1, x: {0}, enable: {1}", x, Debug.Enable);
                // Any nonzero value enables debug output; only 0 disables it.
                Debug.Enable = (x == 0) ? (false) : (true);
                CrestronConsole.PrintLine("debug enable 2, x: {0}, enable: {1}", x, Debug.Enable);
            };
            // Forwards the raw value to each slot; until all devices have registered the slot map
            // is empty and nothing is sent.
            PauseAll_Read += (int x) => {
                foreach(var pair in _devmod_from_id) {
                    pair.Value.Pause_In (x);
                }
            };
            MuteAll_Read += (int x) => {
                foreach (var pair in _devmod_from_id) {
                    pair.Value.Mute_In (x);
                }
            };
            IP_Read += (string x) => {
                ev_IP(x);
            };

            _init_http ();

            TestStr = "foobar";
        }

        private Zalsabex.Api.TransportService _transport;
        private System.Collections.Generic.List<HttpServer> _servers;
        private HttpServer _http;
        private static SettingsService _settings;
        /// <summary>
        /// Order matters here: the settings service must exist before names are sent and before it
        /// is passed as a provider to InitServices, and discovery starts only after services are
        /// set up. Ready_Write(1) reports completion to the caller at the end.
        /// </summary>
        public void init ()
        {
            CrestronConsole.PrintLine("integration.cs GO function 1");
            var extension = new Zalsabex.Api.Extension (new Zalsabex.Api.ExtensionInfo
            {
                //don't change this unless you're claiming to be a different extension
                ExtensionId = "com.roonlabs.crestron",
                DisplayName = "Crestron",
                DisplayVersion = "1.0 (build 10)",
                Publisher = "Sample Audio Co",
                Email = "contact@sampleaudio.example",
                Website = "https://www.sampleaudio.example",
                IsDev = false
            });
            CrestronConsole.PrintLine("integration.cs GO function 2");
            // then read all of the settings
            _settings = new SettingsService (extension.ExtensionState);
            _settings.SettingsChanged += ev_settings_changed;

            _dev_settings.AddValue ("http_ip_port", "");
            // Device modules that registered before the ready input get their names sent now.
            if (_devmod_from_id.Count > 0) _settings.UpdateNames (_devmod_from_id);

            extension.CorePaired += (ext, core) => {
                Debug.WriteTrace("core paired: {0}", core.UniqueId);
            };
            extension.CoreUnpaired += (ext, core) => {
                Debug.WriteTrace("core unpaired: {0}", core.UniqueId);
            };
            // Both the tracing lambdas and these handlers stay subscribed, and multicast events
            // call them in subscription order.
            extension.CorePaired += ev_paired;
            extension.CoreUnpaired += ev_unpaired;

            CrestronConsole.PrintLine("Extension GO 1");
            CrestronConsole.PrintLine("Extension GO 2");
            //Connect to Zalsabex
            List<Zalsabex.Api.IServiceProvider> providers = new List<Zalsabex.Api.IServiceProvider>();
            providers.Add(_settings.Service);
            // The settings service is the one local provider; the type array lists the core
            // services this extension uses, and ev_paired fetches two of them.
            extension.InitServices(new Type[]
            {
                typeof(Zalsabex.Api.TransportService),
                typeof(Zalsabex.Api.ImageService),
                typeof(Zalsabex.Api.BrowseService),
                typeof(Zalsabex.Api.CrestronService),
            }, providers, null);
            extension.StartDiscovery();
            CrestronConsole.PrintLine("Extension GO 3");
            _ext = extension;
            Ready_Write (1);
        }

        private void ev_paired(Zalsabex.Api.Extension ext, Zalsabex.Api.Core core)
        {
            Debug.WriteLine("paired!!!, core hash: {0}", core.GetHashCode());
            // The core id is kept so that ev_unpaired only reacts to the core this module paired
            // with.
            _coreid = core.UniqueId;
			_dev_settings["http_ip_port"] = core.DiscoveryData.IPAddress + ":" + core.DiscoveryData.HttpPort;
            _transport = core.GetService<Zalsabex.Api.TransportService>();
            _transport.Subscribe (x => {});
            _transport.OutputsChanged += ev_outputs_changed;
            Browse = core.GetService<Zalsabex.Api.BrowseService>();
            // true makes each device reconnect rather than just swap outputs, because the
            // transport and browse services are new.
            _refresh_devices (true);
            Debug.WriteTrace("ev_pair end");
        }

        private void ev_unpaired(Zalsabex.Api.Extension ext, Zalsabex.Api.Core core)
        {
            // Clears the services so later refreshes find no transport, and notifies every module
            // registered by name, including any not yet given a slot.
            if (_coreid == core.UniqueId)
            {
                Debug.WriteLine ("disconnecting");
                _transport = null;
                Browse = null;
                foreach(var pair in _devmod_from_name)
                {
                    pair.Value.ZalsabexDisconnect ();
                }
            }
        }

        private void ev_IP(string ipstr) {
            // Before init only AddIpToSearch runs; once the extension exists, discovery is started
            // again to include the new address.
            Zalsabex.SOOD.Instance.AddIpToSearch (ipstr);
            if (_ext != null) {
                _ext.StartDiscovery ();
            }
        }

        /// <summary>
        /// Slots are assigned by alphabetical name once the number of distinct names equals
        /// ZALSABEX_DEVICE_MODULE.IdGen. For example, with IdGen 2, registering Kitchen and then
        /// Den gives the sorted names Den, Kitchen, so Den gets slot 0 and Kitchen slot 1.
        /// Re-registering a name replaces its module but adds no name, so the count does not grow.
        /// </summary>
        public static void RegisterDevice(ZALSABEX_DEVICE_MODULE dev_mod)
        {
			Debug.WriteDebug ("[system module] register device start");
            _devmod_from_name[dev_mod.Name] = dev_mod;

			if (!_names.Contains (dev_mod.Name)) {
				_names.Add (dev_mod.Name);
			}
			_names.Sort ();

			Debug.WriteDebug ("[system module] register device, count: {0}, idgen: {1}", _names.Count, ZALSABEX_DEVICE_MODULE.IdGen);

			if (_names.Count == ZALSABEX_DEVICE_MODULE.IdGen) {
				for(int i = 0; i < _names.Count; ++i) {
					_devmod_from_id [i] = _devmod_from_name [_names [i]];
				}

	            // Before init has created _settings, init sends the names instead.
	            if (_settings != null) _settings.UpdateNames (_devmod_from_id);
			}
        }

        private void ev_outputs_changed()
        {
            Debug.WriteTrace("ev_outputs_changed");
            _refresh_devices (false);
        }

        private void ev_settings_changed(SettingsService settings)
        {
            Debug.WriteTrace("ev_settings_changed");
            _refresh_devices (false);
        }

        private void _refresh_devices(bool update_browse)
        {
            Debug.WriteTrace("refresh_devices");
            //copy the setting mappings to free thread safety hassle
            _outputid_from_id = new Dictionary<int, string>(_settings.SettingToOutput);
            //send settings to every device
            foreach(var pair in _devmod_from_id)
            {
                Debug.WriteTrace("sub for slot: {0}", pair.Key);
                // With no transport, or no mapping for the slot, both stay null, and the device
                // still gets the call with a null output.
                Zalsabex.Api.Output output = null;
                string output_id = null;
                //check if we even have the device modules, allow no-transport to get to process_async
                if (_transport != null && _outputid_from_id.TryGetValue(pair.Key, out output_id))
                {
                    _transport.TryGetOutput(output_id, out output);
                }
				// After pairing, devices reconnect with the new services; on output or settings
				// changes they only swap the output.
				if (update_browse) {
					pair.Value.ZalsabexReconnect (_dev_settings, output_id, output);
				} else {
                	pair.Value.ReplaceOutput (_dev_settings, output_id, output);
				}
            }
        }

        private void _init_http() {
			HttpServer server = new HttpServer ();
			server.OnHttpRequest += ev_http_request;

			int bind_port = 80;
			for (int try_port = 9002; try_port <= 9050; ++try_port) {
				try {
					server.Port = try_port;
					Debug.WriteTrace ("SYSTEM_MODULE constructor, http port: {0}, bindv4: {1}, bindv6: {2}", server.Port, server.BindV4, server.BindV6);
					Debug.WriteTrace ("SYSTEM_MODULE constructor, http bindingv4, address: {0}", server.BindingV4.BindingAddress);
                    server.Open ();
					Debug.WriteTrace ("SYSTEM_MODULE constructor, http bindingv4, address: {0}", server.BindingV4.BindingAddress);
					bind_port = try_port;
                    break;
                }
                catch (Exception e) {
                    Debug.WriteTrace ("http startup exception, string: {0}", e.ToString ());
                    continue;
                }
            }
			EthernetAdapterType[] search_list = { EthernetAdapterType.EthernetUnknownAdapter, 
				EthernetAdapterType.EthernetLANAdapter,
				EthernetAdapterType.EthernetWANAdapter};
            foreach(var type in search_list) {
                try {
                    var adapt1 = CrestronEthernetHelper.GetAdapterdIdForSpecifiedAdapterType (type);

                    _local_ip = CrestronEthernetHelper.GetEthernetParameter (CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, adapt1);
                }
                catch (Exception e) { continue; }
                break;
            }
			NoImagePath = string.Format ("http://{0}:{1}/noimage.png", _local_ip, bind_port);
			PlayerIconPath = string.Format ("http://{0}:{1}/playericon.png", _local_ip, bind_port);
        }
        /// <summary>
        /// Only GET is handled. A path containing noimage is checked first, then playericon, and
        /// each is served from an embedded resource; other paths and methods get no content stream.
        /// </summary>
        private void ev_http_request(object sender, OnHttpRequestArgs args) {
			HttpServerRequest request = args.Request;
            Debug.WriteTrace("ev_http_request, type: {0}", request.Header.RequestType);
            if (request.Header.RequestType == "GET") {
                Debug.WriteTrace("ev_http_request, get request block, path: {0}", request.Path);
                var assembly = Crestron.SimplSharp.Reflection.Assembly.GetExecutingAssembly ();

				if (request.Path.Contains ("noimage")) {
					args.Response.ContentStream = assembly.GetManifestResourceStream ("RendaTia.squeezebox_noimage.png");
				}
                else if (request.Path.Contains("playericon")) {
                    args.Response.ContentStream = assembly.GetManifestResourceStream("RendaTia.player_icon.png");
                }
            }
            else {
                
            }
        }

        public DELEGATESTRING CRPCFN {get;set;}
        public void _crpc_send(string str)
        {
            if (CRPCFN != null)
            {
                CRPCFN (str);
            }
        }

        /// <summary>
        /// Each *_In method raises its matching event when handlers exist, and each *_Write calls
        /// its *_Out delegate when the caller has set one; with nothing attached, the call does
        /// nothing.
        /// </summary>
        public event stringcallback IP_Read;
        public void IP_In(SimplSharpString s) { if(IP_Read != null) IP_Read (s.ToString ()); }


        public event intcallback Ready_Read;
        public void Ready_In(int i) { if(Ready_Read != null) Ready_Read (i); }

        public event intcallback EnableDebugMode_Read;
        public void EnableDebugMode_In(int i) { if(EnableDebugMode_Read != null) EnableDebugMode_Read (i); }

        public event intcallback MuteAll_Read;
        public void MuteAll_In(int i) { if(MuteAll_Read != null) MuteAll_Read (i); }

        public event intcallback PauseAll_Read;
        public void PauseAll_In(int i) { if(PauseAll_Read != null) PauseAll_Read (i); }

        public intcallback Ready_Out { get; set; }
        public void Ready_Write(int i) { if (Ready_Out != null) Ready_Out (i); }

        public event simplstringcallback CRPC_Read;
        public void CRPC_In(SimplSharpString s) { if (CRPC_Read != null) CRPC_Read (s); }
        public simplstringcallback CRPC_Out { get; set; }
        public void CRPC_Write(string s) { if (CRPC_Out != null) CRPC_Out (s); }



    }
}
