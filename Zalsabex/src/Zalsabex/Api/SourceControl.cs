using System;

using System.ComponentModel;

using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
    ///
    /// Represents a Source Control for an <see cref="Output"/>.
    ///
    public class SourceControl
    {
        private readonly TransportService _service;
        /// <summary>
        /// Held so that each request reads the output's current OutputId when it is sent.
        /// </summary>
        private readonly Output _output;

        /// 
        /// Gets the control key.
        /// 
        public string ControlKey { get; private set; }
        /// 
        /// Gets the display name.
        /// 
        public string DisplayName { get; private set; }
        /// 
        /// Gets the status.
        /// 
        public SourceStatus Status { get; private set; }
        /// 
        /// Gets a value indicating whether this Source Control supports Standby.
        /// 
        public bool SupportsStandby { get; private set; }

        internal SourceControl(Output output, TransportService service, JDictionary json)
        {
            this._output = output;
            this._service = service;
            // Runs before any caller can subscribe, so the first load's notification reaches no
            // listener.
            Load(json);
        }

        internal void Load(JDictionary json)
        {
            // Requests use whatever ControlKey the latest Load set, so a reload retargets later
            // calls.
            this.ControlKey = json.GetOptString("control_key");
            this.DisplayName = json.GetString("display_name");
            SourceStatus music_source_status;
            // Status changes only when the text parses to a SourceStatus. An absent or
            // unrecognized value keeps the previous status, or the default on the first load.
            if (Utils.Enum_TryParse<SourceStatus>(json.GetString("status"), true, out music_source_status))
                Status = music_source_status;
            this.SupportsStandby = json.GetBool("supports_standby");
            // Raised once per load, even if no value changed. Listeners get one event for the
            // whole reload rather than one per property.
            this.NotifyPropertyChanged();
        }

        ///
        /// Sends a request to the source/endpoint to change its standby state.
        /// This call is only valid when the SourceControl has <see cref="SupportsStandby"/> set to true.
        ///
        /// Result of the request
        public void ToggleStandby(ResultCallback cb_result)
        {
            // The request goes to the output's id and this source's ControlKey. The result arrives
            // through cb_result rather than a return value.
            _service._ToggleStandby(_output.OutputId, ControlKey, cb_result);
        }

        ///
        /// Sends a request to the source/endpoint to place the endpoint into standby mode.
        /// This call is only valid when the SourceControl has <see cref="SupportsStandby"/> set to true.
        ///
        /// Result of the request
        public void Standby(ResultCallback cb_result)
        {
            _service._Standby(_output.OutputId, ControlKey, cb_result);
        }

        ///
        /// Many sources/endpoints provide convenience switch/hand off functionality.
        /// 
        /// Note that there are 3 types of sources/endpoints present in the system:
        /// 1. sources/endpoints like those that Zalsabex Bridge represents are considered not requiring anything to happen before hand, so immediate control is given
        ///   to Zalsabex.
        /// 2. sources/endpoints (eg, an Airplay zone) that are not playing content when Zalsabex gains control, essentially start playing immediately
        /// 3. sources/endpoints with physical devices connected via I/O (eg, a CD Player DAC connected to a Napster Endpoint) might take some time to convenience switch
        ///   while relays/buffers etc switch over.
        ///
        /// Number 1 is supported, as is number 2, however number 3 is not yet supported. Zalsabex treats convenience switch in the case of # 3 in the same manner as it treats any other external change to the zone.
        /// 
        /// Sources/endpoints that support transfer to / from also support hand off from unbound sources through Zalsabex into the source. This is a powerful capability, but operates only
        /// on 1 to 1 relationship between an Output and a SourceControl.
        /// 
        /// SourceControls that have <see cref="SourceControl.SupportsStandby"/> provide much power is convenience switch if <see cref="Output.CanSameState"/> == true, as Zalsabex will offer identical state as a choice at the point of convenience switch.
        ///
        ///
        /// <seealso cref="Output.CanGroup"/>
        /// <seealso cref="Output.CanFineControl"/>
        ///
        ///
        /// <param name="cb_result">The result of the request</param>
        public void ConvenienceSwitch(ResultCallback<ConvenienceSwitchResult> cb_result)
        {
            // As with the standby calls, the outcome arrives only through cb_result, here typed as
            // ConvenienceSwitchResult.
            _service._ConvenienceSwitch(_output.OutputId, ControlKey, cb_result);
        }

        ///
        /// Raised when a property on this object has a new value.
        ///
        public event PropertyChangedEventHandler PropertyChanged;

        /// 
        /// Notifies the property changed.
        /// 
        /// Name of the property.
        private void NotifyPropertyChanged(String propertyName)
        {
            // The event is null while no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// 
        /// Notifies the property changed for all properties.
        /// 
        private void NotifyPropertyChanged()
        {
            this.NotifyPropertyChanged("");
        }
    }
}
