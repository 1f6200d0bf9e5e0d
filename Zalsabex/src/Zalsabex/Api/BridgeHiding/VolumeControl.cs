/*
 * Holds the volume state of one zone output, parsed from JSON. It sends mute and volume-change
 * commands for that output through the bridge client. ZoneOutput keeps a single instance across
 * updates and calls Load on it, so references to it stay current.
 */
using System;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api.BridgeHiding
{
	public class VolumeControl
	{
		private readonly BridgeClient _client;
		private readonly ZoneOutput _output;

		public VolumeControlType Type { get; private set; }
		public double Min { get; private set; }
		public double Max { get; private set; }
		public double Value { get; private set; }
		public double Step { get; private set; }
		public bool IsMuted { get; private set; }

		public VolumeControl(BridgeClient client, ZoneOutput output, JDictionary json)
		{
			_client = client;
			_output = output;
			Load(json);
		}

		internal void Load(JDictionary json)
		{
			VolumeControlType type;
			// An unparseable type leaves Type unchanged, or at the enum default on first load.
			if (Utils.Enum_TryParse(json.GetString("type"), true, out type))
				Type = type;
			// Min, Max, Step and Value are copied as reported, with no range checks here.
			Min = json.GetDouble("min");
			Max = json.GetDouble("max");
			Step = json.GetDouble("step");
			Value = json.GetDouble("value");
			IsMuted = json.GetBool("is_muted");
		}

		public void Mute(ResultCallback cb_result)
		{
			// Mute commands are keyed only by the output id; there is no control key as in
			// SourceControl.
			_client._Mute(_output.OutputId, cb_result);
		}

		public void Unmute(ResultCallback cb_result)
		{
			_client._Unmute(_output.OutputId, cb_result);
		}

		public void ToggleMute(ResultCallback cb_result)
		{
			_client._ToggleMute(_output.OutputId, cb_result);
		}

		/// <summary>
		/// The mode and value are passed through unchanged; the client decides how the value is
		/// read for each mode.
		/// </summary>
		public void ChangeVolume(ChangeVolumeMode mode, double value, ResultCallback cb_result)
		{
			_client._ChangeVolume(_output.OutputId, mode, value, cb_result);
		}
	}
}
