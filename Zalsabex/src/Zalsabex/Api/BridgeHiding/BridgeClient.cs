/*
 * Talks to a bridge server over a TCP socket using Moo messages, sending transport commands such
 * as grouping, muting, volume, seek and standby. Init opens the socket asynchronously and, once it
 * is connected, wraps it in a MooConnection that every request and subscription goes through. Each
 * command builds a JSON dictionary, hands it to Request with a service method name, and turns the
 * reply into a status for its callback.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Zalsabex.Moo;
using Zalsabex.JSONExtensions;
using IPAddress = Crestron.SimplSharp.IPAddress;

namespace Zalsabex.Api.BridgeHiding
{
	public class BridgeClient
	{
		/// <summary>
		/// Null until the connect callback in Init succeeds; Request and Subscribe use it directly.
		/// </summary>
		MooConnection _connection;

		/// <summary>
		/// Address of the processor whose BridgeServer this client connects to.
		/// </summary>
		public static string ServerAddress = "192.168.1.198";

		/// <summary>
		/// Only stores the name, which the shown code uses in trace output; no socket is opened
		/// until Init.
		/// </summary>
		public BridgeClient(string name) {
			_name = name;
		}

		/// <summary>
		/// Connects asynchronously and returns at once. Request and Subscribe use _connection,
		/// which is set only inside the connect callback, so call them only after conn_cb has run;
		/// it runs only once connected.
		/// </summary>
		public void Init(Action conn_cb)
		{
			Debug.WriteTrace("bridge client constructor, name: {0}",_name);
			var client = new Crestron.SimplSharp.CrestronSockets.TCPClient(new Crestron.SimplSharp.IPEndPoint(Crestron.SimplSharp.IPAddress.Parse(ServerAddress), 9001), MooConstants.DefaultReadBufferSize);
            // Turning Nagle off sends small request messages without coalescing delay; the empty
            // catch keeps a failure to set it from stopping the connect.
            try { client.Nagle = false; } catch { }
			Debug.WriteTrace("bridge client constructor, after client ctor");
			client.ConnectToServerAsync(client2 =>
			{
				Debug.WriteTrace("bridge client constructor, client connnect cb 1, status: {0}, address: {1}",client2.ClientStatus,client2.AddressClientConnectedTo);
				// A failed connect builds no connection, and conn_cb does not run.
				if (client2.ClientStatus != Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED) return;
				// Wraps the connected socket in the transport and connection layers; Start runs
				// before conn_cb, so the callback receives a started connection.
				_connection = new MooConnection(new MooSocketTransport(new ClientSocket(client2)));
				_connection.Start();
				conn_cb();
				Debug.WriteTrace("bridge client constructor, client connnect cb 2");
			});
			Debug.WriteTrace("bridge client ctor end, name: {0}",_name);
		}

		string _name;
		public void GroupOutputs(IEnumerable<ZoneOrOutput> outputs, ResultCallback cb_result)
		{
			// Flattens every item's output ids into one list, so a zone that has several outputs
			// contributes all of them; empty input sends an empty list.
			var output_ids = outputs.SelectMany(x => x.AllOutputIds).ToList();
			Request("com.roonlabs.transport:1/group_outputs", new JDictionary() {
				{ "output_ids", new JList(output_ids.Select(x => (object)x)) }
			}, result => {
				// The status comes only from the reply's message name, or from the failed request.
				// Any reply content is ignored.
				cb_result( result.ReplyStatus() );
			});
		}

		/// <summary>
		/// Sends the same payload as GroupOutputs under the ungroup method name.
		/// </summary>
		public void UngroupOutputs(IEnumerable<ZoneOrOutput> outputs, ResultCallback cb_result)
		{
			var output_ids = outputs.SelectMany(x => x.AllOutputIds).ToList();
			Request("com.roonlabs.transport:1/ungroup_outputs", new JDictionary() {
				{ "output_ids", new JList(output_ids.Select(x => (object)x)) }
			}, result => {
				cb_result( result.ReplyStatus() );
			});
		}

		/// <summary>
		/// The three mute methods send the same method name and differ only in the "how" value:
		/// mute, unmute or toggle.
		/// </summary>
		internal void _Mute(string id, ResultCallback cb_result) {
			Request("com.roonlabs.transport:1/mute", new JDictionary {{"how", "mute"},{"output_id",id} }, result => cb_result( result.ReplyStatus()));
		}
		internal void _Unmute(string id, ResultCallback cb_result) {
			Request("com.roonlabs.transport:1/mute", new JDictionary {{"how", "unmute"},{"output_id",id} }, result => cb_result( result.ReplyStatus()));
		}
		internal void _ToggleMute(string id, ResultCallback cb_result) {
			Request("com.roonlabs.transport:1/mute", new JDictionary {{"how", "toggle"},{"output_id",id} }, result => cb_result( result.ReplyStatus()));
		}

		/// <summary>
		/// Maps the mode to its wire string; a mode outside the three cases adds no "how" key. The
		/// volume is sent unchanged, for example Relative with -5 sends how "relative" and value
		/// -5.
		/// </summary>
		internal void _ChangeVolume(string id, ChangeVolumeMode how, double volume, ResultCallback cb_result)
		{
			var dict = new JDictionary();
			dict.AddValue("output_id", id);
			switch (how) {
				case ChangeVolumeMode.Absolute: dict.AddValue("how", "absolute"); break;
				case ChangeVolumeMode.Relative: dict.AddValue("how", "relative"); break;
				case ChangeVolumeMode.RelativeStep: dict.AddValue("how", "relative_step"); break;
			}
			dict.AddValue("value", volume);
			Request("com.roonlabs.transport:1/change_volume", dict, result => cb_result( result.ReplyStatus()));
		}

		/// <summary>
		/// Each nullable's HasValue is the condition passed to AddValueIf, so only the settings
		/// given are meant to be added. Loop is sent as the enum member's name unchanged, while
		/// seek and control lower-case theirs.
		/// </summary>
		internal void _ChangeSettings(string id, bool? shuffle, bool? auto_radio, LoopType? loop, ResultCallback cb_result)
		{
			var dict = new JDictionary();
			dict.AddValue("zone_or_output_id", id);
			dict.AddValueIf(shuffle.HasValue, "shuffle", shuffle.GetValueOrDefault());
			dict.AddValueIf(auto_radio.HasValue, "auto_radio", auto_radio.GetValueOrDefault());
			dict.AddValueIf(loop.HasValue, "loop", loop.HasValue ? loop.Value.ToString() : null);
			Request("com.roonlabs.transport:1/change_settings", dict, result => cb_result( result.ReplyStatus()));
		}

		/// <summary>
		/// The seek mode is sent as its enum member name in lower case, with seconds as given.
		/// </summary>
		internal void _Seek(string id, SeekType how, int seconds, ResultCallback cb_result) {
			var dict = new JDictionary();
			dict.AddValue("zone_or_output_id", id);
			dict.AddValue("how", how.ToString().ToLower());
			dict.AddValue("seconds", seconds);
			Request("com.roonlabs.transport:1/seek", dict, result => cb_result( result.ReplyStatus()));
		}

		internal void _Control(string id, ControlType control, ResultCallback cb_result)
		{
			var dict = new JDictionary();
			dict.AddValue("zone_or_output_id", id);
			dict.AddValue("control", control.ToString().ToLower());
			Console.WriteLine("Transportclient, Control, dict.encode: {0}", Zalsabex.JSON.JsonEncode(dict));
			Request("com.roonlabs.transport:1/control", dict, result => cb_result( result.ReplyStatus()));
		}

		internal void _Transfer(string fromid, string toid, ResultCallback cb_result) {
			var dict = new JDictionary();
			dict.AddValue("from_zone_or_output_id", fromid);
			dict.AddValue("to_zone_or_output_id", toid);
			Request("com.roonlabs.transport:1/transfer_zone", dict, result => cb_result( result.ReplyStatus()));
		}

		/// <summary>
		/// control_key is added only when it is non-null; _Standby and _ConvenienceSwitch handle it
		/// the same way.
		/// </summary>
		internal void _ToggleStandby(string output_id, string control_key, ResultCallback cb_result) {
			var dict = new JDictionary();
			dict.AddValue("output_id", output_id);
			dict.AddValueIf(control_key != null, "control_key", control_key);
			Request("com.roonlabs.transport:1/toggle_standby", dict, result => cb_result( result.ReplyStatus()));
		}

		internal void _Standby(string output_id, string control_key, ResultCallback cb_result) {
			var dict = new JDictionary();
			dict.AddValue("output_id", output_id);
			dict.AddValueIf(control_key != null, "control_key", control_key);
			Request("com.roonlabs.transport:1/standby", dict, result => cb_result( result.ReplyStatus()));
		}

		/// <summary>
		/// Unlike the other commands, this one reads the reply. A failed request passes its status
		/// through, a "Success" reply gives IsSuccess true, a "Failed" reply carries the optional
		/// "reason" from its JSON content, and any other message name becomes UnexpectedError.
		/// </summary>
		internal void _ConvenienceSwitch(string output_id, string control_key, ResultCallback<ConvenienceSwitchResult> cb_result) {
			var dict = new JDictionary();
			dict.AddValue("output_id", output_id);
			dict.AddValueIf(control_key != null, "control_key", control_key);
			Request("com.roonlabs.transport:1/convenience_switch", dict, result => {
				if (result.IsFailure) { cb_result( result.Status ); return; }
				var m = result.Value;
				var response = Utils.ContentAsJSON(m);
				if (m.Name == "Success") cb_result( new ConvenienceSwitchResult() { IsSuccess = true });
				else if (m.Name == "Failed") cb_result( new ConvenienceSwitchResult() { IsSuccess = false, Reason = response.GetOptString("reason") });
				else cb_result( Status.UnexpectedError );
			});
		}

		/// <summary>
		/// Builds a message named after the service method; content and its JSON content type are
		/// set only when jd is non-null. A null response from the connection is reported as
		/// NetworkError, and any other reply is passed on as the result.
		/// </summary>
		public void Request(string name, JDictionary jd, ResultCallback<MooMessage> cb_result)
		{
			Debug.WriteTrace("client request, name: {0}",name);
			var m = new MooMessage() { Name = name };
			if (jd != null) {
				m.Content.Set(JSON.JsonEncode(jd));
				m.ContentType = "application/json";
			}
			Debug.WriteTrace("client request, after jd check");
			_connection.Request(m, response => {
				Debug.WriteTrace("api bridge, response, null? {0}",response == null);
				if (response == null) {
					cb_result(Status.NetworkError);
				} else {
					cb_result(response);
				}
			});
		}

		/// <summary>
		/// Sends one request whose replies keep arriving: the first reply goes to cb_first and
		/// every later one to cb_rest, tracked by a flag captured per call. A null response goes to
		/// cb_first as NetworkError at any point, not only before the first reply. Content is
		/// encoded with ToOneLine here, whereas Request uses JSON.JsonEncode.
		/// </summary>
		public void Subscribe(string name, JDictionary jd, ResultCallback<MooMessage> cb_first, ResultCallback<MooMessage> cb_rest)
		{
			Debug.WriteTrace("client bridge, subscribe, start");
			var m = new MooMessage() { Name = name };
			if (jd != null) {
				m.Content.Set(jd.ToOneLine());
				m.ContentType = "application/json";
			}
			bool first = true;
			Debug.WriteTrace("client bridge, subscribe, 1");
			_connection.Request(m, response => {
				if (response == null) {
					cb_first(Status.NetworkError);
				} else if (first) {
					first = false;
					cb_first(response);
				} else {
					cb_rest (response);
				}
			});
			Debug.WriteTrace("client bridge, subscribe, end");
		}
	}
}
