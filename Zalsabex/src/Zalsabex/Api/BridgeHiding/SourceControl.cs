/*
 * Wraps one source control of a zone output, filled from a JSON object. It sends standby and
 * convenience-switch commands through the bridge client, using the owning output's id and this
 * control's key. Load can run again on the same instance to refresh its fields.
 */
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api.BridgeHiding
{
	public class SourceControl
	{
		private readonly BridgeClient _client;
		private readonly ZoneOutput _output;

		public string ControlKey { get; private set; }
		public string DisplayName { get; private set; }
		public SourceStatus Status { get; private set; }
		public bool SupportsStandby { get; private set; }

		internal SourceControl(ZoneOutput output, BridgeClient client, JDictionary json)
		{
			_output = output;
			_client = client;
			Load(json);
		}

		internal void Load(JDictionary json)
		{
			// control_key is read as optional, unlike display_name and status.
			ControlKey = json.GetOptString("control_key");
			DisplayName = json.GetString("display_name");
			SourceStatus status;
			// If the status text does not parse, Status keeps its previous value, or the enum
			// default on first load.
			if (Utils.Enum_TryParse(json.GetString("status"), true, out status))
				Status = status;
			SupportsStandby = json.GetBool("supports_standby");
		}

		public void ToggleStandby(ResultCallback cb_result)
		{
			// The output id and ControlKey are read at call time, so the values from the latest
			// Load are sent.
			_client._ToggleStandby(_output.OutputId, ControlKey, cb_result);
		}

		public void Standby(ResultCallback cb_result)
		{
			_client._Standby(_output.OutputId, ControlKey, cb_result);
		}

		public void ConvenienceSwitch(ResultCallback<ConvenienceSwitchResult> cb_result)
		{
			_client._ConvenienceSwitch(_output.OutputId, ControlKey, cb_result);
		}
	}
}
