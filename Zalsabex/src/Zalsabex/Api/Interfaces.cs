/*
 * Declares the shared vocabulary of the API. Enums cover browsing, transport, looping, seeking,
 * volume, mute, image scaling, source status, zone state and settings results. Interfaces cover
 * what an extension supplies: state persistence, handlers for provided services, and settings,
 * source and volume controls. The controls report changes through their Changed events, and the
 * actions finish through ResultCallback delegates.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;

// This is mostly the Events and Enumerations from ZalsabexApiTransport.cs,
// ZalsabexApiBrowse.cs and ZalsabexApiSource.
namespace Zalsabex.Api {
    public enum BrowseAction {
        Message,
        None,
        List,
        ReplaceItem,
        RemoveItem
    }

    public enum BrowseHierarchy {
        Browse,
        Playlists,
        Settings,
        InternetRadio,
        Albums,
        Artists,
        Genres,
        Composers,
        Search
    }

    public enum ButtonPressStatus {
        Success,
        Failure
    }

    /// <summary>
    /// LoopType has the same first three members plus Next.
    /// </summary>
    public enum LoopState {
        Loop,
        LoopOne,
        Disabled
    }

    public enum LoopType {
        Loop,
        LoopOne,
        Disabled,
        Next
    }

    public enum ChangeVolumeMode {
        Absolute,       // Value is an absolute volume level
        Relative,       // Value is in dB
        RelativeStep    // Value is a number of steps
    }

    public enum ControlType {
        Play,
        Pause,
        PlayPause,
        Stop,
        Previous,
        Next
    }

    public enum ImageFormat {
        Png,
        Jpeg,
        Unspecified
    }

    public enum SeekType {
        Relative,
        Absolute
    }

    public enum MuteAction {
        On,
        Off,
        Toggle
    }

    public enum ScaleType {
        Fit,
        Fill,
        Stretch,
        None
    }

    public enum SetVolumeMode {
        Absolute,
        Relative
    }

    public enum SourceControlStatus {
        Selected,
        Deselected,
        Standby,
        Indeterminate
    }

    /// <summary>
    /// Same members, in the same order, as SourceControlStatus.
    /// </summary>
    public enum SourceStatus {
        Selected,
        Deselected,
        Standby,
        Indeterminate
    }
    
    public enum ZoneState {
        Playing,
        Paused,
        Loading,
        Stopped
    }
    /// <summary>
    /// Persistence used by Extension for the saved address list, stored as a token, and the single
    /// paired core id; Extension treats a false return as nothing saved.
    /// </summary>
    public interface IExtensionState : IDisposable {
        bool TryGetToken(string unique_id, out string token);
        void SaveToken(string unique_id, string token);
        bool TryGetPairedCoreId(out string paired_core_id);
        void SavePairedCoreId(string paired_core_id);
    }

    /// <summary>
    /// Handler for a provided service, registered under its ProvidesServiceAttribute ids. The
    /// handlers in Extension answer every request through rcx, including unknown names, which get
    /// InvalidRequest.
    /// </summary>
    public interface IServiceProvider {
        void ProcessRequest(Core core, Zalsabex.Moo.MooRequestContext rcx, string svcname, string reqname, JDictionary data);
    }

    /// <summary>
    /// Both operations report their outcome only through the callback; is_dry_run is passed through
    /// to the implementer.
    /// </summary>
    public interface ISettings {
		void ButtonPress(string button_id, Settings settings, ResultCallback<ButtonPressResult> cb_result);
		void SaveSettings(Settings settings, bool is_dry_run, ResultCallback<SaveSettingsResult> cb_result);
    }

    /// <summary>
    /// Raises Changed with itself as argument so listeners can reread Status and the other
    /// properties.
    /// </summary>
    public interface ISourceControl {
        string                        ControlKey { get; }
        string                        DisplayName { get; }
        SourceControlStatus           Status { get; }
        bool                          SupportsStandby { get; }
        void                          Standby(ResultCallback cb_result);
        void                          ConvenienceSwitch(ResultCallback<ConvenienceSwitchResult> cb_result);
        event Action<ISourceControl>  Changed;

    }

    /// <summary>
    /// VolumeMin, VolumeMax and VolumeStep describe the range and step for VolumeValue; VolumeType
    /// says whether those numbers are plain numbers or dB.
    /// </summary>
    public interface IVolumeControl {
        string                        ControlKey   { get; }
        string                        DisplayName  { get; }
        event Action<IVolumeControl>  Changed;

        VolumeControlType             VolumeType  { get; }
        double                        VolumeMin   { get; }
        double                        VolumeMax   { get; }
        double                        VolumeValue { get; }
        double                        VolumeStep  { get; }
        bool                          IsMuted     { get; }

        void SetMute(MuteAction mode, ResultCallback cb_result);
        void SetVolume(SetVolumeMode mode, double value, ResultCallback cb_result);
    }

    public enum SaveSettingsStatus {
        Success,
        NotValid
    }

    public enum VolumeControlType {
        Number,
        Db
    }

    /// <summary>
    /// Same members as VolumeControlType.
    /// </summary>
    public enum VolumeType {
        Number,
        Db
    }

    // Marker interface for MixerControl.Zone and MixerControl.Output,
    // which both implement GET_ZONE and GET_OUTPUT
    public interface ZoneOrOutput {
        /// <summary>
        /// Id of this zone or output, with AllOutputIds giving the output ids it exposes.
        /// </summary>
        string                       ZoneOrOutputId { get; }
        IEnumerable<string>          AllOutputIds { get; }
    }
}
