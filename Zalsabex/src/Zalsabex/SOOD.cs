using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using System.Linq;

using Crestron.SimplSharp.CrestronSockets;

namespace Zalsabex
{
	class SOOD : IDisposable
    {
		const string SOOD_MULTICAST_IP_ADDRESS = "239.255.90.90";
		const int SOOD_PORT = 9003;

		/// <summary>
		/// RespondCallback sends the given map back to the query's sender as a response that
		/// carries the query's transaction id.
		/// </summary>
		public delegate void MessageReceivedDelegate(IPAddress ip, Dictionary<string, string> p, Action<Dictionary<string, string>> RespondCallback);
		public event MessageReceivedDelegate MessageReceived;

		/// <summary>
		/// One entry per adapter IP address; both servers feed the same ev_read handler, so a
		/// packet arriving on either one is parsed.
		/// </summary>
		class Interface {
			public string ipaddress;
			public UDPServer recv_server;
			public Reader recv_reader;
			public UDPServer send_server;
			public Reader send_reader;
		}
		/// <summary>
		/// Queries sent from here stay in this map until 5 s after their multicast; ids of received
		/// queries stay for 10 s so duplicates are dropped.
		/// </summary>
		Dictionary<Guid, Transaction> _responses = new Dictionary<Guid, Transaction>();
		class Transaction
		{
			public DateTime Time;
			public Guid TransactionId;
			/// <summary>
			/// Null for entries made from received queries, so a response carrying such an id
			/// invokes nothing.
			/// </summary>
			public Action<IPAddress, Dictionary<string, string>> ResponseCallback;
		}

		Dictionary<string, Interface> _interfaces = new Dictionary<string, Interface>();
		IPEndPoint _multicast_out_ipep = new IPEndPoint(IPAddress.Parse(SOOD_MULTICAST_IP_ADDRESS), SOOD_PORT);

		object _lock = new object();

		/// <summary>
		/// Gates most of the diagnostic output.
		/// </summary>
		static bool DiscoveryTrace = false;
		/// <summary>
		/// Opens the sockets ahead of the first send and swallows failures; SendMessage calls
		/// InitSocket again anyway, which returns at once after a successful first run.
		/// </summary>
		public void Init() {
			lock(_lock) {
				try {
					InitSocket();
				} catch {
				}
			}
		}

		/// <summary>
		/// Static, so the list is shared by every instance; each address gets a unicast copy of
		/// every query, once from each adapter's send server.
		/// </summary>
		static List<string> _search_ip_list = new List<string>();
		public void AddIpToSearch(string ipstr) {
			_search_ip_list.Add(ipstr);
		}

		public void SendMessage(Dictionary<string, string> map) {
			SendMessage(map, null, null);
		}

		/// <summary>
		/// The done callback fires 5 s after the multicast, or at once if the sockets can't be
		/// opened; responses arriving before then reach response_callback.
		/// </summary>
		public void SendMessage(Dictionary<string, string> map, Action<IPAddress, Dictionary<string, string>> response_callback, Action done_scanning_callback)
        {
			if(DiscoveryTrace) Debug.WriteLine("[SOOD] Sending message: " + string.Join(", ", map.Select(x=>(x.Key??"")+"="+(x.Value??"")).ToArray()));

			try {
				InitSocket();
			} catch (Exception ex) {
				if(DiscoveryTrace) Debug.WriteLine("[SOOD] failed to init socket: {0}", ex);
				if(done_scanning_callback != null) done_scanning_callback();
				return;
			}

			if(response_callback == null) response_callback = (a, b) => { };

			// A copy, so adding _tid never changes the caller's dictionary.
			map = new Dictionary<string, string>(map);
			Guid transactionid = Guid.NewGuid();
			lock(_lock) {
				Debug.WriteLine("[SOOD] new id: {0}", transactionid.ToString());
				foreach(Guid key in _responses.Keys) {
					Debug.WriteLine("[SOOD] key: {0}", key.ToString());
				}
				// Also avoids reusing an id already recorded from an incoming query.
				while(_responses.ContainsKey(transactionid)) {
					transactionid = Guid.NewGuid();
				}
				_responses[transactionid] = new Transaction
				{
					Time = DateTime.Now,
					TransactionId = transactionid,
					ResponseCallback = response_callback
				};
			}
			// ev_read uses _tid to tie each response back to this transaction.
			map["_tid"] = transactionid.ToString();


			byte[] buf = SOODUtils.Build(SOODUtils.TYPE_QUERY, map);
			int responses = 0;

			// SendMulticast calls this once, and that call starts a 5000 ms timer. When it fires,
			// the transaction is dropped and done_scanning_callback runs, so later responses with
			// this id are ignored.
			Action ResponseScanComplete = () => {
				responses++;
				if(responses == 1) { // SendMulticast calls this once; realistically can't scan all exhaustively
					AddTimer(5000, () => {
						lock(_lock) { try { _responses.Remove(transactionid); } catch {} }
						if(done_scanning_callback != null) done_scanning_callback();
					});
				}
			};

			// Unicast goes out before the multicast; a bad address is logged and skipped without
			// stopping the rest.
			foreach(string ipstr in _search_ip_list) {
				try {
					IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(ipstr), SOOD_PORT);
					foreach (KeyValuePair<string, Interface> kvp in _interfaces)
					{
						UDPServer server = kvp.Value.send_server;
						_SendUnicast(server, buf, ipep);
					}
				} catch (Exception iie) {
					Debug.WriteDebug("[SOOD] Exception sending unicast to {0}, ex: {1}", ipstr, iie.ToString());
				}
			}

			SendMulticast(buf, ResponseScanComplete);
		}

		/// <summary>
		/// Double-checked locking creates at most one shared instance.
		/// </summary>
		public static SOOD Instance
		{
			get
			{
				if(_instance != null) return _instance;
				lock(_singletonlock) {
					if(_instance != null) return _instance;
					_instance = new SOOD();
					return _instance;
				}
			}
		}
		/// <summary>
		/// Clears the singleton so the next Instance call builds a new one; sockets are closed only
		/// on an explicit Dispose, not from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock(_lock) {
				if (!_disposed)
				{
					lock(_singletonlock) if (_instance == this) _instance = null;
					if (disposing)
					{
						Shutdown();
					}
					_disposed = true;
				}
			}
		}
		public void Dispose()
		{
			Dispose(true);
		}
		~SOOD()
		{
			Dispose(false);
		}

		private void _Respond(UDPServer server, IPEndPoint endpoint, Guid tid, Dictionary<string, string> map)
        {
			if(DiscoveryTrace) Debug.WriteLine("[SOOD] Sending response: " + string.Join(", ", map.Select(x=>(x.Key??"")+"="+(x.Value??"")).ToArray()));

			// Copied before adding _tid so the caller's map stays unchanged.
			map = new Dictionary<string, string>(map);
			map["_tid"] = tid.ToString();

			byte[] buf = SOODUtils.Build(SOODUtils.TYPE_RESPONSE, map);
            _SendUnicast(server, buf, endpoint);
        }

		private static void _SendUnicast(UDPServer server, byte[] buf, IPEndPoint endpoint) {
			try {
				if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP BeginSendTo({0}:{1} -> {2})", server.LocalAddressOfServer, server.PortNumber, endpoint);

				server.SendData(buf, buf.Length, endpoint);
			} catch (Exception e) {
				if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP BeginSendTo({0}) failed: {1}", endpoint, e);
			}
		}

		/// <summary>
		/// Adapters whose recv_server is null are skipped, so interfaces that were shut down send
		/// nothing.
		/// </summary>
		private void SendMulticast(byte[] buf, Action done_scanning_callback)
		{
			if(DiscoveryTrace) Debug.WriteLine("[SOOD] SendMulticast start");
			lock(_lock) {
				try {
					// Send out on all ifaces
					InitSocket();
					if(DiscoveryTrace) Debug.WriteLine("[SOOD] SendMulticast after init");

					foreach(var iface in _interfaces.Values) {
						if(DiscoveryTrace) Debug.WriteLine("[SOOD] SendMulticast iface.server == null? {0}", (iface.recv_server == null));
						if(iface.recv_server != null)
						{
							try {
								if(DiscoveryTrace) Debug.WriteLine("[SOOD] Multicast UDP BeginSendTo({0}:{1} -> {2}:{3})", iface.send_server.LocalAddressOfServer, iface.send_server.PortNumber, SOOD_MULTICAST_IP_ADDRESS, SOOD_PORT);

								SocketErrorCodes err = iface.send_server.SendData(buf, buf.Length, SOOD_MULTICAST_IP_ADDRESS, SOOD_PORT);
								if (err != SocketErrorCodes.SOCKET_OK) {
									Debug.WriteLine("[SOOD] Multicast UDP send from iface: {0} got error code: {1}", iface.send_server.EthernetAdapterToBindTo, err);
								}
							} catch (Exception e) {
								if(DiscoveryTrace) Debug.WriteLine("[SOOD] Multicast BeginSendTo(1)({0}) failed: {1}", _multicast_out_ipep.Address, e);
							}
						}
					}
				} catch (Exception e) {
					if(DiscoveryTrace) Debug.WriteLine("[SOOD] Multicast SendMulticast({0}) failed: {1}", _multicast_out_ipep.Address, e);
				}
			}

			// Runs even when sending failed, so the caller's 5 s completion timer always starts.
			if(done_scanning_callback != null) done_scanning_callback();
		}

		bool _disposed;
		bool _inited_once = false;

		/// <summary>
		/// Tries three adapter types; a type with no adapter throws and is skipped. Interfaces are
		/// keyed by IP address, so two types that resolve to the same address share one entry.
		/// </summary>
		void InitSocket() {
			if(DiscoveryTrace) Debug.WriteLine("[SOOD] InitSocket start, inited_once: {0}", _inited_once);

			lock(_lock) {
				if(_inited_once) return;
				_inited_once = true;

				EthernetAdapterType[] types = { EthernetAdapterType.EthernetUnknownAdapter, EthernetAdapterType.EthernetLANAdapter, EthernetAdapterType.EthernetWANAdapter };
				foreach(EthernetAdapterType type in types) {
					try {
						if(DiscoveryTrace) Debug.WriteLine("[SOOD] InitSocket 1, type: {0}", type);
						short adptr = CrestronEthernetHelper.GetAdapterdIdForSpecifiedAdapterType(type);
						string ipaddress = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, adptr);
						// Existing entries are left alone, which lets ev_read reopen only the
						// interface that failed.
						if(_interfaces.ContainsKey(ipaddress)) continue;
						var iface = new Interface
						{
							ipaddress = ipaddress,
						};
						// Listens on the well-known port 9003 with a 32768-byte buffer.
						iface.recv_server = new UDPServer("0.0.0.0", SOOD_PORT, 32768, type);
						iface.recv_server.EnableUDPServer();
						// For whatever reason, port '0' means "assign from the 'ephemeral' blessed higher-numbered port range, but there
						//  is no way to discover the OS-assigned port, wat.
						//
						// So we'll do what Zalsabex Ref does, and that is use port 9003 as a send-port. Alternatively - move this all to
						//  C# where you can actually do this. yay.
						iface.recv_reader = new Reader(iface.recv_server, (UDPServer server, int bsz)=> {
							IPEndPoint ep = new IPEndPoint(
								IPAddress.Parse(server.IPAddressLastMessageReceivedFrom), 
								server.IPPortLastMessageReceivedFrom
							);
							ev_read(server, ep, server.IncomingDataBuffer, bsz, iface);
						});

						iface.send_server = new UDPServer("0.0.0.0", 0, 32768, type, SOOD_PORT);
						iface.send_server.EnableUDPServer();
						iface.send_reader = new Reader(iface.send_server, (UDPServer server, int bsz)=> {
							IPEndPoint ep = new IPEndPoint(
							IPAddress.Parse(server.IPAddressLastMessageReceivedFrom), 
							server.IPPortLastMessageReceivedFrom
						);
							ev_read(server, ep, server.IncomingDataBuffer, bsz, iface);
						});

						// Registered only after both servers are enabled; if either step throws,
						// the adapter is left out until the next reset.
						_interfaces[ipaddress] = iface;
					} catch(Exception ex) {
						if(DiscoveryTrace) Debug.WriteLine("[SOOD] InitSocket exception: {0}", ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// One-shot timer; the static dictionary holds a reference until it fires, and the timer
		/// removes itself before running cb.
		/// </summary>
		internal static Crestron.SimplSharp.CTimer AddTimer(int ms, Action cb)
		{
			CTimer t = null;
			t = new CTimer((object _) =>
			{
				lock(timers) timers.Remove(t);
				cb();
			}, ms);
			lock(timers) timers.Add(t, "");
			return t;
		}
		static Dictionary<CTimer, string> timers = new Dictionary<CTimer, string>();

		/// <summary>
		/// A bsz of 0 means the Reader loop has stopped; anything else is a datagram of bsz bytes
		/// in bytes.
		/// </summary>
		private void ev_read(UDPServer server, IPEndPoint endpoint, byte[] bytes, int bsz, Interface iface) {
			if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP GOT: ({0} -> {1}:{2}), {3} bytes", endpoint, server.LocalAddressOfServer, server.PortNumber, bsz);

			if (bsz == 0) {
				lock(_lock) {
					// Closes the dead interface, then lets InitSocket reopen it under the same
					// lock.
					_ShutdownInterface(iface);
					// Only this interface is opened again; InitSocket skips the ones still open.
					_interfaces.Remove(iface.ipaddress);
					_inited_once = false;
					try { InitSocket(); } catch {}
				}
			} else {
				try {
					Dictionary<string, string> p;
					// Frame layout: "SOOD", version byte 2, type byte, then fields. Each field is
					// a 1-byte key length, the UTF-8 key, a 2-byte big-endian value length and the
					// value.
					if (bytes[0] != 'S' || bytes[1] != 'O' || bytes[2] != 'O' || bytes[3] != 'D') return;
					byte version = bytes[4];
					if (version != 2) return;
					byte type = bytes[5];
					if (type != SOODUtils.TYPE_QUERY && type != SOODUtils.TYPE_RESPONSE) return;
					p = new Dictionary<string, string>();
					int pos = 6;
					while (pos < bsz) {
						int keylen = bytes[pos++];
						// A zero-length key or a length that runs past bsz discards the whole
						// packet.
						if (keylen == 0) return;
						if ((pos + keylen) > bsz) return;
						string key = System.Text.Encoding.UTF8.GetString(bytes, pos, keylen);
						pos += keylen;
						// Big-endian length: bytes 0x01 0x2C give 256 + 44 = 300; 0xFFFF marks a
						// null value and 0 an empty string.
						int valuelen = bytes[pos++] << 8;
						valuelen |= bytes[pos++];
						string value;
						if (valuelen == 0xffff) value = null;
						else if (valuelen != 0)
						{
							if ((pos + valuelen) > bsz) return;
							value = System.Text.Encoding.UTF8.GetString(bytes, pos, valuelen);
							pos += valuelen;
						}
						else value = "";
						p[key] = value;
					}
					try {
						Guid tid = Guid.Empty;
						// A missing or malformed _tid leaves Guid.Empty.
						try { tid = new Guid(p["_tid"]); } catch { }
						p.Remove("_tid");

						try {
							// _replyport replaces the reply port first, then _replyaddr replaces
							// the address and keeps that port.
							int port = Convert.ToInt32(p["_replyport"]);
							endpoint = new IPEndPoint(endpoint.Address, port);
						} catch {}

						try {
							if(p.ContainsKey("_replyaddr")) {
								endpoint = new IPEndPoint(IPAddress.Parse(p["_replyaddr"]), endpoint.Port);
								if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP GOT LOCALHOST REBROADCAST");
							}
						} catch {}
						if (type == SOODUtils.TYPE_RESPONSE)
						{
							if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP GOT RESPONSE PKT");

							// The 10 ms timer moves the callback off the receive path; the lookup
							// happens under the lock, but the callback runs outside it.
							AddTimer(10, () => {
								Transaction t;
								bool callback;
								lock(_lock) {
									callback = _responses.TryGetValue(tid, out t) && t.ResponseCallback != null;
								}
								if (callback) t.ResponseCallback(endpoint.Address, p);
							});
						}
						else
						{
							if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP GOT QUERY PKT");

							AddTimer(10, () => {
								lock(_lock) {
									Transaction t;
									// A known id means this is either one of our own queries
									// echoed back by multicast or a copy that arrived on another
									// socket, so it is ignored.
									if (_responses.TryGetValue(tid, out t)) return;
									_responses[tid] = new Transaction { TransactionId = tid, Time = DateTime.Now };
								}
								AddTimer(10000, () => { lock(_lock) _responses.Remove(tid); });
								// The reply callback captures the receiving server and the
								// possibly overridden endpoint, so answers leave from the adapter
								// that heard the query.
								if (MessageReceived != null) MessageReceived(endpoint.Address, p, (Dictionary<string, string> map) => _Respond(server, endpoint, tid, map));
							});
						}
					} catch (Exception app_ex) {
						Debug.WriteLine("[SOOD] error app-handling pkt: {0}", app_ex.ToString());
					}
				} catch (Exception ex) {
					Debug.WriteLine("[SOOD] error handling pkt: {0}", ex.ToString());
				}
			}
		}

		/// <summary>
		/// Each part is released on its own with errors ignored, and the fields are nulled so a
		/// second call does nothing.
		/// </summary>
		private void _ShutdownInterface(Interface iface)
		{
			if(iface.recv_reader != null) {
				try { iface.recv_reader.Dispose(); } catch {}
				iface.recv_reader = null;
			}
			if(iface.recv_server != null) {
				try { iface.recv_server.DisableUDPServer(); } catch {}
				try { iface.recv_server.Dispose(); } catch {}
				iface.recv_server = null;
			}
			if(iface.send_reader != null) {
				try { iface.send_reader.Dispose(); } catch {}
				iface.send_reader = null;
			}
			if(iface.send_server != null) {
				try { iface.send_server.DisableUDPServer(); } catch {}
				try { iface.send_server.Dispose(); } catch {}
				iface.send_server = null;
			}
		}

		/// <summary>
		/// Leaves the entries in _interfaces and _inited_once as they are.
		/// </summary>
		private void Shutdown()
		{
			foreach (Interface iface in _interfaces.Values)
			{
				_ShutdownInterface(iface);
			}
		}

		/// <summary>
		/// Re-arms ReceiveDataAsync after each non-empty datagram. On an empty read or a failure,
		/// it reports 0 once and clears _cb2 so the report isn't repeated.
		/// </summary>
		class Reader {
			UDPServer _server;
			UDPServerReceiveCallback _cb2;

			internal Reader(UDPServer server, UDPServerReceiveCallback cb) {
				_server = server;
				_cb2 = cb;
				_start();
			}

			private void _start() {
				if(DiscoveryTrace) Debug.WriteTrace("SOOD _start");
				try {
					_server.ReceiveDataAsync((UDPServer server, int bsz) =>
					{
						_cb(server, bsz);
					});
				} catch(Exception ex) {
					if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP Exception in BeginReceiveFrom: {0}", ex.ToString());
					if(_cb2 != null) { _cb2(_server, 0); _cb2 = null; }
				}
			}

			private void _cb(UDPServer server, int bsz) {
				if(DiscoveryTrace) Debug.WriteTrace("SOOD _cb, bsz: {0}", bsz);
				try {
					if(bsz != 0) {
						if(_cb2 != null) {
							_cb2(server, bsz);
						}
						_start();
						return;
					}
				} catch (Exception ex) {
					if(DiscoveryTrace) Debug.WriteLine("[SOOD] UDP Exception in EndReceiveFrom: {0}", ex.ToString());
				}

				if(_cb2 != null) { _cb2(server, 0); _cb2 = null; }
			}

			/// <summary>
			/// Only clears the callback, so data that still reaches _cb isn't passed on.
			/// </summary>
			public void Dispose() {
				_cb2 = null;
			}

			byte[] _buffer = new byte[32768];
		}

		static object _singletonlock = new object();
		static SOOD _instance;
    }
}
