/*
 * Publishes one output of the device module over CRPC as a media player and keeps its reported
 * properties in step with that output's zone. The constructor fills the fixed properties and calls
 * ReplaceOutput, which subscribes ev_zone_changed to PropertyChanged on the output and its current
 * zone. Every such event bumps a shared sequence number and starts a 50 ms timer, and only the
 * timer holding the latest number rebuilds the state and raises StateChanged with the values that
 * changed. Transport members pass commands to the current output. GetMenu creates one menu child
 * object per uuid, and those menus are kept in step through output replacement, reconnect and
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Crestron.CRPC;
using Crestron.SimplSharp;
using Crestron.CRPC.Common;
using CRPCConnectionHelper;
using Zalsabex;
using Zalsabex.Api;

namespace RendaTia
{
    /// <summary>
    /// Media player object published over CRPC for one Zalsabex output. It mirrors the zone's playback
    /// state into IMediaPlayer properties and forwards transport commands.
    /// </summary>
    [CrpcCategoryAttribute("Media Player")]
    [CrpcCategoryAttribute("Residential")]
    [CrpcObjectAttribute("{AF802C7E-5DCF-4c9d-885B-3BCD92FA3DF5}", Version = "1.0")]
    public class ZalsabexMediaPlayer : IMediaPlayer
    {
        // internals
        private CRPCConnectionHelper.CRPCConnection _connection;
        /// <summary>
        /// Used for its ID, which goes into _name, and to build album art URLs from image keys.
        /// </summary>
        private ZALSABEX_DEVICE_MODULE _dev_mod;
        /// <summary>
        /// Keyed by the uuid passed to GetMenu. Each menu is created once and reused, and is told
        /// about every output change, reconnect and disconnect.
        /// </summary>
        private readonly Dictionary<string, ZalsabexMenu> _menus = new Dictionary<string, ZalsabexMenu>();

        /// <summary>
        /// Serves both as the parent name when menus are registered as child objects and as the tag
        /// in every log line.
        /// </summary>
        private readonly string _name;
        /// <summary>
        /// Held around every event invocation in the four Raise methods, so handlers for this
        /// player are never called concurrently from two of them.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Debounce counter for ev_zone_changed. Only the timer that captured the current value may
        /// refresh the state.
        /// </summary>
        private int _change_seq = 0;
        /// <summary>
        /// Kept apart from _output so ReplaceOutput can tell whether the output's identity changed,
        /// and retarget the menus only when it did.
        /// </summary>
        private string _outputid;
        private Output _output;
        public Output Output => _output;
        public string Name => _name;

        /// <summary>
        /// Shared by all players. Interlocked.Increment gives each new player a distinct Instance,
        /// starting at 1.
        /// </summary>
        private static int _instanceSeed = 0;

        // constructor

        public ZalsabexMediaPlayer(CRPCConnectionHelper.CRPCConnection connection, ZALSABEX_DEVICE_MODULE dev_mod, Output output)
        {
            // _name is still unset here, so this line is logged with an empty name in its prefix.
            WriteDebug("media player constructor, conn null? {0}, output null? {1}, browse null? {2}",
                       connection == null, output == null, RENDATIA_MODULE.Browse == null);

            // _output and _outputid are set before ReplaceOutput runs. Its id comparison therefore
            // matches and leaves the menus alone, and its unsubscribe step targets this same
            // output before it subscribes.
            _output = output;
            _outputid = _output?.OutputId;
            _connection = connection;
            _dev_mod = dev_mod;
            // Dereferences dev_mod, so the constructor needs a non-null device module.
            _name = "roonmedia:" + _dev_mod.ID.ToString();

            // per IMediaPlayer
            Version = 1;
            // Instance also goes into every menu's child-object name, which keeps names apart
            // between players.
            Instance = Interlocked.Increment(ref _instanceSeed);
            Language = "eng";
            ActionsSupported = ActionsSupportedTable;
            PropertiesSupported = PropertiesSupportedTable;
            ProviderName = "Zalsabex Labs LLC";

            // zalsabex properties mapped to state
            PlayerName = "Zalsabex: " + (_output != null ? _output.DisplayName : "");
            PlayerState = "Stopped";
            StreamState = "Idle";
            MediaType = "Audio";
            Title = "";
            Artist = "";
            Album = "";
            Genre = "";
            Composer = "";
            StationName = "";
            MediaReady = true;
            AlbumArtUrl = RENDATIA_MODULE.NoImagePath;
            PlayerIconURL = RENDATIA_MODULE.PlayerIconPath;

            // perform any tasks we need from our new output setting
            ReplaceOutput(output);
        }

        /// <summary>
        /// Moves the event subscriptions from the old output and its zone to the new ones, then
        /// forces a debounced refresh. Only the zone object present at the moment of the call gets
        /// subscribed.
        /// </summary>
        public void ReplaceOutput(Output new_output)
        {
            WriteDebug("ReplaceOutput, _output == null? {0}, new_output == null? {1}", _output == null, new_output == null);

            // Detaching first means the old output and zone no longer schedule refreshes for this
            // player.
            if (_output != null)
            {
                _output.PropertyChanged -= ev_zone_changed;
                if (_output.Zone != null)
                {
                    _output.Zone.PropertyChanged -= ev_zone_changed;
                }
            }

            _output = new_output;

            if (_output != null)
            {
                // A new Output object with the same OutputId keeps the menus as they are. Only a
                // different id is passed on to every menu.
                if (_outputid != _output.OutputId)
                {
                    _outputid = _output.OutputId;
                    foreach (var menu in _menus)
                    {
                        menu.Value.ReplaceOutput(_outputid);
                    }
                }

                _output.PropertyChanged += ev_zone_changed;
                if (_output.Zone != null)
                {
                    _output.Zone.PropertyChanged += ev_zone_changed;
                }
            }
            else
            {
                // A null output clears the stored id, so the next non-null output is compared
                // against null.
                _outputid = null;
            }

            // Calls the handler directly with null arguments so the reported state is rebuilt even
            // when no property event follows.
            ev_zone_changed(null, null);
        }

        /// <summary>
        /// Replaces the output first, which may retarget the menus, and then asks every menu to
        /// reconnect.
        /// </summary>
        public void ZalsabexReconnect(Output new_output)
        {
            ReplaceOutput(new_output);
            foreach (var menu in _menus)
            {
                menu.Value.ZalsabexReconnect();
            }
        }

        /// <summary>
        /// Detaches from the output and zone and reports the no-output defaults. _outputid is kept,
        /// so a later reconnect to an output with the same id leaves the menus untargeted by
        /// ReplaceOutput and relies on their own reconnect.
        /// </summary>
        public void ZalsabexDisconnect()
        {
            if (_output != null) _output.PropertyChanged -= ev_zone_changed;
            if (_output != null && _output.Zone != null) _output.Zone.PropertyChanged -= ev_zone_changed;
            _output = null;
            foreach (var menu in _menus)
            {
                WriteTrace("disconnect menu: {0}", menu.Key);
                menu.Value.ZalsabexDisconnect();
            }
            ev_zone_changed(null, null);
        }

        /// <summary>
        /// Debounces bursts of property changes. Example: events at 0, 10 and 20 ms set the counter
        /// to 1, 2 and 3, and their timers fire at 50, 60 and 70 ms. Only the third still matches
        /// the counter, so one refresh runs 50 ms after the last event.
        /// </summary>
        private void ev_zone_changed(object sender, PropertyChangedEventArgs args)
        {
            // The local copy is what the timer closure captures. The field keeps moving on with
            // later events.
            var change_seq = _change_seq = _change_seq + 1;
            new CTimer(x =>
            {
                // if change_seq hasn't changed, we are the last event received.
                // process the change state
                if (change_seq == _change_seq)
                {
                    debounced_ev_zone_changed();
                }
            }, 50);
        }

        /// <summary>
        /// Rebuilds the whole reported state from the current output and zone, compares each value
        /// with what was last reported, and raises a single StateChanged that carries only the
        /// values that differ. With no output or no zone, the defaults below are reported: no
        /// actions, stopped and idle, blank text and the no-image art.
        /// </summary>
        private void debounced_ev_zone_changed()
        {
            WriteDebug("ev_zone_changed");
            var actions = new List<string>();
            // The text defaults are a single space, not an empty string.
            var playername = " ";
            var player_state = "Stopped";
            var stream_state = "Idle";
            var title = " ";
            var artist = " ";
            var album = " ";
            var art_url = RENDATIA_MODULE.NoImagePath;
            var elapsed = 0;
            int len = 0;

            int shuffle = 0;
            int repeat = 0;

            if (_output != null && _output.Zone != null)
            {
                // Without NowPlaying the track fields, actions and art keep their defaults. The
                // state, loop and shuffle mapping below still runs.
                if (_output.Zone.NowPlaying != null)
                {
                    playername = "Zalsabex: " + _output.DisplayName;
                    // ThreeLine is read as title, album and artist in that order. Only album and
                    // artist fall back to a space when null.
                    title = _output.Zone.NowPlaying.ThreeLine[0];
                    album = _output.Zone.NowPlaying.ThreeLine[1] ?? " ";
                    artist = _output.Zone.NowPlaying.ThreeLine[2] ?? " ";
                    art_url = RENDATIA_MODULE.NoImagePath;

                    // A missing seek position or length is reported as 0.
                    elapsed = _output.Zone.NowPlaying.SeekPosition ?? 0;
                    len = _output.Zone.NowPlaying.Length ?? 0;

                    if (_output.Zone.IsPlayAllowed) actions.Add("Play");
                    if (_output.Zone.IsPauseAllowed) actions.Add("Pause");
                    // Whenever something is playing, this keeps at least one of Play and Pause in
                    // the available actions.
                    if (!(_output.Zone.IsPauseAllowed || _output.Zone.IsPlayAllowed)) actions.Add("Pause");
                    if (_output.Zone.IsSeekAllowed) actions.Add("Rewind");
                    if (_output.Zone.IsSeekAllowed) actions.Add("Ffwd");
                    if (_output.Zone.IsNextAllowed) actions.Add("NextTrack");
                    if (_output.Zone.IsPreviousAllowed) actions.Add("PreviousTrack");

                    // Art is requested fitted into 512 by 512. Without an image key the no-image
                    // path stays.
                    if (!string.IsNullOrEmpty(_output.Zone.NowPlaying.ImageKey))
                    {
                        art_url = _dev_mod.GetImageUrl(_output.Zone.NowPlaying.ImageKey, ScaleType.Fit, 512, 512, ImageFormat.Unspecified);
                    }
                }

                WriteDebug("state: {0}", _output.Zone.State);
                // The state strings are lowercase here. Loading reports the player as playing with
                // stream state Loading. Any state not listed keeps the defaults Stopped and Idle.
                switch(_output.Zone.State)
                {
                    case ZoneState.Playing:
                        player_state = "playing";
                        stream_state = "Playing";
                        break;
                    case ZoneState.Loading:
                        player_state = "playing";
                        stream_state = "Loading";
                        break;
                    case ZoneState.Paused:
                        player_state = "paused";
                        stream_state = "Paused";
                        break;
                    case ZoneState.Stopped:
                        player_state = "stopped";
                        stream_state = "Idle";
                        break;
                }

                if (_output.Zone.Settings != null)
                {
                    // Repeat codes: Disabled is 0, LoopOne is 1, Loop is 2. Any other value keeps
                    // 0.
                    switch (_output.Zone.Settings.Loop)
                    {
                        case LoopState.Disabled:
                            repeat = 0;
                            break;
                        case LoopState.Loop:
                            repeat = 2;
                            break;
                        case LoopState.LoopOne:
                            repeat = 1;
                            break;
                    }

                    if (_output.Zone.Settings.Shuffle == false) shuffle = 0;
                    // Shuffle is reported as 1 when enabled and otherwise 0.
                    if (_output.Zone.Settings.Shuffle == true) shuffle = 1;
                }

                // Whenever an output with a zone exists, menus, shuffle and repeat are offered,
                // even if nothing is playing.
                actions.Add("GetMenu");
                actions.Add("Shuffle");
                actions.Add("Repeat");
            }

            // Sorting puts the actions in alphabetical order, so _Diff can compare element by
            // element and report a change only when the set of actions differs.
            actions.Sort();
            string[] aa = actions.ToArray();

            // The keys are the property names listed in PropertiesSupportedTable, so subscribers
            // can match them to properties.
            var changes = new Dictionary<string, object>();

            // Each property is updated before the event is raised, so a subscriber that reads
            // properties during StateChanged sees the new values.
            if (_Diff(aa, ActionsAvailable))
            {
                ActionsAvailable = aa;
                changes["ActionsAvailable"] = aa;
            }

            if (playername != PlayerName)
            {
                PlayerName = playername;
                changes["PlayerName"] = playername;
            }

            if (title != Title)
            {
                Title = title;
                changes["Title"] = title;
            }

            if (artist != Artist)
            {
                Artist = artist;
                changes["Artist"] = artist;
            }

            if (album != Album)
            {
                Album = album;
                changes["Album"] = album;
            }

            if (art_url != AlbumArtUrl)
            {
                AlbumArtUrl = art_url;
                changes["AlbumArtUrl"] = art_url;
            }

            // ElapsedSec advances only when a zone event triggers a refresh. It is not driven by a
            // clock.
            if (elapsed != ElapsedSec)
            {
                ElapsedSec = elapsed;
                changes["ElapsedSec"] = elapsed;
            }

            if (len != TrackSec)
            {
                TrackSec = len;
                changes["TrackSec"] = len;
            }

            if (player_state != PlayerState)
            {
                PlayerState = player_state;
                changes["PlayerState"] = player_state;
            }

            if (stream_state != StreamState)
            {
                StreamState = stream_state;
                changes["StreamState"] = stream_state;
            }

            if (shuffle != ShuffleState)
            {
                ShuffleState = shuffle;
                changes["ShuffleState"] = shuffle;
            }

            if (repeat != RepeatState)
            {
                RepeatState = repeat;
                changes["RepeatState"] = repeat;
            }

            // If a refresh finds nothing different, for example after a property change that
            // affects none of these values, no event is raised.
            if (changes.Count > 0)
            {
                WriteTrace("reporting state changes [{0}]", string.Join(",", changes.Keys.ToArray()));
                RaiseStateChangedEvent(changes);
                WriteTrace("reporting state change, after event");
            }
        }

        /// <summary>
        /// Returns true when the arrays differ. The same reference, or both null, counts as equal.
        /// Otherwise the lengths are compared, then each element in turn. ActionsAvailable starts
        /// as null, so the first refresh always reports it, even as an empty array.
        /// </summary>
        private bool _Diff(string[] a, string[] b)
        {
            if (a == b) return false;
            // This parses as (a == null) != (b == null), so exactly one null array counts as
            // different.
            if (a == null != (b == null)) return true;
            if (a.Length != b.Length) return true;

            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return true;

            return false;
        }

        #region IMediaPlayer

        /// <summary>
        /// The full list of actions advertised to clients. ActionsAvailable is always built from
        /// entries in this list.
        /// </summary>
        private static readonly string[] ActionsSupportedTable = new string[]
        {
            "Play", "PlayAll", "Pause", "Stop", "Rewind", "Ffwd",
            "NextTrack", "PreviousTrack", "GetMenu", "AckStatusMsg",
            "StatusMsgResponse", "UserInput", "Shuffle", "Repeat"
        };

        /// <summary>
        /// Names of the properties this player reports. StateChanged uses these same names as its
        /// keys.
        /// </summary>
        private static readonly string[] PropertiesSupportedTable = new string[]
        {
            "Version", "Instance", "Language", "ActionsSupported",
            "PropertiesSupported", "ProviderName", "PlayerState", "PlayerIconURL",
            "PlayerName", "StreamState", "MediaType", "Title", "Artist", "Album",
            "AlbumArtUrl", "ElapsedSec", "TrackSec", "NextTitle", "MediaReady",
            "ShuffleState", "RepeatState", "ActionsAvailable"
        };

        /// <summary>
        /// Returns false only when there is no output. True means the command was sent: the
        /// completion callback is empty, so its outcome is not checked.
        /// </summary>
        [CrpcMember] public bool Play()
        {
            WriteTrace("Play()");
            if (_output == null) return false;
            _output.TransportControl(ControlType.Play, x => { });
            return true;
        }

        [CrpcMember] public bool PlayAll()
        {
            WriteTrace("PlayAll()");
            if (_output == null) return false;
            return true;
        }

        [CrpcMember] public bool Pause()
        {
            WriteTrace("Pause()");
            if (_output == null) return false;
            _output.TransportControl(ControlType.Pause, x => { });
            return true;
        }

        [CrpcMember] public bool Stop()
        {
            WriteTrace("Stop()");
            if (_output == null) return false;
            _output.TransportControl(ControlType.Stop, x => { });
            return true;
        }

        /// <summary>
        /// Seeks 5 units back relative to the current position, and only when the zone allows
        /// seeking. Returns true either way once an output exists.
        /// </summary>
        [CrpcMember] public bool Rewind()
        {
            WriteTrace("Rewind()");
            if (_output == null) return false;
            if (_output.Zone.IsSeekAllowed)
            {
                _output.Seek(SeekType.Relative, -5, x => { });
            }
            return true;
        }

        /// <summary>
        /// The forward counterpart of Rewind: a relative seek of plus 5.
        /// </summary>
        [CrpcMember] public bool Ffwd()
        {
            WriteTrace("Ffwd()");
            if (_output == null) return false;
            if (_output.Zone.IsSeekAllowed)
            {
                _output.Seek(SeekType.Relative, 5, x => { });
            }
            return true;
        }

        /// <summary>
        /// Sent only when the zone allows it, and true is returned either way.
        /// </summary>
        [CrpcMember] public bool NextTrack()
        {
            WriteTrace("NextTrack");
            if (_output == null) return false;
            if (_output.Zone.IsNextAllowed)
            {
                _output.TransportControl(ControlType.Next, x => { });
            }
            return true;
        }

        [CrpcMember] public bool PreviousTrack()
        {
            WriteTrace("PrevTrack");
            if (_output == null) return false;
            if (_output.Zone.IsPreviousAllowed)
            {
                _output.TransportControl(ControlType.Previous, x => { });
            }
            return true;
        }

        [CrpcMember] public bool AckStatusMsg()
        {
            WriteTrace("AckStatusMsg()");
            return true;
        }

        /// <summary>
        /// Toggles shuffle by sending the negation of the current setting and passing null for the
        /// other two settings. Fails when the output, zone or settings is missing. The new value
        /// comes back through zone events.
        /// </summary>
        [CrpcMember] public bool Shuffle()
        {
            WriteTrace("Shuffle, {0}", _output == null);
            if (_output == null || _output.Zone == null || _output.Zone.Settings == null) return false;
            _output.ChangeSettings(!_output.Zone.Settings.Shuffle, null, null, x => { });
            return true;
        }

        /// <summary>
        /// Sends LoopType.Next as the loop argument. The resulting mode arrives through zone events
        /// and becomes RepeatState through the repeat-code mapping.
        /// </summary>
        [CrpcMember] public bool Repeat()
        {
            WriteTrace("Repeat");
            if (_output == null) return false;
            _output.ChangeSettings(null, null, LoopType.Next, x => { });
            return true;
        }

        [CrpcMember] public bool StatusMsgResponse(int id, string userInput, int state, bool localexit)
        {
            WriteTrace("StatusMsgResponse(id={0}, userInput={1}, state={2}, localexit={3})", id, userInput, state, localexit);
            return true;
        }
        /// <summary>
        /// This member and those after it, through Star, only log the call and return true. They do
        /// nothing to the output.
        /// </summary>
        [CrpcMember] public bool NextPreset()
        {
            WriteTrace("NextPreset()");
            return true;
        }

        [CrpcMember] public bool PreviousPreset()
        {
            WriteTrace("PreviousPreset()");
            return true;
        }

        [CrpcMember] public bool TuneUp()
        {
            WriteTrace("TuneUp()");
            return true;
        }

        [CrpcMember] public bool TuneDown()
        {
            WriteTrace("TuneDown()");
            return true;
        }

        [CrpcMember] public bool BandSelect(string band)
        {
            WriteTrace("BandSelect({0})", band);
            return true;
        }

        [CrpcMember] public bool ThumbsUp()
        {
            WriteTrace("ThumbsUp()");
            return true;
        }

        [CrpcMember] public bool ThumbsDown()
        {
            WriteTrace("ThumbsDown()");
            return true;
        }

        [CrpcMember] public bool BookmarkArtist()
        {
            WriteTrace("BookmarkArtist()");
            return true;
        }

        [CrpcMember] public bool BookmarkTrack()
        {
            WriteTrace("BookmarkTrack()");
            return true;
        }

        [CrpcMember] public bool QuickList()
        {
            WriteTrace("QuickList()");
            return true;
        }

        [CrpcMember] public bool ScanUp()
        {
            WriteTrace("ScanUp()");
            return true;
        }

        [CrpcMember] public bool ScanDown()
        {
            WriteTrace("ScanDown()");
            return true;
        }

        [CrpcMember] public bool NextCategory()
        {
            WriteTrace("NextCategory()");
            return true;
        }

        [CrpcMember] public bool PreviousCategory()
        {
            WriteTrace("PreviousCategory()");
            return true;
        }

        [CrpcMember] public bool SavePreset(int id)
        {
            WriteTrace("SavePreset({0})", id);
            return true;
        }

        [CrpcMember] public bool ClearPreset(int id)
        {
            WriteTrace("ClearPreset({0})", id);
            return true;
        }

        [CrpcMember] public bool RecallPreset(int id)
        {
            WriteTrace("RecallPreset({0})", id);
            return true;
        }

        [CrpcMember] public bool DirectTune(string band, string frequency)
        {
            WriteTrace("DirectTune({0}, {1})", band, frequency);
            return true;
        }

        [CrpcMember] public bool Star(int x)
        {
            WriteTrace("Star({0})", x);
            return true;
        }

        /// <summary>
        /// Returns the child-object name of the menu for uuid, creating and registering that menu
        /// on first use. Example: uuid "abc" on a player with Instance 2 yields "menu-abc-parent-"
        /// followed by _name and "-instance-2". A repeated call returns the same name without
        /// creating anything.
        /// </summary>
        [CrpcMember] public Dictionary<string, string> GetMenu(string uuid)
        {
            WriteTrace("GetMenu({0})", uuid);

            var menuname = "menu-" + uuid + "-parent-" + _name + "-instance-" + Instance;

            if (!_menus.ContainsKey(uuid))
            {
                WriteTrace("Created menu {0}", menuname);
                // The menu gets the current zone id, which is null when there is no output.
                var new_menu = new ZalsabexMenu(_output?.ZoneId, uuid);
                _menus[uuid] = new_menu;

                WriteTrace("after menu created, menuname: {0}", menuname);

                // Registered under this player's _name as the parent, so it must come after _menus
                // is updated and uses the same menu name that is returned.
                _connection.AddChildObject<ZalsabexMenu>(new_menu, menuname, _name, false);

                WriteTrace("menu registered");
            }
            else
            {
                WriteTrace("Used existing menu {0}", menuname);
            }

            var x = new Dictionary<string, string>();
            x["instanceName"] = menuname;
            return x;
        }

        [CrpcMember] public bool UserInput(string text)
        {
            WriteTrace("UserInput({0})", text);
            return true;
        }

        #region properties

        /// <summary>
        /// Plain auto-properties that CRPC exposes. Clients learn of changes only through the
        /// StateChanged keys built by the debounced refresh.
        /// </summary>
        [CrpcMember] public int Version { get; set; } = 0;
        [CrpcMember] public int Instance { get; set; } = 0;
        [CrpcMember] public MediaPlayerBusy Busy { get; set; }
        [CrpcMember] public MediaPlayerStatusMsg StatusMsg { get; set; }
        [CrpcMember] public string[] Band { get; set; }
        [CrpcMember] public string[] TextLines { get; set; }
        [CrpcMember] public string PlayerIconURL { get; set; }
        [CrpcMember] public MediaPlayerRating Rating { get; set; }
        [CrpcMember] public string Language { get; set; }
        [CrpcMember] public string[] ActionsSupported { get; set; }
        [CrpcMember] public string[] ActionsAvailable { get; set; }
        [CrpcMember] public string[] PropertiesSupported { get; set; }
        [CrpcMember] public int RewindSpeed { get; set; } = 0;
        [CrpcMember] public int FfwdSpeed { get; set; } = 0;
        [CrpcMember] public string ProviderName { get; set; }
        [CrpcMember] public string PlayerState { get; set; }
        [CrpcMember] public int PlayerIcon { get; set; }
        [CrpcMember] public string PlayerName { get; set; }
        [CrpcMember] public string StreamState { get; set; }
        [CrpcMember] public string MediaType { get; set; }
        [CrpcMember] public string Title { get; set; }
        [CrpcMember] public string Artist { get; set; }
        [CrpcMember] public string Album { get; set; }
        [CrpcMember] public string Genre { get; set; }
        [CrpcMember] public string Composer { get; set; }
        [CrpcMember] public string AlbumArtUrl { get; set; }
        [CrpcMember] public string StationName { get; set; }
        [CrpcMember] public int ElapsedSec { get; set; } = 0;
        [CrpcMember] public int TrackSec { get; set; } = 0;
        [CrpcMember] public int TrackNum { get; set; } = 0;
        [CrpcMember] public int TrackCnt { get; set; } = 0;
        [CrpcMember] public string NextTitle { get; set; }
        [CrpcMember] public int MaxPresets { get; set; }
        [CrpcMember] public string[] PresetNames { get; set; }
        [CrpcMember] public bool MediaReady { get; set; } = true;
        [CrpcMember] public int ShuffleState { get; set; } = 0;
        [CrpcMember] public int RepeatState { get; set; } = 0;
        #endregion properties

        #region events

        [CrpcMember]
        public event CrpcEventHandler<MediaPlayerStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Copies the delegate into a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null. Handler exceptions are logged and swallowed, so
        /// they never reach the timer callback that drives the refresh.
        /// </summary>
        public void RaiseStateChangedEvent(Dictionary<string, object> ps)
        {
            var x = StateChanged;
            if (x != null)
            {
                var evargs = new MediaPlayerStateChangedEventArgs(ps);
                try
                {
                    lock (_lock)
                    {
                        x(this, evargs);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteException("state changed exception: ", e);
                }
            }
        }

        [CrpcMember] public event CrpcEventHandler<MediaPlayerStatusMsgEventArgs> StatusMsgChanged;
        /// <summary>
        /// Sends the given text as a status message with fixed captions, number and text lines.
        /// Handler exceptions are swallowed without logging.
        /// </summary>
        public void RaiseStatusMsgEvent(string text)
        {
            var x = StatusMsgChanged;
            if (x != null)
            {
                var text_lines = new string[] { "We", "Are", "The", "Champions" };
                var evargs = new MediaPlayerStatusMsgEventArgs(text, 3, "User Input Required",
                                                               "Initial User Input", true, text_lines, false);
                try
                {
                    lock (_lock)
                    {
                        x(this, evargs);
                    }
                }
                catch { }
            }
        }

        [CrpcMember] public event CrpcEventHandler<MediaPlayerBusyEventArgs> BusyChanged;
        /// <summary>
        /// Passes the busy flag and timeout straight to subscribers under the shared lock. Failures
        /// are swallowed.
        /// </summary>
        public void RaiseBusyEvent(bool busy, int timeout)
        {
            var xev = BusyChanged;
            if (xev != null)
            {
                var evargs = new MediaPlayerBusyEventArgs(busy, timeout);
                try
                {
                    lock (_lock)
                    {
                        xev(this, evargs);
                    }
                }
                catch { }
            }
        }

        [CrpcMember]
        public event CrpcEventHandler<MediaPlayerStateChangedByBrowseContextEventArgs> StateChangedByBrowseContext;
        /// <summary>
        /// Passes the given instance number to subscribers under the shared lock. Failures are
        /// swallowed.
        /// </summary>
        public void RaiseStateChangeByBrowseEvent(int instance)
        {
            var xev = StateChangedByBrowseContext;
            if (xev != null)
            {
                var evargs = new MediaPlayerStateChangedByBrowseContextEventArgs(instance);
                try
                {
                    lock (_lock)
                    {
                        xev(this, evargs);
                    }
                }
                catch { }
            }
        }

        #endregion events

        #endregion IMediaPlayer

        /// <summary>
        /// Every helper prefixes the message with a fixed component tag and _name. The overloads
        /// that take args run String.Format, so literal braces in s must be doubled there.
        /// </summary>
        private void WriteDebug(string s) { Debug.WriteDebug("[crestron/mediaplayer] [" + _name + "] " + s); }
        private void WriteDebug(string s, params object[] args) { Debug.WriteDebug("[crestron/mediaplayer] [" + _name + "] " + String.Format(s, args)); }
        private void WriteTrace(string s) { Debug.WriteTrace("[crestron/mediaplayer] [" + _name + "] " + s); }
        private void WriteTrace(string s, params object[] args) { Debug.WriteTrace("[crestron/mediaplayer] [" + _name + "] " + String.Format(s, args)); }
        private void WriteWarning(string s) { Debug.WriteWarning("[crestron/mediaplayer] [" + _name + "] " + s); }
        private void WriteWarning(string s, params object[] args) { Debug.WriteWarning("[crestron/mediaplayer] [" + _name + "] " + String.Format(s, args)); }
        private void WriteInfo(string s) { Debug.WriteInfo("[crestron/mediaplayer] [" + _name + "] " + s); }
        private void WriteInfo(string s, params object[] args) { Debug.WriteInfo("[crestron/mediaplayer] [" + _name + "] " + String.Format(s, args)); }
    }
}
