/*
 * Connects one device module's inputs to a Zalsabex output and sends zone state back to the module
 * as feedback. The constructor registers a ZalsabexMediaPlayer on the RPC connection and
 * subscribes a handler to each *_Read input event. Most handlers send a command only when the new
 * input value is nonzero and differs from the previous one. Output and zone property changes are
 * debounced by 50 ms before debounced_ev_zone_changed reads the full state and writes only the
 * values that changed, using the _last_*_fb cache guarded by _sync. Absolute volume requests are
 * throttled to one per 50 ms, and volume feedback is held back while a request is still pending.
 * ReplaceOutput, ZalsabexReconnect and ZalsabexDisconnect swap the current output and pass it on
 * to the media player.
 */
using System;
using System.Linq;
using System.Threading;
using Stopwatch = System.Diagnostics.Stopwatch;
using Crestron.SimplSharp;
using Zalsabex;
using Zalsabex.Api;

namespace RendaTia
{
    /// <summary>
    /// Holds one output at a time and can outlive it: the output may become null and later be
    /// replaced, so most handlers check _output before they use it.
    /// </summary>
    public class OutputHandler
    {
        /// <summary>
        /// Supplies the *_Read input events that drive commands, and receives every *_Write
        /// feedback call along with GetImageUrl requests.
        /// </summary>
        private ZALSABEX_DEVICE_MODULE _dev_mod;
        /// <summary>
        /// Used only in the log prefix built by the private Write* helpers.
        /// </summary>
        private string _name;

        /// <summary>
        /// Makes the output swap in ReplaceOutput atomic, and lets each compare-and-write on the
        /// _last_*_fb cache run without interleaving between the refresh and the volume handlers.
        /// </summary>
        private readonly object _sync = new object();

        // Zalsabex output instance
        private Zalsabex.Api.Output _output;
        /// <summary>
        /// Returns null after ZalsabexDisconnect or ReplaceOutput(null).
        /// </summary>
        public Zalsabex.Api.Output Output { get { return _output; } }

        /// <summary>
        /// The connection on which the media player is registered, and the same connection passed
        /// to its constructor.
        /// </summary>
        private CRPCConnectionHelper.CRPCConnection _connection;

        /// <summary>
        /// Created once in the constructor; it receives each new output through ReplaceOutput and
        /// ZalsabexReconnect.
        /// </summary>
        private ZalsabexMediaPlayer _mediaplayer;

        // ========================================================================
        private void WriteDebug(string s) { Zalsabex.Debug.WriteDebug("[crestron/transport] [" + _name + "] " + s); }
        /// <summary>
        /// Each helper adds a transport tag and _name as a prefix. The params overloads run
        /// String.Format first, so braces in s must be valid format items.
        /// </summary>
        private void WriteDebug(string s, params object[] args) { Zalsabex.Debug.WriteDebug("[crestron/transport] [" + _name + "] " + String.Format(s, args)); }
        private void WriteTrace(string s) { Zalsabex.Debug.WriteTrace("[crestron/transport] [" + _name + "] " + s); }
        private void WriteTrace(string s, params object[] args) { Zalsabex.Debug.WriteTrace("[crestron/transport] [" + _name + "] " + String.Format(s, args)); }
        private void WriteWarning(string s) { Zalsabex.Debug.WriteWarning("[crestron/transport] [" + _name + "] " + s); }
        private void WriteWarning(string s, params object[] args) { Zalsabex.Debug.WriteWarning("[crestron/transport] [" + _name + "] " + String.Format(s, args)); }
        private void WriteInfo(string s) { Zalsabex.Debug.WriteInfo("[crestron/transport] [" + _name + "] " + s); }
        private void WriteInfo(string s, params object[] args) { Zalsabex.Debug.WriteInfo("[crestron/transport] [" + _name + "] " + String.Format(s, args)); }

        /// <summary>
        /// The order matters: the media player is built and registered, every input handler is
        /// subscribed, and only then does the output get watched and the first refresh get
        /// scheduled. A null output is allowed, in which case no refresh is scheduled here.
        /// </summary>
        public OutputHandler(
            ZALSABEX_DEVICE_MODULE dev_mod,
            string name,
            CRPCConnectionHelper.CRPCConnection connection,
            Zalsabex.Api.Output output)
        {
            WriteDebug("constructor start, name: {0}, output null? {1}", name, output == null);
            
            _name = name;
            _dev_mod = dev_mod;
            _output = output;
            _connection = connection;

            // The media player gets the same connection, device module and output, so both objects
            // start out on the same output.
            _mediaplayer = new ZalsabexMediaPlayer(connection, _dev_mod, _output);
            _connection.AddObject<ZalsabexMediaPlayer>(_mediaplayer, _mediaplayer.Name, false);

            WriteDebug("constructor 1, name: {0}, conn null? {1}, mplayer null? {2}", name, _connection == null, _mediaplayer == null);

            // setup input handlers
            _dev_mod.StandBy_Read += OnStandbyEdge;
            // Every input event hands over an int. The edge handlers below keep one state field
            // per event so they can detect when the value changes.
            _dev_mod.ConvenienceSwitch_Read += OnConvenienceSwitchEdge;
            _dev_mod.Play_Read += OnPlayEdge;
            _dev_mod.Pause_Read += OnPauseEdge;
            _dev_mod.PlayPause_Read += OnPlayPauseEdge;
            _dev_mod.Next_Read += OnNextEdge;
            _dev_mod.Previous_Read += OnPrevEdge;
            _dev_mod.Stop_Read += OnStopEdge;
            _dev_mod.SetShuffleOn_Read += OnShuffleOnEdge;
            _dev_mod.SetShuffleOff_Read += OnShuffleOffEdge;
            _dev_mod.SetLoop_Read += OnLoopEdge;
            _dev_mod.SetLoopOne_Read += OnLoopOneEdge;
            _dev_mod.SetLoopOff_Read += OnLoopOffEdge;
            _dev_mod.ToggleShuffle_Read += OnShuffleToggleEdge;
            _dev_mod.ToggleLoop_Read += OnToggleLoopEdge;
            _dev_mod.SetAutoRadioOn_Read += OnAutoRadioOnEdge;
            _dev_mod.SetAutoRadioOff_Read += OnAutoRadioOffEdge;
            _dev_mod.ToggleAutoRadio_Read += OnAutoRadioToggleEdge;
            _dev_mod.VolumeUp_Read += OnVolumeUpEdge;
            _dev_mod.VolumeDown_Read += OnVolumeDownEdge;
            _dev_mod.Mute_Read += OnMuteEdge;
            _dev_mod.Unmute_Read += OnUnmuteEdge;
            _dev_mod.ToggleMute_Read += OnToggleMuteEdge;
            _dev_mod.Seek_Read += OnSeekEdge;
            _dev_mod.SeekNormalized_Read += OnSeekNormalizedEdge;
            _dev_mod.Volume_Read += OnVolumeEdge;
            _dev_mod.VolumeNormalized_Read += OnVolumeNormalizedEdge;

            WriteDebug("constructor 13, name: {0}, conn null? {1}, mplayer null? {2}, output null? {3}", name, _connection == null, _mediaplayer == null, _output == null);

            // watch the output and its zone, as ReplaceOutput does, then trigger zone changed handler
            if (_output != null)
            {
                // Subscribing to both the output and its zone means a change on either one
                // schedules a feedback refresh. ReplaceOutput later moves these same two
                // subscriptions to the new output.
                _output.PropertyChanged += ev_zone_changed;
                if (_output.Zone != null) _output.Zone.PropertyChanged += ev_zone_changed;
                // Null arguments are fine because ev_zone_changed ignores them. The call schedules
                // a refresh so the feedback gets filled without waiting for the first real change
                // event.
                ev_zone_changed(null, null);
            }
        }

        /// <summary>
        /// Swaps the output under _sync and moves both PropertyChanged subscriptions from the old
        /// output and zone to the new ones. The media player is updated and a refresh is scheduled
        /// only when the output id or zone id differs. For example, passing null after an output
        /// gives ids of null, so the refresh writes the unavailable defaults. Passing null twice
        /// does nothing the second time. An output with the same ids still replaces _output, but
        /// the media player is not told.
        /// </summary>
        public void ReplaceOutput(Zalsabex.Api.Output new_output)
        {
            // Logs only whether each output is null, and uses Debug directly, so the line carries
            // no _name prefix.
            Debug.WriteTrace("replace output, new: {0}, old: {1}", new_output == null, _output == null);

            // The ids are captured inside the lock, so the comparison after the lock uses the
            // values as they stood at swap time.
            string old_out_id = null;
            string old_zone_id = null;
            string new_out_id = null;
            string new_zone_id = null;
            lock (_sync)
            {
                Debug.WriteTrace("replace output 1");

                if (_output != null)
                {
                    old_out_id = _output.OutputId;
                    old_zone_id = _output.ZoneId;
                    _output.PropertyChanged -= ev_zone_changed;

                    // The zone is read now, at unsubscribe time. The handler is removed from
                    // whichever zone the old output holds at this moment.
                    if (_output.Zone != null)
                    {
                        _output.Zone.PropertyChanged -= ev_zone_changed;
                    }
                }

                // Assigning between the unsubscribe and the subscribe keeps the handler attached
                // to exactly one output while the lock is held.
                _output = new_output;

                if (_output != null)
                {
                    new_out_id = _output.OutputId;
                    new_zone_id = _output.ZoneId;
                    _output.PropertyChanged += ev_zone_changed;

                    if (_output.Zone != null)
                    {
                        _output.Zone.PropertyChanged += ev_zone_changed;
                    }
                }
            }

            Debug.WriteTrace("replace output, output ids, old: {0}, new: {1}, zone ids, old: {2}, new: {3}", old_out_id, new_out_id, old_zone_id, new_zone_id);

            // String inequality compares values, so two null ids count as equal and skip the
            // update.
            if (old_out_id != new_out_id || old_zone_id != new_zone_id)
            {
                // Receives the new output, which may be null, before the refresh is scheduled.
                _mediaplayer.ReplaceOutput(_output);
                ev_zone_changed(null, null);
            }
        }

        /// <summary>
        /// Sets _output directly and forwards it to the media player. It takes no lock, moves no
        /// PropertyChanged subscriptions, and schedules no feedback refresh.
        /// </summary>
        public void ZalsabexReconnect(Zalsabex.Api.Output new_output)
        {
            _output = new_output;
            _mediaplayer.ZalsabexReconnect(new_output);
        }

        /// <summary>
        /// ReplaceOutput(null) runs first, so the subscriptions are removed and, if an output was
        /// present, feedback is refreshed to the unavailable defaults before the media player
        /// disconnects.
        /// </summary>
        public void ZalsabexDisconnect()
        {
            ReplaceOutput(null);
            _mediaplayer.ZalsabexDisconnect();
        }

        /// <summary>
        /// The latest debounce ticket. Only the timer that holds the current value may run the
        /// refresh.
        /// </summary>
        private int _change_seq = 0;
        /// <summary>
        /// Debounces change events. Each call takes a new ticket and starts a 50 ms timer, and a
        /// timer refreshes only if its ticket is still the latest. For example, events at 0, 20 and
        /// 40 ms get tickets 1, 2 and 3. The timers at 50 and 70 ms see 3 and skip, and the timer
        /// at 90 ms runs one refresh.
        /// </summary>
        private void ev_zone_changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            int change_seq = _change_seq = _change_seq + 1;

            WriteTrace("ev_zone_changed before, seq: {0}, _seq: {1}", change_seq, _change_seq);

            // A CTimer built with a callback and a due time fires once, after 50 ms.
            new CTimer(
            (x) => {
                WriteTrace("ev_zone_changed check, seq: {0}, _seq: {1}", change_seq, _change_seq);
                if (change_seq == _change_seq)
                {
                    debounced_ev_zone_changed();
                }
            }, 50);
        }

        /// <summary>
        /// Bumped for every sent absolute volume request and by OnVolumeEdge. A completion callback
        /// clears the pending flag only if its captured value is still the latest.
        /// </summary>
        int _vol_seq = 0;
        /// <summary>
        /// Stays true from a send until the latest request completes. While it is set, the refresh
        /// writes no volume feedback, so a server value older than the user's request does not jump
        /// the slider back.
        /// </summary>
        bool _vol_changes_pending = false;
        /// <summary>
        /// True while a deferred send is scheduled. Later requests then only overwrite
        /// _vol_value_pending.
        /// </summary>
        bool _vol_timer_pending = false;
        /// <summary>
        /// Measures the time since the last absolute volume request was sent. It is not running
        /// before the first send.
        /// </summary>
        Stopwatch _vol_sw = new Stopwatch();
        /// <summary>
        /// Sends absolute volume changes at most once per 50 ms and collapses bursts into the
        /// latest value. For example, a send at 0 ms, then 30 at 20 ms, schedules a timer for 30
        /// ms. A request for 40 at 35 ms only replaces the pending value. At 50 ms the timer calls
        /// back with 40, the elapsed time is now 50, and 40 is sent.
        /// </summary>
        void _change_volume(double new_volume)
        {
            long ellapsed_ms = _vol_sw.ElapsedMilliseconds;
            // The stopwatch is not running on the first call, so the first request always goes out
            // immediately.
            if (!_vol_sw.IsRunning || ellapsed_ms >= 50)
            {
                // vol change can be made immediately, at least 50 ms have ellapsed since last vol change
                _vol_timer_pending = false;
                _vol_changes_pending = true;
                // Restarts the timing from this send.
                _vol_sw.Stop();
                _vol_sw.Reset();
                _vol_sw.Start();
                // Interlocked.Increment returns the new value, which the callback captures for the
                // staleness check below.
                int vol_seq = Interlocked.Increment(ref _vol_seq);
                _output.Volume.ChangeVolume(ChangeVolumeMode.Absolute, new_volume, (Result x) =>
                {
                    // Any later send or volume input changes _vol_seq, so only the most recent
                    // request clears the flag.
                    if (vol_seq == _vol_seq)
                    {
                        _vol_changes_pending = false;
                    }
                });
            }
            else
            {
                // immediate vol change is not possible, set latest requested volume value and enable timer
                // pending timer will write vol change when started
                if (_vol_timer_pending)
                {
                    // A timer is already scheduled. Updating the value is enough, because the
                    // timer reads _vol_value_pending when it fires.
                    _vol_value_pending = new_volume;
                }
                else
                {
                    // set timer for delay equal to the remaining ms < 50 since last vol change
                    // inside timer, reset the pending timer flag and call _change_volume recursively with new value
                    _vol_timer_pending = true;
                    _vol_value_pending = new_volume;
                    // The delay is the rest of the 50 ms window. For example, 20 ms elapsed gives
                    // a 30 ms delay.
                    new CTimer((x) =>
                    {
                        _vol_timer_pending = false;
                        // The flag is cleared before the call, so if the timer fires early and
                        // fewer than 50 ms have passed, the call schedules a fresh timer instead
                        // of being dropped.
                        _change_volume(_vol_value_pending);
                    }, 50 - ellapsed_ms);
                }
            }
        }

        /// <summary>
        /// Shared by both seek handlers, so the latest change from either input cancels a pending
        /// seek from the other.
        /// </summary>
        int _seek_seq = 0;

        // Standby
        int _standby_state = 0;
        /// <summary>
        /// Sets the pattern most handlers below follow. The new value is always stored, a zero
        /// value stops there, and a command is sent only when the value changed. So 0 to 1 sends, a
        /// repeated 1 is ignored, and 1 to 0 is only recorded.
        /// </summary>
        private void OnStandbyEdge(int val)
        {
            bool changed = _standby_state != val;
            _standby_state = val;
            if (val == 0) return;

            if (_output == null) return;

            // The empty callback discards the result, as do the other command handlers.
            if (changed) _output.Standby((x) => { });
        }

        // ConvenienceSwitch
        int _convenience_switch_state = 0;
        private void OnConvenienceSwitchEdge(int val)
        {
            bool changed = _convenience_switch_state != val;
            _convenience_switch_state = val;
            if (val == 0) return;

            if (_output == null) return;

            // Same edge rule as standby, calling ConvenienceSwitch on the output.
            if (changed) _output.ConvenienceSwitch((Result<ConvenienceSwitchResult> x) => { });
        }

        // Play
        int _play_state = 0;
        private void OnPlayEdge(int val)
        {
            
            bool changed = _play_state != val;
            _play_state = val;
            if (val == 0) return;

            if (_output == null) return;

            // Sends a Play transport command. Pause, PlayPause and Stop below differ only in the
            // ControlType they send.
            if (changed) _output.TransportControl(Zalsabex.Api.ControlType.Play, (Zalsabex.Result x) => { });
        }

        // Pause
        int _pause_state = 0;
        private void OnPauseEdge(int val)
        {
            
            bool changed = _pause_state != val;
            _pause_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed) _output.TransportControl(Zalsabex.Api.ControlType.Pause, (Zalsabex.Result x) => { });
        }

        // PlayPause
        int _playpause_state = 0;
        private void OnPlayPauseEdge(int val)
        {
            
            bool changed = _playpause_state != val;
            _playpause_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed) _output.TransportControl(Zalsabex.Api.ControlType.PlayPause, (Zalsabex.Result x) => { });
        }

        // Next
        int _next_state = 0;
        private void OnNextEdge(int val)
        {
            
            bool changed = _next_state != val;
            _next_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // Reads Zone without a null check. A press is dropped silently when the zone
                // reports that next is not allowed.
                if (_output.Zone.IsNextAllowed)
                {
                    _output.TransportControl(Zalsabex.Api.ControlType.Next, (Zalsabex.Result x) => { });
                }
            }
        }

        // Previous
        int _prev_state = 0;
        private void OnPrevEdge(int val)
        {
            
            bool changed = _prev_state != val;
            _prev_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // As with Next, the press is dropped when previous is not allowed.
                if (_output.Zone.IsPreviousAllowed)
                {
                    _output.TransportControl(Zalsabex.Api.ControlType.Previous, (Zalsabex.Result x) => { });
                }
            }
        }

        // Stop
        int _stop_state = 0;
        private void OnStopEdge(int val)
        {
            
            bool changed = _stop_state != val;
            _stop_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.TransportControl(Zalsabex.Api.ControlType.Stop, (Zalsabex.Result x) => { });
            }
        }

        // Seek
        int _seek_state = 0;
        /// <summary>
        /// Unlike the button handlers, this one acts on any changed value, zero included. It waits
        /// 50 ms so a burst of values sends only the last one, and passes val as the absolute seek
        /// value.
        /// </summary>
        private void OnSeekEdge(int val)
        {
            
            // _seek_state is shared with OnSeekNormalizedEdge, so a value equal to the last one
            // from either input counts as unchanged.
            bool changed = _seek_state != val;
            _seek_state = val;
            // The value is stored before this check, so a change that arrives while nothing is
            // playing is still absorbed.
            if (_output == null || _output.Zone.NowPlaying == null) return;

            if (changed)
            {
                int seq = _seek_seq = _seek_seq + 1;
                new CTimer(
                (x) => {
                    // Checked again because the output or track may change during the 50 ms wait.
                    if (_output == null || _output.Zone.NowPlaying == null) return;

                    // Each call captures its own val and seq. For example, 10, 20 and 30 in quick
                    // succession seek only to 30.
                    if (seq == _seek_seq)
                        _output.Seek(Zalsabex.Api.SeekType.Absolute, val, (Zalsabex.Result y) => { });
                }, 50);
            }
        }

        // Seek - Normalized
        private void OnSeekNormalizedEdge(int val)
        {
            
            // Takes 0–65535 as a fraction of the track length, with the same 50 ms debounce and
            // the same shared state and ticket as OnSeekEdge.
            bool changed = _seek_state != val;
            _seek_state = val;
            if (_output == null || _output.Zone.NowPlaying == null) return;

            if (changed)
            {
                int seq = _seek_seq = _seek_seq + 1;
                new CTimer(
                (x) =>
                {
                    // No seek is sent when the track length is unknown.
                    if (_output == null || _output.Zone.NowPlaying == null || !_output.Zone.NowPlaying.Length.HasValue) return;

                    // Integer math on the length read when the timer fires. For example, length
                    // 200 and val 32768 give 6553600 / 65535, which truncates to 100.
                    int seek_time = _output.Zone.NowPlaying.Length.Value * val / 65535;

                    if (seq == _seek_seq)
                        _output.Seek(Zalsabex.Api.SeekType.Absolute, seek_time, (Zalsabex.Result y) => { });
                }, 50);
            }
        }

        // Shuffle - On
        int _shuffle_on_state = 0;
        private void OnShuffleOnEdge(int val)
        {
            bool changed = _shuffle_on_state != val;
            _shuffle_on_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // The first ChangeSettings argument is shuffle; the auto radio and loop positions
                // are null. The auto radio handlers use the second position and the loop handlers
                // the third.
                _output.ChangeSettings(true, null, null, (Zalsabex.Result x) => { });
            }
        }

        // Shuffle - Off
        int _shuffle_off_state = 0;
        private void OnShuffleOffEdge(int val)
        {
            bool changed = _shuffle_off_state != val;
            _shuffle_off_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.ChangeSettings(false, null, null, (Zalsabex.Result x) => { });
            }
        }

        // Shuffle - Toggle
        int _shuffle_toggle_state = 0;
        private void OnShuffleToggleEdge(int val)
        {
            bool changed = _shuffle_toggle_state != val;
            _shuffle_toggle_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // The toggle is worked out here from the zone's cached Settings.Shuffle rather
                // than sent as a toggle request.
                _output.ChangeSettings(!_output.Zone.Settings.Shuffle, null, null, (Zalsabex.Result x) => { });
            }
        }

        // Loop - Loop
        int _loop_state = 0;
        private void OnLoopEdge(int val)
        {
            
            bool changed = _loop_state != val;
            _loop_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // Loop handlers fill only the third ChangeSettings position, with a LoopType.
                _output.ChangeSettings(null, null, Zalsabex.Api.LoopType.Loop, (Zalsabex.Result x) => { });
            }
        }

        // Loop - LoopOne
        int _loop_one_state = 0;
        private void OnLoopOneEdge(int val)
        {
            
            bool changed = _loop_one_state != val;
            _loop_one_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.ChangeSettings(null, null, Zalsabex.Api.LoopType.LoopOne, (Zalsabex.Result x) => { });
            }
        }

        // Loop - Off
        int _loop_off_state = 0;
        private void OnLoopOffEdge(int val)
        {
            
            bool changed = _loop_off_state != val;
            _loop_off_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.ChangeSettings(null, null, Zalsabex.Api.LoopType.Disabled, (Zalsabex.Result x) => { });
            }
        }

        // Loop - Toggle
        int _toggle_loop_state = 0;
        private void OnToggleLoopEdge(int val)
        {
            
            bool changed = _toggle_loop_state != val;
            _toggle_loop_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // Unlike the shuffle and auto radio toggles, the loop toggle is not computed
                // locally. It sends LoopType.Next and leaves the choice of the next loop mode to
                // the server.
                _output.ChangeSettings(null, null, Zalsabex.Api.LoopType.Next, (Zalsabex.Result x) => { });
            }
        }

        // Mute
        int _mute_state = 0;
        private void OnMuteEdge(int val)
        {
            
            bool changed = _mute_state != val;
            _mute_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // Mute, Unmute and ToggleMute go through the Volume object, which these handlers
                // use without a null check.
                _output.Volume.Mute((Result x) => { });
            }
        }

        // Unmute
        int _unmute_state = 0;
        private void OnUnmuteEdge(int val)
        {
            
            bool changed = _unmute_state != val;
            _unmute_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.Volume.Unmute((Result x) => { });
            }
        }

        // ToggleMute
        int _toggle_mute_state = 0;
        private void OnToggleMuteEdge(int val)
        {
            
            bool changed = _toggle_mute_state != val;
            _toggle_mute_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // Sends a toggle request, so the current mute state is not read here.
                _output.Volume.ToggleMute((Result x) => { });
            }
        }

        // AutoRadio - On
        int _auto_radio_on_state = 0;
        private void OnAutoRadioOnEdge(int val)
        {
            bool changed = _auto_radio_on_state != val;
            _auto_radio_on_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.ChangeSettings(null, true, null, (Zalsabex.Result x) => { });
            }
        }

        // AutoRadio - Off
        int _auto_radio_off_state = 0;
        private void OnAutoRadioOffEdge(int val)
        {
            bool changed = _auto_radio_off_state != val;
            _auto_radio_off_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.ChangeSettings(null, false, null, (Zalsabex.Result x) => { });
            }
        }

        // AutoRadio - Toggle
        int _auto_radio_toggle_state = 0;
        private void OnAutoRadioToggleEdge(int val)
        {
            bool changed = _auto_radio_toggle_state != val;
            _auto_radio_toggle_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // Negates the zone's cached AutoRadio setting, in the same way as the shuffle
                // toggle.
                _output.ChangeSettings(null, !_output.Zone.Settings.AutoRadio, null, (Zalsabex.Result x) => { });
            }
        }

        // Volume - Up
        int _volume_up_state = 0;
        private void OnVolumeUpEdge(int val)
        {
            
            bool changed = _volume_up_state != val;
            _volume_up_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                // A relative step of 1 per press. Steps bypass the _change_volume throttle and do
                // not touch the pending flag.
                _output.Volume.ChangeVolume(Zalsabex.Api.ChangeVolumeMode.RelativeStep, 1, (Result x) => {});
            }
        }

        // Volume - Down
        int _volume_down_state = 0;
        private void OnVolumeDownEdge(int val)
        {
            
            bool changed = _volume_down_state != val;
            _volume_down_state = val;
            if (val == 0) return;

            if (_output == null) return;

            if (changed)
            {
                _output.Volume.ChangeVolume(Zalsabex.Api.ChangeVolumeMode.RelativeStep, -1, (Result x) => { });
            }
        }

        int _volume_state = 0;
        /// <summary>
        /// Takes an absolute volume in the output's own units. A zero value is ignored. Feedback
        /// for both volume joins is written at once from the requested value, and the request is
        /// then sent through the throttle. For example, Min 0, Max 100 and val 25 give 65535 times
        /// 0.25, which is 16383.75 and truncates to 16383.
        /// </summary>
        private void OnVolumeEdge(int val)
        {
            if (val == 0) return;
            if (_output == null) return;

            // The increment makes any outstanding volume callback stale, so it will not clear the
            // pending flag.
            Interlocked.Increment(ref _vol_seq);
            // range is a double, so the division below is floating point even when val and Min are
            // integers.
            double range = _output.Volume.Max - _output.Volume.Min;
            int val_normalized = (int)(65535 * ((val - _output.Volume.Min) / range));

            lock (_sync)
            {
                // Writes only when the value differs from the cache, so repeated input does not
                // echo the same feedback.
                if (!_last_volume_normalized_fb.HasValue || val_normalized != _last_volume_normalized_fb.Value)
                {
                    _dev_mod.VolumeNormalized_Write(val_normalized);
                    _last_volume_normalized_fb = val_normalized;
                }
                if (!_last_volume_fb.HasValue || val != _last_volume_fb.Value)
                {
                    _dev_mod.Volume_Write(val);
                    _last_volume_fb = val;
                }

            }
            // Called after the feedback is written. The pending flag is set only if this call
            // sends now; a deferred value sets it when its timer fires.
            _change_volume(val);
        }

        /// <summary>
        /// The latest volume waiting for the deferred timer. It is overwritten by each request that
        /// arrives inside the 50 ms window.
        /// </summary>
        double _vol_value_pending;

        int _volume_normalized_state = 0;
        /// <summary>
        /// The inverse of OnVolumeEdge: it maps 0–65535 onto Min–Max and echoes both feedback
        /// values before the throttled send. A zero value is ignored. For example, Min 0, Max 100
        /// and val 32768 give about 50.0008.
        /// </summary>
        private void OnVolumeNormalizedEdge(int val)
        {
            if (val == 0) return;
            if (_output == null)
                return;

            double range = _output.Volume.Max - _output.Volume.Min;
            double vol_val = ((range * val) / 65535) + _output.Volume.Min;

            lock (_sync)
            {
                if (!_last_volume_normalized_fb.HasValue || val != _last_volume_normalized_fb.Value)
                {
                    _dev_mod.VolumeNormalized_Write(val);
                    _last_volume_normalized_fb = val;
                }
                // vol_val is a double compared with the cached int, so a result with a fraction
                // always counts as changed. The cache stores the truncated int.
                if (!_last_volume_fb.HasValue || vol_val != _last_volume_fb.Value)
                {
                    _dev_mod.Volume_Write((int)vol_val);
                    _last_volume_fb = (int)vol_val;
                }
            }

            // The unrounded double is sent, not the truncated value written as feedback.
            _change_volume(vol_val);
        }

        private void OnBrowseEdge(string s)
        {
        }

        /// <summary>
        /// The last value written to each feedback join. Null means nothing has been written yet,
        /// so the first refresh writes every join. The volume and normalized volume entries are
        /// also written by the volume handlers.
        /// </summary>
        System.Nullable<bool> _last_is_available_fb = null;
        string _last_zone_name_fb = null;
        System.Nullable<bool> _last_supports_standby_fb = null;
        System.Nullable<bool> _last_supports_convenienceswitch_fb = null;
        System.Nullable<bool> _last_play_fb = null;
        System.Nullable<bool> _last_pause_fb = null;
        System.Nullable<bool> _last_loading_fb = null;
        System.Nullable<bool> _last_stopped_fb = null;
        System.Nullable<bool> _last_next_allowed_fb = null;
        System.Nullable<bool> _last_prev_allowed_fb = null;
        System.Nullable<bool> _last_pause_allowed_fb = null;
        System.Nullable<bool> _last_seek_allowed_fb = null;
        System.Nullable<bool> _last_play_allowed_fb = null;
        System.Nullable<bool> _last_volume_fixed_fb = null;
        System.Nullable<bool> _last_show_seek_position_fb = null;
        System.Nullable<bool> _last_show_length_fb = null;
        System.Nullable<bool> _last_shuffle_fb = null;
        System.Nullable<bool> _last_loop_fb = null;
        System.Nullable<bool> _last_loop_one_fb = null;
        string _last_one_line_one_fb = null;
        string _last_two_line_one_fb = null;
        string _last_two_line_two_fb = null;
        string _last_three_line_one_fb = null;
        string _last_three_line_two_fb = null;
        string _last_three_line_three_fb = null;
        System.Nullable<int> _last_length_seconds_fb = null;
        System.Nullable<int> _last_position_seconds_fb = null;
        System.Nullable<int> _last_position_normalized_fb = null;
        string _last_length_serial_fb = null;
        string _last_position_serial_fb = null;
        string _last_image_url_fb = null;
        System.Nullable<bool> _last_auto_radio_fb = null;
        string _last_playback_error_fb = null;
        System.Nullable<int> _last_volume_fb = null;
        System.Nullable<int> _last_volume_normalized_fb = null;
        System.Nullable<int> _last_volume_min_fb = null;
        System.Nullable<int> _last_volume_max_fb = null;
        System.Nullable<bool> _last_mute_fb = null;
        string _last_volume_type_fb = null;
        
        /// <summary>
        /// Works in two phases. It first gathers every feedback value, starting from defaults that
        /// stand for no output or nothing playing. Then, under _sync, it writes each value only if
        /// it differs from the cache. So a missing output shows as unavailable, "Nothing Playing"
        /// and the no-image path.
        /// </summary>
        private void debounced_ev_zone_changed()
        {
            bool is_available = false;
            string zone_name = " ";
            bool supports_standby = false;
            bool supports_convenienceswitch = false;
            bool state_playing = false;
            bool state_paused = false;
            bool state_loading = false;
            bool state_stopped = false;
            bool is_next_allowed = false;
            bool is_prev_allowed = false;
            bool is_pause_allowed = false;
            bool is_seek_allowed = false;
            bool is_play_allowed = false;
            bool isVolumeFixed = false;
            bool is_position_available = false;
            bool show_length = false;
            bool is_shuffle = false;
            bool is_loop = false;
            bool is_loop_1 = false;
            string track_one_line_one = "Nothing Playing";
            string track_two_line_one = "Nothing Playing";
            string track_two_line_two = " ";
            string track_three_line_one = "Nothing Playing";
            string track_three_line_two = " ";
            string track_three_line_three = " ";
            int pos_seconds_ = 0;
            int len_seconds_ = 0;
            int pos_norm_ushort = 0;
            string pos_serial_ = "";
            string len_serial_ = "";
            string image_url = RENDATIA_MODULE.NoImagePath;
            bool is_auto_radio_on = false;
            string playback_error = "";
            int vol_new = 0;
            int vol_norm_ushort = 0;
            int vol_min_ = 0;
            int vol_max_ = 0;
            double range = 0;
            bool is_muted = false;
            string vol_type_str = "";

            if (_output != null)
            {
                is_available = true;
                zone_name = _output.Zone.DisplayName;
                if (_output.SourceControls != null)
                {
                    // False when SourceControls is null; otherwise true if any source control
                    // supports standby.
                    supports_standby = _output.SourceControls.Any(x => x.SupportsStandby);
                }
                // Always reported as supported whenever an output is present.
                supports_convenienceswitch = true;
                state_playing = _output.Zone.State == ZoneState.Playing;
                state_paused = _output.Zone.State == ZoneState.Paused;
                state_loading = _output.Zone.State == ZoneState.Loading;
                state_stopped = _output.Zone.State == ZoneState.Stopped;
                is_next_allowed = _output.Zone.IsNextAllowed;
                is_prev_allowed = _output.Zone.IsPreviousAllowed;
                is_pause_allowed = _output.Zone.IsPauseAllowed;
                is_seek_allowed = _output.Zone.IsSeekAllowed;
                is_play_allowed = _output.Zone.IsPlayAllowed;
                is_shuffle = _output.Zone.Settings.Shuffle;
                is_loop = _output.Zone.Settings.Loop == Zalsabex.Api.LoopState.Loop;
                is_loop_1 = _output.Zone.Settings.Loop == Zalsabex.Api.LoopState.LoopOne;
                is_auto_radio_on = _output.Zone.Settings.AutoRadio;

                if (_output.Zone.NowPlaying != null)
                {
                    is_position_available = _output.Zone.NowPlaying.SeekPosition.HasValue;
                    show_length = _output.Zone.NowPlaying.Length.HasValue;

                    track_one_line_one = _output.Zone.NowPlaying.OneLine;
                    // Index 0 is read as is, while the later lines get a single space in place of
                    // null.
                    track_two_line_one = _output.Zone.NowPlaying.TwoLine[0];
                    track_two_line_two = _output.Zone.NowPlaying.TwoLine[1] == null ? " " : _output.Zone.NowPlaying.TwoLine[1];
                    track_three_line_one = _output.Zone.NowPlaying.ThreeLine[0];
                    track_three_line_two = _output.Zone.NowPlaying.ThreeLine[1] == null ? " " : _output.Zone.NowPlaying.ThreeLine[1];
                    track_three_line_three = _output.Zone.NowPlaying.ThreeLine[2] == null ? " " : _output.Zone.NowPlaying.ThreeLine[2];



                    // The device module builds a 512 by 512 fit image URL from the key; a missing
                    // key falls back to the no-image path.
                    image_url = _output.Zone.NowPlaying.ImageKey == null ? RENDATIA_MODULE.NoImagePath :
                        _dev_mod.GetImageUrl(_output.Zone.NowPlaying.ImageKey, ScaleType.Fit, 512, 512, ImageFormat.Unspecified);

                    pos_seconds_ = _output.Zone.NowPlaying.SeekPosition ?? 0;
                    len_seconds_ = _output.Zone.NowPlaying.Length ?? 0;
                    // For example, position 50 and length 200 give 65535 times 0.25, which is
                    // 16383.75 and truncates to 16383. A length of 0 skips the division, and the
                    // normalized value stays 0.
                    if (len_seconds_ != 0) pos_norm_ushort = (int)(65535.0 * ((double)pos_seconds_ / len_seconds_));
                    pos_serial_ = _format_time(pos_seconds_);
                    len_serial_ = _format_time(len_seconds_);
                }

                if (_output.Volume != null)
                {
                    isVolumeFixed = false;
                    // The casts through short drop any fractional part before the values are
                    // widened back to int.
                    vol_min_ = (short)_output.Volume.Min;
                    vol_max_ = (short)_output.Volume.Max;
                    range = _output.Volume.Max - _output.Volume.Min;
                    vol_new = (short)_output.Volume.Value;
                    // Uses the unrounded Value and range, so it can differ by one from a value
                    // worked out from the truncated vol_new.
                    vol_norm_ushort = (int)(65535.0 * ((_output.Volume.Value - _output.Volume.Min) / range));
                    is_muted = _output.Volume.IsMuted;
                    vol_type_str = _output.Volume.Type.ToString();
                }
                else
                {
                    // Only a null Volume marks the output as fixed volume. The volume values then
                    // keep their zero defaults.
                    isVolumeFixed = true;
                }
            }

            // Values are gathered outside the lock and written inside it, so the volume handlers
            // cannot interleave their own cache updates with these writes.
            lock (_sync)
            {
                if (!_last_is_available_fb.HasValue || is_available != _last_is_available_fb.Value)
                {
                    _dev_mod.IsAvailable_Write(is_available ? 1 : 0);
                    _last_is_available_fb = is_available;
                }
                // Strings are compared by value. The null cache makes the first refresh always
                // write the name.
                if (_last_zone_name_fb != zone_name)
                {
                    _dev_mod.Name_Write(zone_name);
                    _last_zone_name_fb = zone_name;
                }
                if (!_last_supports_standby_fb.HasValue || supports_standby != _last_supports_standby_fb.Value)
                {
                    _dev_mod.SupportsStandby_Write(supports_standby ? 1 : 0);
                    _last_supports_standby_fb = supports_standby;
                }
                if (!_last_supports_convenienceswitch_fb.HasValue || supports_convenienceswitch != _last_supports_convenienceswitch_fb.Value)
                {
                    _dev_mod.SupportsConvenienceSwitch_Write(supports_convenienceswitch ? 1 : 0);
                    _last_supports_convenienceswitch_fb = supports_convenienceswitch;
                }
                if (!_last_play_fb.HasValue || state_playing != _last_play_fb.Value)
                {
                    _dev_mod.Playing_Write(state_playing ? 1 : 0);
                    _last_play_fb = state_playing;
                }
                if (!_last_pause_fb.HasValue || state_paused != _last_pause_fb.Value)
                {
                    _dev_mod.Paused_Write(state_paused ? 1 : 0);
                    _last_pause_fb = state_paused;
                }
                if (!_last_loading_fb.HasValue || state_loading != _last_loading_fb.Value)
                {
                    _dev_mod.Loading_Write(state_loading ? 1 : 0);
                    _last_loading_fb = state_loading;
                }
                if (!_last_stopped_fb.HasValue || state_stopped != _last_stopped_fb.Value)
                {
                    _dev_mod.Stopped_Write(state_stopped ? 1 : 0);
                    _last_stopped_fb = state_stopped;
                }
                if (!_last_next_allowed_fb.HasValue || is_next_allowed != _last_next_allowed_fb.Value)
                {
                    _dev_mod.IsNextAllowed_Write(is_next_allowed ? 1 : 0);
                    _last_next_allowed_fb = is_next_allowed;
                }
                if (!_last_prev_allowed_fb.HasValue || is_prev_allowed != _last_prev_allowed_fb.Value)
                {
                    _dev_mod.IsPreviousAllowed_Write(is_prev_allowed ? 1 : 0);
                    _last_prev_allowed_fb = is_prev_allowed;
                }
                if (!_last_pause_allowed_fb.HasValue || is_pause_allowed != _last_pause_allowed_fb.Value)
                {
                    _dev_mod.IsPauseAllowed_Write(is_pause_allowed ? 1 : 0);
                    _last_pause_allowed_fb = is_pause_allowed;
                }
                if (!_last_seek_allowed_fb.HasValue || is_seek_allowed != _last_seek_allowed_fb.Value)
                {
                    _dev_mod.IsSeekallowed_Write(is_seek_allowed ? 1 : 0);
                    _last_seek_allowed_fb = is_seek_allowed;
                }
                if (!_last_play_allowed_fb.HasValue || is_play_allowed != _last_play_allowed_fb.Value)
                {
                    _dev_mod.IsPlayAllowed_Write(is_play_allowed ? 1 : 0);
                    _last_play_allowed_fb = is_play_allowed;
                }
                if (!_last_volume_fixed_fb.HasValue || isVolumeFixed != _last_volume_fixed_fb.Value)
                {
                    _dev_mod.IsVolumeFixed_Write(isVolumeFixed ? 1 : 0);
                    _last_volume_fixed_fb = isVolumeFixed;
                }
                if (!_last_show_seek_position_fb.HasValue || is_position_available != _last_show_seek_position_fb.Value)
                {
                    _dev_mod.ShowSeekPosition_Write(is_position_available ? 1 : 0);
                    _last_show_seek_position_fb = is_position_available;
                }
                if (!_last_show_length_fb.HasValue || show_length != _last_show_length_fb.Value)
                {
                    _dev_mod.ShowLength_Write(show_length ? 1 : 0);
                    _last_show_length_fb = show_length;
                }
                if (!_last_shuffle_fb.HasValue || is_shuffle != _last_shuffle_fb.Value)
                {
                    _dev_mod.IsShuffle_Write(is_shuffle ? 1 : 0);
                    _last_shuffle_fb = is_shuffle;
                }
                if (!_last_loop_fb.HasValue || is_loop != _last_loop_fb.Value)
                {
                    _dev_mod.IsLoop_Write(is_loop ? 1 : 0);
                    _last_loop_fb = is_loop;
                }
                if (!_last_loop_one_fb.HasValue || is_loop_1 != _last_loop_one_fb.Value)
                {
                    _dev_mod.IsLoopOne_Write(is_loop_1 ? 1 : 0);
                    _last_loop_one_fb = is_loop_1;
                }
                if (!_last_auto_radio_fb.HasValue || is_auto_radio_on != _last_auto_radio_fb.Value)
                {
                    _dev_mod.IsAutoRadio_Write(is_auto_radio_on ? 1 : 0);
                    _last_auto_radio_fb = is_auto_radio_on;
                }
                if (_last_one_line_one_fb != track_one_line_one)
                {
                    _dev_mod.OneLine_Write(track_one_line_one);
                    _last_one_line_one_fb = track_one_line_one;
                }
                if (_last_two_line_one_fb != track_two_line_one)
                {
                    _dev_mod.TwoLine_Line1_Write(track_two_line_one);
                    _last_two_line_one_fb = track_two_line_one;
                }
                if (_last_two_line_two_fb != track_two_line_two)
                {
                    _dev_mod.TwoLine_Line2_Write(track_two_line_two);
                    _last_two_line_two_fb = track_two_line_two;
                }
                if (_last_three_line_one_fb != track_three_line_one)
                {
                    _dev_mod.ThreeLine_Line1_Write(track_three_line_one);
                    _last_three_line_one_fb = track_three_line_one;
                }
                if (_last_three_line_two_fb != track_three_line_two)
                {
                    _dev_mod.ThreeLine_Line2_Write(track_three_line_two);
                    _last_three_line_two_fb = track_three_line_two;
                }
                if (_last_three_line_three_fb != track_three_line_three)
                {
                    _dev_mod.ThreeLine_Line3_Write(track_three_line_three);
                    _last_three_line_three_fb = track_three_line_three;
                }
                if (_last_image_url_fb != image_url)
                {
                    _dev_mod.NowPlayingImageUrl_Write(image_url);
                    _last_image_url_fb = image_url;
                }
                if (!_last_position_seconds_fb.HasValue || pos_seconds_ != _last_position_seconds_fb.Value)
                {
                    _dev_mod.PositionSeconds_Write(pos_seconds_);
                    _last_position_seconds_fb = pos_seconds_;
                }
                if (!_last_position_normalized_fb.HasValue || pos_norm_ushort != _last_position_normalized_fb.Value)
                {
                    _dev_mod.PositionNormalized_Write(pos_norm_ushort);
                    _last_position_normalized_fb = pos_norm_ushort;
                }

                if (_last_position_serial_fb != pos_serial_)
                {
                    _dev_mod.PositionSerial_Write(pos_serial_);
                    _last_position_serial_fb = pos_serial_;
                }
                if (_last_length_serial_fb != len_serial_)
                {
                    _dev_mod.LengthSerial_Write(len_serial_);
                    _last_length_serial_fb = len_serial_;
                }
                if (!_last_length_seconds_fb.HasValue || len_seconds_ != _last_length_seconds_fb.Value)
                {
                    _dev_mod.LengthSeconds_Write(len_seconds_);
                    _last_length_seconds_fb = len_seconds_;
                }
                if (!_last_volume_min_fb.HasValue || vol_min_ != _last_volume_min_fb.Value)
                {
                    _dev_mod.VolumeMin_Write(vol_min_);
                    _last_volume_min_fb = vol_min_;
                }
                if (!_last_volume_max_fb.HasValue || vol_max_ != _last_volume_max_fb.Value)
                {
                    _dev_mod.VolumeMax_Write(vol_max_);
                    _last_volume_max_fb = vol_max_;
                }
                if (!_last_mute_fb.HasValue || is_muted != _last_mute_fb.Value)
                {
                    _dev_mod.IsMuted_Write(is_muted ? 1 : 0);
                    _last_mute_fb = is_muted;
                }
                if (_last_volume_type_fb != vol_type_str)
                {
                    _dev_mod.VolumeType_Write(vol_type_str);
                    _last_volume_type_fb = vol_type_str;
                }

                // While an own request is pending, the volume handlers have already written
                // feedback for the requested value, so the zone's possibly older value is not
                // echoed back.
                if (!_vol_changes_pending)
                {
                    if (!_last_volume_normalized_fb.HasValue || vol_norm_ushort != _last_volume_normalized_fb.Value)
                    {
                        _dev_mod.VolumeNormalized_Write(vol_norm_ushort);
                        _last_volume_normalized_fb = vol_norm_ushort;
                    }
                    if (!_last_volume_fb.HasValue || vol_new != _last_volume_fb.Value)
                    {
                        _dev_mod.Volume_Write(vol_new);
                        _last_volume_fb = vol_new;
                    }
                }
            }
        }

        /// <summary>
        /// Formats seconds as m:ss, or h:mm:ss from an hour on. For example, 125 gives "2:05", 7
        /// gives "0:07" and 3725 gives "1:02:05".
        /// </summary>
        string _format_time(int secs)
        {
            string str = "";
            if (secs >= 60*60)
            {
                // secs/(60*60) is integer division and already floors. Math.Floor on the double
                // only changes the type being concatenated.
                str += Math.Floor((double)(secs/(60*60))) + ":";
                secs %= 60*60;
                // After an hours field the minutes take two digits.
                if (secs < 10*60) str += "0";
            }
            // After the hour step, secs is below 3600, so the minutes here are 0–59. Without hours
            // they are not padded.
            str += Math.Floor((double)(secs/60)) + ":";
            secs %= 60;

            // Seconds below 10 get a leading zero, so 7 becomes "07".
            if (secs >= 10)
            {
                str += Math.Floor((double)(secs));
            }
            else
            {
                str += "0" + Math.Floor((double)(secs));
            }
            return str;
        }
    }
}
