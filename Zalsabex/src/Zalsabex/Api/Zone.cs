using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
	/// <summary>
	/// Zone.
	/// </summary>
	public class Zone : INotifyPropertyChanged, ZoneOrOutput
	{
		private readonly TransportService _service;

		/// <summary>
		/// Gets the zone identifier which can be passed to Zone or Output requests.
		/// </summary>
		/// <value>The zone or output identifier.</value>
		public string ZoneOrOutputId {
			get
			{
				// Zone and Output both expose this id, so either one can be passed where a zone or
				// an output is expected.
				return ZoneId;
			}
		}

		public IEnumerable<string> AllOutputIds {
			get {
				// This is evaluated lazily over the live list, so the ids reflect Outputs at
				// enumeration time. Enumerating it while Load refills the list throws.
				return Outputs.Select (x => x.OutputId);
			}
		}

		/// <summary>
		/// Gets the zone identifier.
		/// </summary>
		/// <value>The zone identifier.</value>
		public string ZoneId { get; private set; }
		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName { get; private set; }
		/// <summary>
		/// Gets the outputs.
		/// </summary>
		/// <value>The outputs.</value>
		public List<Output> Outputs { get; private set; }
		/// <summary>
		/// Gets the state.
		/// </summary>
		/// <value>The state.</value>
		public ZoneState State { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is previous allowed.
		/// </summary>
		/// <value><c>true</c> if this instance is previous allowed; otherwise, <c>false</c>.</value>
		public bool IsPreviousAllowed { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is next allowed.
		/// </summary>
		/// <value><c>true</c> if this instance is next allowed; otherwise, <c>false</c>.</value>
		public bool IsNextAllowed { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is pause allowed.
		/// </summary>
		/// <value><c>true</c> if this instance is pause allowed; otherwise, <c>false</c>.</value>
		public bool IsPauseAllowed { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is play allowed.
		/// </summary>
		/// <value><c>true</c> if this instance is play allowed; otherwise, <c>false</c>.</value>
		public bool IsPlayAllowed { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is seek allowed.
		/// </summary>
		/// <value><c>true</c> if this instance is seek allowed; otherwise, <c>false</c>.</value>
		public bool IsSeekAllowed { get; private set; }
		/// <summary>
		/// Gets the settings.
		/// </summary>
		/// <value>The settings.</value>
		public ZoneSettings Settings { get; private set; }
		/// <summary>
		/// Gets the now playing.
		/// </summary>
		/// <value>The now playing.</value>
		public NowPlayingInfo NowPlaying { get; private set; }

		/// <summary>
		/// Load the specified json.
		/// </summary>
		/// <param name="json">Json.</param>
		internal void Load(JDictionary json)
		{
			Debug.WriteTrace ("zone load, id: {0}, json: {1}", ZoneId, json.ToString());
			
			ZoneId = json.GetString ("zone_id");
			DisplayName = json.GetString ("display_name");

			foreach (var x in _service.Outputs)
				Debug.WriteDebug (x.ToJson ().ToOneLine ());

			// Existing Output instances are reused and reloaded in place, so handlers attached to
			// them stay attached. ToDictionary throws if two outputs share an OutputId.
			var existing_outputs_by_id = _service.Outputs.ToDictionary (x => x.OutputId);
			Outputs.Clear ();
			// The Select is lazy, so each reused output is reloaded, and raises its own change
			// event, inside this loop while Outputs holds only the entries added so far.
			foreach (var x in json.GetListOrEmpty("outputs").Select (x => { Output output; if (existing_outputs_by_id.TryGetValue (x.GetString ("output_id"), out output)) { output.Load (x as JDictionary, this); return output; }
						   else { return new Output (_service, x as JDictionary, this); } }))
				Outputs.Add (x);
			ZoneState state;
			// State is only assigned when parsing succeeds, so a missing or unrecognised value
			// keeps the previous state.
			if (Utils.Enum_TryParse(json.GetString ("state"), true, out state))
				State = state;
			IsPreviousAllowed = json.GetBool ("is_previous_allowed");
			IsNextAllowed = json.GetBool ("is_next_allowed");
			IsPauseAllowed = json.GetBool ("is_pause_allowed");
			IsPlayAllowed = json.GetBool ("is_play_allowed");
			IsSeekAllowed = json.GetBool ("is_seek_allowed");
			// Settings and NowPlaying are rebuilt as new objects on every load and become null
			// when their key is absent, so a reference to an old instance stops receiving updates.
			Settings = json.ContainsKey ("settings") ? new ZoneSettings (json ["settings"] as JDictionary) : null;
			NowPlaying = json.ContainsKey ("now_playing") ? new NowPlayingInfo (json ["now_playing"] as JDictionary) : null;

			Debug.WriteTrace ("zone state: {0}", State);

			// A single event covers the whole reload.
			NotifyPropertyChanged ();
		}

		/// <summary>
		/// Notifies the seek update.
		/// </summary>
		/// <param name="new_position">New position.</param>
		internal void SeekUpdate(int? new_position)
		{
			if (NowPlaying != null)
				NowPlaying.SeekUpdate (new_position);
			// Listeners are notified even when nothing is playing and no position was stored.
			NotifyPropertyChanged ();
		}

		/// <summary>
		/// Control the specified control and cb_result.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="cb_result">Cb result.</param>
		public void TransportControl(ControlType control, ResultCallback cb_result)
		{
			_service._Control (ZoneId, control, cb_result);
		}

		/// <summary>
		/// Seek the specified how, seconds and cb_result.
		/// </summary>
		/// <param name="how">How.</param>
		/// <param name="seconds">Seconds.</param>
		/// <param name="cb_result">Cb result.</param>
		public void Seek(SeekType how, int seconds, ResultCallback cb_result)
		{
			_service._Seek (ZoneId, how, seconds, cb_result);
		}

		/// <summary>
		/// Transfer the specified other and cb_result.
		/// </summary>
		/// <param name="other">Other.</param>
		/// <param name="cb_result">Cb result.</param>
		public void Transfer(ZoneOrOutput other, ResultCallback cb_result)
		{
			// The target is addressed by its ZoneOrOutputId, so it may be a zone or a single
			// output.
			_service._Transfer (ZoneId, other.ZoneOrOutputId, cb_result);
		}

		/// <summary>
		/// ChangeSettings the specified shuffle, auto_radio, loop and cb_result.
		/// </summary>
		/// <param name="shuffle">Shuffle.</param>
		/// <param name="auto_radio">Auto radio.</param>
		/// <param name="loop">Loop.</param>
		/// <param name="cb_result"></param>
		public void ChangeSettings(bool? shuffle, bool? auto_radio, LoopType? loop, ResultCallback cb_result)
		{
			_service._ChangeSettings (ZoneId,
				shuffle,
				auto_radio,
				loop,
				cb_result);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Zalsabex.Api.Zone"/> class.
		/// </summary>
		/// <param name="service">Service.</param>
		/// <param name="json">Json.</param>
		internal Zone(TransportService service, JDictionary json)
		{
			_service = service;
			// Outputs must exist before Load runs, because Load clears and refills this same list.
			Outputs = new List<Output> ();
			Load (json);
		}

		/// <summary>
		/// Occurs when property changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Notifies the property changed.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
		}
		private void NotifyPropertyChanged()
		{
			// An empty property name tells listeners that any property may have changed.
			NotifyPropertyChanged ("");
		}
		public JDictionary ToJson()
		{
			var json = new JDictionary ();
			json ["zone_id"] = ZoneId;
			json ["display_name"] = DisplayName;
			var outputs = new JList ();
			foreach (var x in Outputs)
				outputs.Add (x.ToJson ());
			json ["outputs"] = outputs;
			// The state is written as the lowercase enum name, the same text Load parses back.
			json ["state"] = State.ToString ().ToLower ();
			json ["is_next_allowed"] = IsNextAllowed;
			json ["is_previous_allowed"] = IsPreviousAllowed;
			json ["is_pause_allowed"] = IsPauseAllowed;
			json ["is_play_allowed"] = IsPlayAllowed;
			json ["is_seek_allowed"] = IsSeekAllowed;
			if (Settings != null) {
				var x = new JDictionary ();
				json ["settings"] = x;
				// Any loop state other than Loop or LoopOne is written as "disabled".
				switch (Settings.Loop) {
				case LoopState.Loop:
					x ["loop"] = "loop";
					break;
				case LoopState.LoopOne:
					x ["loop"] = "loop_one";
					break;
				case LoopState.Disabled:
				default:
					x ["loop"] = "disabled";
					break;
				}
				x ["shuffle"] = Settings.Shuffle;
				x ["auto_radio"] = Settings.AutoRadio;
			}
			if (NowPlaying != null) {
				var x = new JDictionary ();
				json ["now_playing"] = x;
				x ["seek_position"] = NowPlaying.SeekPosition;
				x ["length"] = NowPlaying.Length;
				x ["image_key"] = NowPlaying.ImageKey;

				var lines = new JDictionary ();
				lines ["line1"] = NowPlaying.OneLine;
				x ["one_line"] = lines;

				lines = new JDictionary ();
				// TwoLine must hold at least two entries and ThreeLine at least three, or this
				// indexing throws.
				lines ["line1"] = NowPlaying.TwoLine [0];
				lines ["line2"] = NowPlaying.TwoLine [1];
				x ["two_line"] = lines;

				lines = new JDictionary ();
				lines ["line1"] = NowPlaying.ThreeLine [0];
				lines ["line2"] = NowPlaying.ThreeLine [1];
				lines ["line3"] = NowPlaying.ThreeLine [2];
				x ["three_line"] = lines;
			}
			return json;
		}
	}
}
