/*
 * Models one output within a zone as the bridge reports it. Load copies the zone-level state,
 * transport permissions, settings and now-playing info. It then finds this output's own entry in
 * the "outputs" list by id and builds the source controls and volume from that entry. The
 * constructor and Update both go through Load, which raises ChangedEvent at its end. Transport,
 * seek, transfer and settings commands are addressed by the zone id from the latest load, while
 * volume and source commands use the output id.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api.BridgeHiding
{
	public class ZoneOutput
	{
		private readonly BridgeClient _client;
		private readonly string _outputid;

		private void NotifyChanged()
		{
			// The event is copied to a local first, so a handler removed between the null check
			// and the call cannot cause a null invocation.
			var tmp = ChangedEvent;
			if (tmp != null)
			{
				tmp();
			}
		}

		public delegate void ZoneOutputChangedDelegate();
		public event ZoneOutputChangedDelegate ChangedEvent;

		public string ZoneId { get; private set; }
		public string OutputId { get { return _outputid; } }

		public string DisplayName { get; private set; }

		public ZoneState State { get; private set; }

		public int? SeekPosition { get; private set; }

		public bool IsPreviousAllowed { get; private set; }
		public bool IsNextAllowed { get; private set; }
		public bool IsPauseAllowed { get; private set; }
		public bool IsPlayAllowed { get; private set; }
		public bool IsSeekAllowed { get; private set; }

		public ZoneSettings Settings { get; private set; }

		public NowPlayingInfo NowPlaying { get; private set; }

		public List<string> CanGroupWithOutputIds { get; private set; }

		public List<SourceControl> SourceControls { get; private set; }

		public VolumeControl Volume { get; private set; }

		internal ZoneOutput(BridgeClient client, string outputid, JDictionary json)
		{
			Debug.WriteTrace("zoneoutput constructor, id: {0}", outputid);

			_client = client;
			_outputid = outputid;
			// The list must exist before Load, because Load clears and refills SourceControls in
			// place rather than replacing it.
			SourceControls = new List<SourceControl>();
			CanGroupWithOutputIds = new List<string>();

			Debug.WriteTrace("zoneoutput constructor 1");

			Load(json);

			Debug.WriteTrace("zoneoutput constructor end");
		}

		/// <summary>
		/// Refreshes this same instance from new JSON; subscribers learn of it through the event
		/// that Load raises.
		/// </summary>
		public void Update(JDictionary json)
		{
			Load(json);
		}

		internal void Load(JDictionary json)
		{
			Debug.WriteTrace("zoneoutput, load start");

			ZoneId = json.GetString("zone_id");
			DisplayName = json.GetString("display_name");

			Debug.WriteTrace("zoneoutput, load 1");

			ZoneState state;
			// An unparseable state leaves State at its previous value.
			if (Utils.Enum_TryParse(json.GetString("state"), true, out state))
				State = state;
			SeekPosition = json.GetOptInt("seek_position");

			Debug.WriteTrace("zoneoutput, load 2");

			IsPreviousAllowed = json.GetBool("is_previous_allowed");
			IsNextAllowed = json.GetBool("is_next_allowed");
			IsPauseAllowed = json.GetBool("is_pause_allowed");

			Debug.WriteTrace("zoneoutput, load 3");

			IsPlayAllowed = json.GetBool("is_play_allowed");
			IsSeekAllowed = json.GetBool("is_seek_allowed");
			// Settings and NowPlaying are rebuilt as new objects on every load and become null
			// when their key is absent, so older references do not see later updates.
			Settings = json.ContainsKey("settings") ? new ZoneSettings((JDictionary)json["settings"]) : null;
			NowPlaying = json.ContainsKey("now_playing") ? new NowPlayingInfo((JDictionary)json["now_playing"]) : null;

			Debug.WriteTrace("zoneoutput, load 4");

			// First throws if no output entry has this id. The fields above are then already
			// updated, but the source controls, the volume and the change event are skipped.
			var info = json.GetListOrEmpty("outputs").First(x => x.GetString("output_id") == _outputid);

			Debug.WriteTrace("zoneoutput, load 4.5");

			// Source controls are rebuilt from scratch each load, so SourceControl objects from an
			// earlier load are no longer in the list.
			SourceControls.Clear();

			Debug.WriteTrace("zoneoutput, load 5");

			foreach (var sc in info.GetListOrEmpty("source_controls").Select(x => new SourceControl(this, _client, (JDictionary)x)))
				SourceControls.Add(sc);

			Debug.WriteTrace("zoneoutput, load 6");

			// An existing VolumeControl is reloaded rather than replaced, keeping held references
			// valid. Volume becomes null only when the entry has no volume object.
			var volume = info.GetOptObject("volume") as JDictionary;
			if (volume != null)
			{
				Debug.WriteTrace("zoneoutput, load 7");
				if (Volume == null)
					Volume = new VolumeControl(_client, this, volume);
				else
					Volume.Load(volume);
			}
			else if (Volume != null)
			{
				Volume = null;
			}

			Debug.WriteTrace("zoneoutput, load 8");

			// This runs after every field is set. During the constructor no handler can be
			// attached yet, so nothing fires then.
			NotifyChanged();

			Debug.WriteTrace("zoneoutput, load end");
		}

		public void TransportControl(ControlType control, ResultCallback cb_result)
		{
			_client._Control(ZoneId, control, cb_result);
		}

		public void Seek(SeekType how, int seconds, ResultCallback cb_result)
		{
			_client._Seek(ZoneId, how, seconds, cb_result);
		}

		/// <summary>
		/// The target is identified by the other object's ZoneOrOutputId, so it can be either a
		/// zone or an output.
		/// </summary>
		public void Transfer(ZoneOrOutput other, ResultCallback cb_result)
		{
			_client._Transfer(ZoneId, other.ZoneOrOutputId, cb_result);
		}

		public void ChangeSettings(bool? shuffle, bool? auto_radio, LoopType? loop, ResultCallback cb_result)
		{
			_client._ChangeSettings(ZoneId, shuffle, auto_radio, loop, cb_result);
		}
	}
}
