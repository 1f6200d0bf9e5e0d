using System.ComponentModel;
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
	/// <summary>
	/// Output.
	/// </summary>
	public class Output : INotifyPropertyChanged, ZoneOrOutput
	{
		private readonly TransportService _service;

		/// <summary>
		/// Gets the zone or output identifier which can be passed to Zone or Output requests.
		/// </summary>
		/// <value>The zone or output identifier.</value>
		public string ZoneOrOutputId {
			get
			{
				return OutputId;
			}
		}

		public IEnumerable<string> AllOutputIds {
			get {
				// A single output answers with just its own id, matching the shape of a zone's
				// list of all its output ids.
				return new []{OutputId};
			}
		}

		/// <summary>
		/// Gets the zone.
		/// </summary>
		/// <value>The zone.</value>
		public Zone Zone { get; private set; }
		/// <summary>
		/// Gets the output identifier.
		/// </summary>
		/// <value>The output identifier.</value>
		public string OutputId { get; private set; }
		/// <summary>
		/// Gets the zone identifier.
		/// </summary>
		/// <value>The zone identifier.</value>
		public string ZoneId { get; private set; }
		/// <summary>
		/// Gets the can group with output identifiers.
		/// </summary>
		/// <value>The can group with output identifiers.</value>
		public List<string> CanGroupWithOutputIds { get; private set; }
		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public string DisplayName { get; private set; }
		/// <summary>
		/// Gets the source controls.
		/// </summary>
		/// <value>The source controls.</value>
		public List<SourceControl> SourceControls { get; private set; }
		/// <summary>
		/// Gets the volume.
		/// </summary>
		/// <value>The volume.</value>
		public VolumeControl Volume { get; private set; }


		/// <summary>
		/// Load the specified json and zone.
		/// </summary>
		/// <param name="json">Json.</param>
		/// <param name="zone">Zone.</param>
		internal void Load(JDictionary json, Zone zone)
		{
			OutputId = json.GetString ("output_id");
			ZoneId = json.GetString ("zone_id");
			// The lists are cleared and refilled rather than replaced, so references handed out
			// earlier stay current.
			CanGroupWithOutputIds.Clear ();
			foreach (var x in json.GetStringList ("can_group_with_output_ids"))
				CanGroupWithOutputIds.Add (x);
			DisplayName = json.GetString("display_name");
			SourceControls.Clear ();
			// Source controls are recreated on every load, unlike Volume. The cast throws if an
			// entry is not a JSON object.
			foreach (var x in json.GetListOrEmpty("source_controls").Select(x => new SourceControl(this, _service, (JDictionary)x)))
				SourceControls.Add (x);
			var volume = json.GetOptObject ("volume") as JDictionary;
			if (volume != null)
			{
				// An existing VolumeControl is reloaded in place so its listeners keep working. It
				// is dropped when the message carries no volume object.
				if (Volume == null)
					Volume = new VolumeControl (_service, this, volume);
				else
					Volume.Load (volume);
			}
			else if (Volume != null)
			{
				Volume = null;
			}
			// Zone is assigned after the source controls and volume are built or reloaded, so
			// those still see the previous Zone, which is null during construction. It is set
			// before the notification so listeners of this output see the new one.
			Zone = zone;
			NotifyPropertyChanged ();
		}

		/// <summary>
		/// Control the specified control and cb_result.
		/// </summary>
		/// <param name="control">Control.</param>
		/// <param name="cb_result">Cb result.</param>
		public void TransportControl(ControlType control, ResultCallback cb_result)
		{
			_service._Control (OutputId, control, cb_result);
		}

		/// <summary>
		/// Seek the specified how, seconds and cb_result.
		/// </summary>
		/// <param name="how">How.</param>
		/// <param name="seconds">Seconds.</param>
		/// <param name="cb_result">Cb result.</param>
		public void Seek(SeekType how, int seconds, ResultCallback cb_result)
		{
			_service._Seek (OutputId, how, seconds, cb_result);
		}

		/// <summary>
		/// Transfer the specified other and cb_result.
		/// </summary>
		/// <param name="other">Other.</param>
		/// <param name="cb_result">Cb result.</param>
		public void Transfer(ZoneOrOutput other, ResultCallback cb_result)
		{
			_service._Transfer (OutputId, other.ZoneOrOutputId, cb_result);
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
			Debug.WriteTrace (
				"output changesettings, id: {0}, shuffle: {1}, radio: {2}, loop: {3}",
				OutputId,
				shuffle,
				auto_radio,
				loop);
			_service._ChangeSettings (OutputId,
				shuffle,
				auto_radio,
				loop,
				cb_result);
		}

		public void ConvenienceSwitch(ResultCallback<ConvenienceSwitchResult> cb_result)
		{
			_service._ConvenienceSwitch (OutputId, null, cb_result);
		}

		public void Standby(ResultCallback cb_result)
		{
			_service._Standby (OutputId, null, cb_result);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Zalsabex.Api.Output"/> class.
		/// </summary>
		/// <param name="service">Service.</param>
		/// <param name="json">Json.</param>
		/// <param name="zone">Zone.</param>
		public Output(TransportService service, JDictionary json, Zone zone)
		{
			_service = service;
			// The lists must exist before Load, which clears them. Volume starts null, so the
			// first Load creates it.
			CanGroupWithOutputIds = new List<string> ();
			SourceControls = new List<SourceControl> ();
			Load (json, zone);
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
			// The null check is needed because raising an event with no subscribers would throw.
			if (PropertyChanged != null)
				PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
		}
		private void NotifyPropertyChanged()
		{
			// An empty property name tells listeners that every property may have changed, so one
			// event covers the whole reload.
			NotifyPropertyChanged ("");
		}

		public JDictionary ToJson()
		{
			var json = new JDictionary ();
			json ["output_id"] = OutputId;
			json ["zone_id"] = ZoneId;
			var can_group_with_output_ids = new JList ();
			foreach (var x in CanGroupWithOutputIds)
				can_group_with_output_ids.Add (x);
			json ["can_group_with_output_ids"] = can_group_with_output_ids;
			json ["display_name"] = DisplayName;
			if (Volume != null)
			{
				var x = new JDictionary ();
				// Any volume type other than Db is written as "number". Source controls are not
				// written.
				x ["type"] = Volume.Type == VolumeControlType.Db ? "db" : "number";
				x ["min"] = Volume.Min;
				x ["max"] = Volume.Max;
				x ["value"] = Volume.Value;
				x ["step"] = Volume.Step;
				x ["is_muted"] = Volume.IsMuted;
				json ["volume"] = x;
			}
			return json;
		}
	}

	/// <summary>
	/// Volume control.
	/// </summary>
	public class VolumeControl
	{
		private readonly TransportService _service;
		private readonly Output _output;

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public VolumeControlType Type { get; private set; }
		/// <summary>
		/// Gets the minimum.
		/// </summary>
		/// <value>The minimum.</value>
		public double Min { get; private set; }
		/// <summary>
		/// Gets the max.
		/// </summary>
		/// <value>The max.</value>
		public double Max { get; private set; }
		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public double Value { get; private set; }
		/// <summary>
		/// Gets the step.
		/// </summary>
		/// <value>The step.</value>
		public double Step { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is muted.
		/// </summary>
		/// <value><c>true</c> if this instance is muted; otherwise, <c>false</c>.</value>
		public bool IsMuted { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Zalsabex.Api.VolumeControl"/> class.
		/// </summary>
		/// <param name="service">Service.</param>
		/// <param name="output"></param>
		/// <param name="json">Json.</param>
		public VolumeControl(TransportService service, Output output, JDictionary json)
		{
			_service = service;
			_output = output;
			Load (json);
		}

		/// <summary>
		/// Load the specified json.
		/// </summary>
		/// <param name="json">Json.</param>
		internal void Load(JDictionary json)
		{
			VolumeControlType type = VolumeControlType.Number;
			// Type is only assigned when parsing succeeds, so an unknown type keeps the previous
			// value, or the enum default on the first load.
			if (Utils.Enum_TryParse (json.GetString ("type"), true, out type))
				Type = type;
			Min = json.GetDouble ("min");
			Max = json.GetDouble ("max");
			Step = json.GetDouble ("step");
			// Value is stored as sent. Nothing here keeps it within Min and Max or aligns it to
			// Step.
			Value = json.GetDouble ("value");
			IsMuted = json.GetBool ("is_muted");
			NotifyPropertyChanged ();
		}

		/// <summary>
		/// Mute the specified cb_result.
		/// </summary>
		/// <param name="cb_result">Cb result.</param>
		public void Mute(ResultCallback cb_result)
		{
			// The owning output's id is read at call time, so commands follow any id change made
			// by a later load.
			_service._Mute (_output.OutputId, cb_result);
		}

		/// <summary>
		/// Unmute the specified cb_result.
		/// </summary>
		/// <param name="cb_result">Cb result.</param>
		public void Unmute(ResultCallback cb_result)
		{
			_service._Unmute (_output.OutputId, cb_result);
		}

		/// <summary>
		/// ToggleMute the specified cb_result.
		/// </summary>
		/// <param name="cb_result">Cb result.</param>
		public void ToggleMute(ResultCallback cb_result)
		{
			_service._ToggleMute (_output.OutputId, cb_result);
		}

		/// <summary>
		/// ChangeVolume the specified mode, value and cb_result.
		/// </summary>
		/// <param name="mode">Mode.</param>
		/// <param name="value">Value.</param>
		/// <param name="cb_result">Cb result.</param>
		public void ChangeVolume(ChangeVolumeMode mode, double value, ResultCallback cb_result)
		{
			_service._ChangeVolume (_output.OutputId,
				mode,
				value,
				cb_result);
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
			// As in Output, an empty name signals that every volume property may have changed.
			NotifyPropertyChanged ("");
		}
	}
}
