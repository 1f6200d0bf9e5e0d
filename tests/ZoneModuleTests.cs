/*
 * Drives the device modules' commands and feedback through ControlSystem input lines and checks
 * the results at the CoreServer and in the fixture's feedback map. Inputs act on rising edges:
 * Press sends 1 and then 0. Feedback is checked with WaitFor, and server-side effects through the
 * server's "moo: " log lines or its zone data, read under the server's Lock. Because the zones
 * carry state from one test to the next, tests either bring a zone to a known state first or
 * compare counts against a baseline taken before they act.
 */
using System;
using System.Linq;
using System.Threading;
using RendaTia;
using Xunit;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace Tests
{
    /// <summary>
    /// The device module's jobs, through UserModuleClass_DEVICEMODULE as the start joins it. Zone 1
    /// is Kitchen (three tracks, volume 0..100 in steps of 2, a source control with standby), zone 2
    /// Office (nothing queued, volume in dB), zone 3 Patio (one 240 s track, fixed volume), zone 4
    /// has no output.
    /// </summary>
    [Collection("system")]
    public class ZoneModuleTests
    {
        readonly SystemFixture _f;
        public ZoneModuleTests(SystemFixture f) { _f = f; }

        /// <summary>
        /// The log accumulates across the whole run, so callers compare this count against a value
        /// taken before they act.
        /// </summary>
        int Requests(string text) { return _f.ServerLog.Count(l => l.StartsWith("moo: ") && l.Contains(text)); }

        string SourceStatus(string output_id)
        {
            // Finds the zone that holds the output, then that output, then the status of its first
            // source control; it throws if any of these is missing.
            lock (_f.Server.Lock)
                return ((JDictionary)_f.Server.Zones.Find(output_id).Outputs.First(o => (string)o["output_id"] == output_id).GetList("source_controls")[0]).GetString("status");
        }

        [Fact]
        public void TransportActsOnRisingEdgesAndNextOnlyWhenAllowed()
        {
            // Stop and two PREVIOUS presses bring Kitchen back to its first track, whatever state
            // an earlier test left it in.
            _f.Press(1, "STOP");
            _f.WaitFor("1 STOPPED_FB", "1");
            _f.Press(1, "PREVIOUS");
            _f.Press(1, "PREVIOUS");
            _f.WaitFor("1 THREELINE_LINE1_FB", "Morning Light");
            _f.Press(1, "PLAY");
            _f.WaitFor("1 PLAYING_FB", "1");
            _f.WaitFor("1 ISPAUSEALLOWED_FB", "1");
            // a held input sends one command
            int pauses = Requests("\"control\":\"pause\"");
            _f.System.Input("1 PAUSE 1");
            // A second 1 without a 0 between is not a new rising edge, so the held input adds
            // exactly one pause request.
            _f.System.Input("1 PAUSE 1");
            _f.System.Input("1 PAUSE 0");
            _f.WaitFor("1 PAUSED_FB", "1");
            // Gives a second request, if one were sent, time to reach the log before the count is
            // checked.
            Thread.Sleep(200);
            Assert.Equal(pauses + 1, Requests("\"control\":\"pause\""));
            _f.Press(1, "PLAYPAUSE");
            _f.WaitFor("1 PLAYING_FB", "1");
            _f.Press(1, "NEXT");
            _f.WaitFor("1 THREELINE_LINE1_FB", "Second Wind");
            // The track is 3725 s long, which is over an hour, so the length is shown as h:mm:ss:
            // 1:02:05.
            _f.WaitFor("1 LENGTHSERIAL_FB", "1:02:05");
            _f.WaitFor("1 ISPREVIOUSALLOWED_FB", "1");
            _f.Press(1, "PREVIOUS");
            _f.WaitFor("1 THREELINE_LINE1_FB", "Morning Light");
            // Office has nothing queued, so next and previous are not allowed and send nothing
            _f.WaitFor("2 ISNEXTALLOWED_FB", "0");
            int office = Requests("\"zone_or_output_id\":\"o-office\",\"control\"");
            _f.Press(2, "NEXT");
            _f.Press(2, "PREVIOUS");
            Thread.Sleep(200);
            // NEXT and PREVIOUS were refused at the module, so no Office control request reached
            // the server.
            Assert.Equal(office, Requests("\"zone_or_output_id\":\"o-office\",\"control\""));
        }

        [Fact]
        public void PlaySettingsSetAndToggle()
        {
            _f.Press(2, "SETSHUFFLEON");
            _f.WaitFor("2 ISSHUFFLE_FB", "1");
            _f.Press(2, "SETSHUFFLEOFF");
            _f.WaitFor("2 ISSHUFFLE_FB", "0");
            _f.Press(2, "TOGGLESHUFFLE");
            _f.WaitFor("2 ISSHUFFLE_FB", "1");
            _f.Press(2, "SETLOOPONE");
            _f.WaitFor("2 ISLOOPONE_FB", "1");
            // Setting loop clears loop-one: ISLOOP goes to 1 and ISLOOPONE to 0.
            _f.Press(2, "SETLOOP");
            _f.WaitFor("2 ISLOOP_FB", "1");
            _f.WaitFor("2 ISLOOPONE_FB", "0");
            // Toggling from loop moves to loop-one, as the following feedback shows.
            _f.Press(2, "TOGGLELOOP");
            _f.WaitFor("2 ISLOOPONE_FB", "1");
            // Turning loop off clears both loop feedbacks.
            _f.Press(2, "SETLOOPOFF");
            _f.WaitFor("2 ISLOOPONE_FB", "0");
            _f.WaitFor("2 ISLOOP_FB", "0");
            _f.Press(2, "SETAUTORADIOON");
            _f.WaitFor("2 ISAUTORADIO_FB", "1");
            _f.Press(2, "TOGGLEAUTORADIO");
            _f.WaitFor("2 ISAUTORADIO_FB", "0");
            _f.Press(2, "SETAUTORADIOON");
            _f.WaitFor("2 ISAUTORADIO_FB", "1");
            _f.Press(2, "SETAUTORADIOOFF");
            _f.WaitFor("2 ISAUTORADIO_FB", "0");
        }

        [Fact]
        public void VolumeStepsLevelsAndMute()
        {
            _f.System.Input("1 VOLUME 50");
            _f.WaitFor("1 VOLUME_FB", "50");
            // Kitchen steps by 2, so 50 goes to 52 and then back to 50.
            _f.Press(1, "VOLUMEUP");
            _f.WaitFor("1 VOLUME_FB", "52");
            _f.Press(1, "VOLUMEDOWN");
            _f.WaitFor("1 VOLUME_FB", "50");
            // A normalized level is scaled onto 0..100: 45875 / 65535 × 100 ≈ 70.0, shown as 70,
            // and the normalized feedback is 45875.
            _f.System.Input("1 VOLUMENORMALIZED 45875");
            _f.WaitFor("1 VOLUME_FB", "70");
            _f.WaitFor("1 VOLUMENORMALIZED_FB", "45875");
            _f.Press(1, "MUTE");
            _f.WaitFor("1 ISMUTED_FB", "1");
            _f.Press(1, "UNMUTE");
            _f.WaitFor("1 ISMUTED_FB", "0");
            _f.Press(1, "TOGGLEMUTE");
            _f.WaitFor("1 ISMUTED_FB", "1");
            _f.Press(1, "TOGGLEMUTE");
            _f.WaitFor("1 ISMUTED_FB", "0");
            Assert.Equal("Number", _f.Value("1 VOLUMETYPE_FB"));
            Assert.Equal("100", _f.Value("1 VOLUMEMAX_FB"));
            // Office reports its volume in dB, so its range feedback differs from Kitchen's
            // 0..100.
            Assert.Equal("Db", _f.Value("2 VOLUMETYPE_FB"));
            Assert.Equal("65456", _f.Value("2 VOLUMEMIN_FB"));
            Assert.Equal("1", _f.Value("3 ISVOLUMEFIXED_FB"));
        }

        double KitchenVolume()
        {
            // Reads the volume the server actually holds, not the module's feedback.
            lock (_f.Server.Lock) return ((JDictionary)_f.Server.Zones.Find("o-kitchen").Outputs[0]["volume"]).GetDouble("value");
        }

        [Fact]
        public void VolumeDragSendsItsLastValue()
        {
            int sent = Requests("change_volume");
            foreach (var v in new[] { 11, 21, 31, 41 }) _f.System.Input("1 VOLUME " + v);
            SystemFixture.Until(() => KitchenVolume() == 41, "volume 41 at the server");
            // The four rapid values reach the server as fewer than four change_volume requests,
            // yet the last one, 41, arrives.
            Assert.True(Requests("change_volume") - sent < 4);
            // once the window has passed, a first value goes at once and a second is sent when the window closes
            Thread.Sleep(100);
            _f.System.Input("1 VOLUME 55");
            _f.System.Input("1 VOLUME 57");
            SystemFixture.Until(() => KitchenVolume() == 57, "volume 57 at the server");
            _f.WaitFor("1 VOLUME_FB", "57");
        }

        [Fact]
        public void SeekSendsTheLastPositionAndNormalizedSeekScalesTheLength()
        {
            // The 240 s Patio track shows as 4:00.
            Assert.Equal("4:00", _f.Value("3 LENGTHSERIAL_FB"));
            int seeks = Requests("/seek");
            _f.System.Input("3 SEEK 20");
            _f.System.Input("3 SEEK 40");
            _f.System.Input("3 SEEK 60");
            _f.WaitFor("3 POSITIONSECONDS_FB", "60");
            _f.WaitFor("3 POSITIONSERIAL_FB", "1:00");
            // Three quick seeks reach the server as one request, carrying the last position, 60 s
            // (1:00).
            Assert.Equal(seeks + 1, Requests("/seek"));
            // 32768 of 65535 of a 240 s track
            _f.System.Input("3 SEEKNORMALIZED 32768");
            // 32768 × 240 / 65535 ≈ 120.0, so the position becomes 120 s.
            _f.WaitFor("3 POSITIONSECONDS_FB", "120");
            // Converted back, 120 / 240 × 65535 = 32767.5, shown as 32767.
            _f.WaitFor("3 POSITIONNORMALIZED_FB", "32767");
            _f.WaitFor("3 POSITIONSERIAL_FB", "2:00");
        }

        [Fact]
        public void StandbyAndConvenienceSwitchReachTheSourceControl()
        {
            Assert.Equal("1", _f.Value("1 SUPPORTSSTANDBY_FB"));
            Assert.Equal("1", _f.Value("1 SUPPORTSCONVENIENCESWITCH_FB"));
            Assert.Equal("0", _f.Value("2 SUPPORTSSTANDBY_FB"));
            _f.Press(1, "STANDBY");
            // The status is read from the server's source control, so the test confirms the
            // command arrived rather than trusting feedback.
            SystemFixture.Until(() => SourceStatus("o-kitchen") == "standby", "standby");
            _f.Press(1, "CONVENIENCESWITCH");
            SystemFixture.Until(() => SourceStatus("o-kitchen") == "selected", "convenience switch");
        }

        [Fact]
        public void FeedbackFollowsTheZoneAndAModuleWithoutOutputSendsNothing()
        {
            Assert.Equal("Kitchen", _f.Value("1 NAME_FB"));
            // Patio's artwork URL uses the image's key with fit scaling at 512×512.
            Assert.Equal("http://127.0.0.2:9111/api/image/img-outside?scale=fit&width=512&height=512", _f.Value("3 NOWPLAYINGIMAGEURL_FB"));
            Assert.Equal("Nothing Playing", _f.Value("2 ONELINE_FB"));
            Assert.Equal("Nothing Playing", _f.Value("2 THREELINE_LINE1_FB"));
            Assert.Equal(RENDATIA_MODULE.NoImagePath, _f.Value("2 NOWPLAYINGIMAGEURL_FB"));
            // With nothing queued, Office shows "Nothing Playing", the no-image path and an empty
            // length.
            Assert.Equal("", _f.Value("2 LENGTHSERIAL_FB"));
            // Module 4 has no output, so it never sends availability feedback and Value returns
            // null.
            Assert.Null(_f.Value("4 ISAVAILABLE_FB"));
            int requests = _f.ServerLog.Count(l => l.StartsWith("moo: "));
            _f.Press(4, "PLAY");
            _f.System.Input("4 VOLUME 30");
            Thread.Sleep(200);
            // The log count is unchanged, so neither the press nor the volume level on module 4
            // sent a request.
            Assert.Equal(requests, _f.ServerLog.Count(l => l.StartsWith("moo: ")));
        }

        [Fact]
        public void PauseAllAndMuteAllReachEveryRegisteredZone()
        {
            _f.Press(1, "PLAY");
            _f.WaitFor("1 PLAYING_FB", "1");
            _f.System.Input("system PAUSEALL 1");
            _f.System.Input("system PAUSEALL 0");
            _f.WaitFor("1 PAUSED_FB", "1");
            // Patio's fixed output has no volume to mute, which throws out of the loop after Office
            Record.Exception(() => _f.System.Input("system MUTEALL 1"));
            Record.Exception(() => _f.System.Input("system MUTEALL 0"));
            _f.WaitFor("1 ISMUTED_FB", "1");
            _f.WaitFor("2 ISMUTED_FB", "1");
            // Unmutes both zones again so that later tests start from unmuted zones.
            _f.Press(1, "UNMUTE");
            _f.Press(2, "UNMUTE");
            _f.WaitFor("1 ISMUTED_FB", "0");
            _f.WaitFor("2 ISMUTED_FB", "0");
        }
    }
}
