/*
 * Connects to a core found by discovery, registers this extension with it, and serves the requests
 * the core sends back. Connect opens a TCP socket and wraps it in a MooConnection. It then sends a
 * register request built from the extension's info and any token stored for this core. The reply
 * decides which of the Connected, ConnectionFailed or Disconnected events is raised. Once
 * connected, each incoming request is routed by its name to a service provider in the extension.
 * Dispose drops the connection, and a later Connect makes a new one.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Net;
using System.Text;
using Zalsabex.Moo;
using Zalsabex.JSONExtensions;
using System.Collections.Generic;

namespace Zalsabex.Api
{
	public class Core : IDisposable
	{
		/// <summary>
		/// Taken only by Dispose, around the read and clear of _connection.
		/// </summary>
		private readonly object _lock = new object();
		private Extension _extension;
		private DiscoveryData _discoverydata;
		/// <summary>
		/// Null until a socket connects inside Connect, and null again after Dispose.
		/// </summary>
		private MooConnection _connection;
		/// <summary>
		/// Filled only by a Registered reply, so ProvidesService returns false before that.
		/// </summary>
		private IList<string> _provided_services;

		public Core(Extension extension, DiscoveryData discoverydata)
		{
			_extension = extension;
			_discoverydata = discoverydata;
		}

		/// <summary>
		/// Replaces the discovery data, so UniqueId and the address the next Connect dials follow
		/// the latest call.
		/// </summary>
		internal void Update(DiscoveryData discoverydata)
		{
			_discoverydata = discoverydata;
		}

		internal DiscoveryData DiscoveryData
		{
			get { return _discoverydata; }
		}

		public T GetService<T>() where T : class
		{
			return Utils.CreateServiceConsumer<T>(_extension, this);
		}

		/// <summary>
		/// Only NotSupportedException is turned into false; any other exception from
		/// CreateServiceConsumer still propagates.
		/// </summary>
		public bool TryGetService<T>(out T service) where T : class
		{
			try
			{
				service = Utils.CreateServiceConsumer<T>(_extension, this);
				return true;
			}
			catch (NotSupportedException)
			{
				service = default(T);
				return false;
			}
		}

		internal MooConnection Connection
		{
			get { return _connection; }
		}

		/// <summary>
		/// cb_result runs only for a Registered, NotCompatible or Unregistered reply. A failed
		/// connect raises ConnectionFailed and a null reply raises Disconnected, without calling
		/// it, and any other reply name calls nothing.
		/// </summary>
		internal void Connect(ResultCallback cb_result)
		{
			var my_lock = new object();
			var ip_address = _discoverydata.IPAddress;
			var tcpport = _discoverydata.TcpPort;
			Debug.WriteLine(	"Connecting to {0}:{1}", ip_address, tcpport );
			// The read buffer size comes from MooConstants; the address is passed as its string
			// form.
			var tcpClient = new Crestron.SimplSharp.CrestronSockets.TCPClient( (ip_address.ToString()), tcpport, MooConstants.DefaultReadBufferSize);
			// Turns off Nagle so small protocol messages go out at once; if setting it throws, the
			// exception is swallowed and the connect still goes ahead.
			try { tcpClient.Nagle = false; }
			catch { }
			tcpClient.ConnectToServerAsync((o) => {
				// A connect that failed raises ConnectionFailed and sends nothing.
				if (o.ClientStatus != Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED)
				{
					OnConnectionFailed();
					return;
				}
				// Handlers and _connection are set before Start, so anything the connection raises
				// once started already finds them.
				var conn = new MooConnection(new MooSocketTransport(new ClientSocket(tcpClient)));
				conn.Disconnected += ev_connection_disconnected;
				conn.RequestReceived += OnRequestReceived;
				_connection = conn;
				conn.Start();

				var moo = new MooMessage();
				moo.Name = "com.roonlabs.registry:1/register";
				moo.SetHeader("Content-Type", "application/json");

				string token;
				// The bool result is ignored, so token is sent as whatever TryGetToken leaves in
				// it, as when nothing is saved for this core.
				_extension.ExtensionState.TryGetToken(UniqueId, out token);

				var body = new JDictionary();
				body.Add("extension_id", _extension.ExtensionInfo.ExtensionId);
				body.Add("display_name", _extension.ExtensionInfo.DisplayName);
				body.Add("display_version", _extension.ExtensionInfo.DisplayVersion);
				body.Add("publisher", _extension.ExtensionInfo.Publisher);
				body.Add("email", _extension.ExtensionInfo.Email);
				// The three service lists are built from the extension by Utils.
				body.Add("required_services", Utils.GetRequiredServiceIds(_extension));
				body.Add("optional_services", Utils.GetOptionalServiceIds(_extension));
				body.Add("provided_services", Utils.GetProvidedServiceIds(_extension));
				body.Add("token", token);
				// Website and dev are sent only when set, so an unset value leaves its key out
				// rather than sending null or false.
				if (_extension.ExtensionInfo.Website != null)
				{
					body.Add("website", _extension.ExtensionInfo.Website);
				}
				if (_extension.ExtensionInfo.IsDev)
				{
					body.Add("dev", true);
				}

				moo.Content.Set(JSON.JsonEncode(body));

				Debug.WriteLine("[core] sending register request");

				conn.Request(moo, (response) => {
					// A null reply is treated as a dropped connection: Disconnected is raised and
					// cb_result is not called.
					if (response == null)
					{
						Debug.WriteLine("[core] response == null");
						OnDisconnected();
						return;
					}
					if (response.Name == "Registered")
					{
						Debug.WriteLine("[core] response registered");
						var payload = JSON.JsonDecode(response.Content.AsString());
						DisplayName = payload.GetString("display_name");
						DisplayVersion = payload.GetString("display_version");
						_provided_services = payload.GetStringList("provided_services");

						// Stores the token the core returned under this core's UniqueId, so the
						// next Connect sends it back.
						_extension.ExtensionState.SaveToken(UniqueId, payload.GetString("token"));

						// Connected is raised before cb_result, so event handlers run before the
						// caller sees Success.
						OnConnected();
						lock (my_lock)
						{
							cb_result(Status.Success);
						}
						return;
					}
					if (response.Name == "NotCompatible")
					{
						Debug.WriteLine("[core] response notcompatible");
						OnConnectionFailed();
						lock (my_lock)
						{
							cb_result(new Status("NotCompatible"));
						}
						return;
					}
					if (response.Name == "Unregistered")
					{
						Debug.WriteLine("[core] response unregistered");
						OnDisconnected();
						lock (my_lock)
						{
							cb_result(new Status("Unregistered"));
						}
						return;
					}
				});
			});
		}

		private void ev_connection_disconnected(MooDisconnectReason conn)
		{
			OnDisconnected();
		}

		/// <summary>
		/// Compares against the service ids the core listed in its Registered reply.
		/// </summary>
		public bool ProvidesService(string service_id)
		{
			return _provided_services != null && _provided_services.Contains(service_id);
		}

		private void OnRequestReceived(MooRequestContext rcx, MooMessage req)
		{
			string name = req.Name;
			JDictionary body = null;


			// Only bother to parse it if we were asked to
			if (req.ContentType == "application/json")
			{
				// The `as` cast leaves body null when the JSON is not an object, and a non-JSON
				// content type also leaves it null.
				body = JSON.JsonDecode(req.Content.AsString()) as JDictionary;
			}

			// Splits at the first slash: "com.roonlabs.ping:1/ping" gives svcname
			// "com.roonlabs.ping:1" and methodname "ping". A name with no slash is answered with
			// InvalidRequest.
			int sepidx = name.IndexOf('/');
			if (sepidx == -1)
			{
				Utils.Complete(rcx, "InvalidRequest", new JDictionary(){
					{"message", string.Format(	"invalid request: name should look like com.roonlabs.servicename:1/something", name) } });
				return;
			}

			var svcname = name.Substring(0, sepidx);
			var methodname = name.Substring(sepidx + 1);

			IServiceProvider provider;
			// svcname must match a ProvidedServices key exactly, version suffix included;
			// otherwise the reply is NotSupported.
			if (_extension.ProvidedServices.TryGetValue(svcname, out provider))
			{
				try
				{
					provider.ProcessRequest(this, rcx, svcname, methodname, body);
				}
				catch (JSONException e)
				{
					Utils.Complete(rcx, "InvalidRequest", new JDictionary() { { "message", e.Message ?? "Unknown Error"} });
				}
				catch (Exception e)
				{
					Utils.Complete(rcx, "UnexpectedError", new JDictionary() { { "message", e.Message ?? "Unknown Error"} });
					throw;
				}
				return;
			}
			else
			{
				Utils.Complete(rcx, "NotSupported", new JDictionary()
				{
					{ "message", string.Format("request not supported: {0}",name) },
				});
				return;
			}
		}


		/// <summary>
		/// The private event field holds the handlers; the public accessor below only adds and
		/// removes them.
		/// </summary>
		private event Action<Core> _disconnected;
		private void OnDisconnected()
		{
			if (_disconnected != null)
				_disconnected(this);
		}

		internal event Action<Core> Disconnected
		{
			// Synchronized on an instance accessor locks on this Core, so concurrent subscribe and
			// unsubscribe calls are serialized.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _disconnected += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _disconnected -= value; }
		}

		private event Action<Core> _connectionfailed;
		private void OnConnectionFailed()
		{
			if (_connectionfailed != null)
				_connectionfailed(this);
		}

		internal event Action<Core> ConnectionFailed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _connectionfailed += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _connectionfailed -= value; }
		}


		private event Action<Core> _connected;
		private void OnConnected()
		{
			if (_connected != null)
				_connected(this);
		}

		internal event Action<Core> Connected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _connected += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _connected -= value; }
		}

		public string UniqueId
		{
			get { return _discoverydata.UniqueId; }
		}

		public string DisplayName { get; private set; }
		public string DisplayVersion { get; private set; }

		#region IDisposable implementation
		/// <summary>
		/// A second call finds _connection null and does nothing.
		/// </summary>
		public void Dispose()
		{
			Debug.WriteLine("Core.cs, Dispose()");
			lock (_lock)
			{
				if (_connection != null)
				{
					_connection.Dispose();
					_connection = null;
				}
			}
		}
		#endregion
	}
}
