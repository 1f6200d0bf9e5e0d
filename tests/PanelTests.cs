/*
 * Drives the panel through the device module by writing "<zone> CRPC <json>" inputs and reading
 * "<zone> CRPC_FB = <json>" lines from _f.Lines. Crpc numbers each request from a static counter
 * and waits for the reply line with that id. Events and WaitEvent read the notifications on the
 * same output, counting only lines after a mark taken before the action, so that an older event
 * cannot satisfy a newer wait. Holding the server lock delays answers, which lets a test put
 * requests in flight together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The panel's jobs over CRPC, through the device module's CRPC input and CRPC_FB output.
    /// </summary>
    [Collection("system")]
    public class PanelTests
    {
        readonly SystemFixture _f;
        static int _id;
        public PanelTests(SystemFixture f) { _f = f; }

        /// <summary>Sends a request and gives the reply's result (or error).</summary>
        JsonElement Crpc(int zone, string method, params object[] ps)
        {
            // _id is static, and xUnit builds a new instance for every test. Interlocked.Increment
            // therefore keeps ids unique across all the tests in the class.
            int id = Interlocked.Increment(ref _id);
            _f.System.Input(zone + " CRPC " + JsonSerializer.Serialize(new Dictionary<string, object> { { "id", id }, { "method", method }, { "params", ps } }));
            // The prefix ends in a comma after the id, so a wait for id 1 does not match the reply
            // to id 12: "{\"id\":1," is not a prefix of "{\"id\":12,".
            string prefix = zone + " CRPC_FB = {\"id\":" + id + ",", line = null;
            SystemFixture.Until(() => (line = _f.Lines.FirstOrDefault(l => l.StartsWith(prefix))) != null, "reply to " + method);
            // The JSON starts at the first '{', after the "<zone> CRPC_FB = " text.
            var reply = JsonDocument.Parse(line.Substring(line.IndexOf('{'))).RootElement;
            // Gives "result" when present and "error" otherwise. Tests recognise errors by their
            // element being a string, as with NoSuchMember.
            return reply.TryGetProperty("result", out var result) ? result : reply.GetProperty("error");
        }

        /// <summary>The params of each event of that name on CRPC_FB after the first `since` lines.</summary>
        List<JsonElement> Events(int zone, string method, int since)
        {
            // Skips the first `since` lines, then keeps the lines for that zone whose text
            // contains the method name.
            return _f.Lines.Skip(since).Where(l => l.StartsWith(zone + " CRPC_FB = ") && l.Contains("\"method\":\"" + method + "\""))
                .Select(l => JsonDocument.Parse(l.Substring(l.IndexOf('{'))).RootElement.GetProperty("params")).ToList();
        }

        JsonElement WaitEvent(int zone, string method, int since, System.Func<JsonElement, bool> match)
        {
            JsonElement found = default;
            // found is set inside the predicate, so when Any stops on a match, found holds that
            // matching event.
            SystemFixture.Until(() => Events(zone, method, since).Any(e => match(found = e)), method);
            return found;
        }

        /// <summary>
        /// A JSON string is compared by its value and other kinds by their text, so a number 3
        /// matches "3". A boolean's text can differ in case, which is why the BusyChanged checks
        /// accept both "False" and "false".
        /// </summary>
        static bool Has(JsonElement e, string name, string value) { return e.TryGetProperty(name, out var v) && v.ToString() == value; }

        [Fact]
        public void MediaPlayerReportsStateAndActsOnTheZone()
        {
            int mark = _f.Lines.Count;
            Assert.True(Crpc(1, "roonmedia:1.Pause").GetBoolean());
            WaitEvent(1, "roonmedia:1.StateChanged", 0, e => Has(e, "PlayerState", "paused"));
            mark = _f.Lines.Count;
            Assert.True(Crpc(1, "roonmedia:1.Play").GetBoolean());
            WaitEvent(1, "roonmedia:1.StateChanged", mark, e => Has(e, "PlayerState", "playing"));
            // Any "Zalsabex: " prefix is removed, so the check passes with or without it.
            Assert.Equal("Kitchen Speakers", Crpc(1, "roonmedia:1.PlayerName").GetString().Replace("Zalsabex: ", ""));
            mark = _f.Lines.Count;
            Crpc(1, "roonmedia:1.Stop");
            WaitEvent(1, "roonmedia:1.StateChanged", mark, e => Has(e, "PlayerState", "stopped"));
            mark = _f.Lines.Count;
            Crpc(1, "roonmedia:1.NextTrack");
            WaitEvent(1, "roonmedia:1.StateChanged", mark, e => Has(e, "Title", "Second Wind"));
            mark = _f.Lines.Count;
            Crpc(1, "roonmedia:1.PreviousTrack");
            WaitEvent(1, "roonmedia:1.StateChanged", mark, e => Has(e, "Title", "Morning Light"));
            Assert.Equal("The Harbour Lines", Crpc(1, "roonmedia:1.Artist").GetString());
            Assert.Equal("Tidewater", Crpc(1, "roonmedia:1.Album").GetString());
            var shuffle = Crpc(1, "roonmedia:1.ShuffleState").GetInt32();
            Crpc(1, "roonmedia:1.Shuffle");
            // 1 - shuffle flips the state that was read first: 0 expects "1", and 1 expects "0".
            WaitEvent(1, "roonmedia:1.StateChanged", mark, e => Has(e, "ShuffleState", (1 - shuffle).ToString()));
            Crpc(1, "roonmedia:1.Repeat");
            // Any RepeatState value is accepted; the check is only that the event carries one.
            WaitEvent(1, "roonmedia:1.StateChanged", mark, e => e.TryGetProperty("RepeatState", out _));
            // Patio's track allows seeking: Ffwd and Rewind move 5 s
            _f.System.Input("3 SEEK 100");
            // The seek is confirmed at 100 first, so that the 105 after Ffwd and the 100 after
            // Rewind each show one 5-second step.
            _f.WaitFor("3 POSITIONSECONDS_FB", "100");
            Crpc(3, "roonmedia:3.Ffwd");
            _f.WaitFor("3 POSITIONSECONDS_FB", "105");
            Crpc(3, "roonmedia:3.Rewind");
            _f.WaitFor("3 POSITIONSECONDS_FB", "100");
            // no output
            Assert.False(Crpc(4, "roonmedia:4.Play").GetBoolean());
            // An unknown member, or an unknown object name, answers with an error string rather
            // than a result.
            Assert.Equal(JsonValueKind.String, Crpc(1, "roonmedia:1.NoSuchMember").ValueKind);
            Assert.Equal(JsonValueKind.String, Crpc(1, "nothing.Play").ValueKind);
        }

        [Fact]
        public void ActionListIsSortedAndOffersPauseWhenNeitherPlayNorPauseIsAllowed()
        {
            // The server's kitchen zone is set to "loading" under its lock. The shuffle press is
            // there to make a StateChanged after mark carry StreamState "Loading".
            lock (_f.Server.Lock) _f.Server.Zones.Find("o-kitchen").State = "loading";
            int mark = _f.Lines.Count;
            _f.Press(1, "SETSHUFFLEOFF");
            var state = WaitEvent(1, "roonmedia:1.StateChanged", mark, e => Has(e, "StreamState", "Loading"));
            var actions = Crpc(1, "roonmedia:1.ActionsAvailable").EnumerateArray().Select(x => x.GetString()).ToList();
            // Ordinal order compares by character code, so for example "Next" comes before
            // "Pause", which comes before "Previous".
            Assert.Equal(actions.OrderBy(x => x, System.StringComparer.Ordinal), actions);
            Assert.Contains("Pause", actions);
            Assert.DoesNotContain("Play", actions);
            Crpc(1, "roonmedia:1.Pause");
            // PAUSED_FB reaching 1 shows that the offered Pause took effect even while the zone
            // was loading.
            _f.WaitFor("1 PAUSED_FB", "1");
        }

        /// <summary>
        /// Asks twice with the same uuid and requires the same instanceName, so a uuid always maps
        /// to one menu. Each test uses its own uuid, which keeps their menus apart.
        /// </summary>
        string Menu(int zone, string uuid)
        {
            var name = Crpc(zone, "roonmedia:" + zone + ".GetMenu", uuid).GetProperty("instanceName").GetString();
            Assert.Equal(name, Crpc(zone, "roonmedia:" + zone + ".GetMenu", uuid).GetProperty("instanceName").GetString());
            return name;
        }

        [Fact]
        public void BrowseMenuWalksTheTree()
        {
            var menu = Menu(2, "walk");
            int mark = _f.Lines.Count;
            Assert.True(Crpc(2, menu + ".Reset").GetBoolean());
            WaitEvent(2, menu + ".StateChanged", mark, e => Has(e, "Level", "1") && Has(e, "ItemCnt", "3") && Has(e, "Title", "Explore"));
            WaitEvent(2, menu + ".ListChanged", mark, e => Has(e, "count", "3"));
            WaitEvent(2, menu + ".BusyChanged", mark, e => Has(e, "on", "False") || Has(e, "on", "false"));
            // GetData takes a 1-based start and a count. Asking for 500 from item 1 returns all
            // three items, and (2, 2) below returns items 2 and 3: Search and Radio.
            var items = Crpc(2, menu + ".GetData", 1, 500).EnumerateArray().Select(x => x.GetProperty("L1").GetString()).ToList();
            Assert.Equal(new[] { "Library", "Search", "Radio" }, items);
            // Waits until the server log shows a load with count 100 before reading again.
            _f.WaitForLog("\"count\":100");
            Assert.Equal(new[] { "Search", "Radio" }, Crpc(2, menu + ".GetData", 2, 2).EnumerateArray().Select(x => x.GetProperty("L1").GetString()));

            mark = _f.Lines.Count;
            Crpc(2, menu + ".Select", 1);
            WaitEvent(2, menu + ".StateChanged", mark, e => Has(e, "Level", "2") && Has(e, "Title", "Library"));
            Assert.Equal(2, Crpc(2, menu + ".ItemCnt").GetInt32());
            Assert.Equal("Library", Crpc(2, menu + ".Title").GetString());
            // Items must be loaded before Select can act on them; a Select on a list never loaded
            // does nothing, as the next test shows.
            Crpc(2, menu + ".GetData", 1, 10);
            Crpc(2, menu + ".Select", 1);
            SystemFixture.Until(() => Crpc(2, menu + ".Level").GetInt32() == 3, "level 3");
            Crpc(2, menu + ".Back");
            SystemFixture.Until(() => Crpc(2, menu + ".Level").GetInt32() == 2, "back to level 2");
            Crpc(2, menu + ".BackToTop");
            SystemFixture.Until(() => Crpc(2, menu + ".Level").GetInt32() == 1, "back to the top");

            // the message item shows its message; the search item shows its prompt, answered once
            Crpc(2, menu + ".GetData", 1, 10);
            mark = _f.Lines.Count;
            // Item 3, Radio, answers with a message. Item 2, Search, below answers with a prompt.
            Crpc(2, menu + ".Select", 3);
            WaitEvent(2, menu + ".StatusMsgMenuChanged", mark, e => Has(e, "text", "No radio stations are set up"));
            mark = _f.Lines.Count;
            Crpc(2, menu + ".Select", 2);
            WaitEvent(2, menu + ".StatusMsgMenuChanged", mark, e => Has(e, "text", "Search for"));
            int browses = _f.ServerLog.Count(l => l.Contains("\"input\":\"out\""));
            // The same response is sent twice, yet the server log may grow by only one search for
            // "out". The prompt is answered once and the second response is ignored.
            Crpc(2, menu + ".StatusMsgResponseMenu", 0, "out", false);
            Crpc(2, menu + ".StatusMsgResponseMenu", 0, "out", false);
            WaitEvent(2, menu + ".StateChanged", mark, e => Has(e, "Title", "Results for out") && Has(e, "ItemCnt", "2"));
            Assert.Equal(browses + 1, _f.ServerLog.Count(l => l.Contains("\"input\":\"out\"")));
        }

        [Fact]
        public void SelectOfAnItemNeverLoadedDoesNothingAndAStaleResultIsDropped()
        {
            var menu = Menu(2, "stale");
            int mark = _f.Lines.Count;
            Crpc(2, menu + ".Reset");
            WaitEvent(2, menu + ".ListChanged", mark, e => true);
            // Counts the browse requests so far; a Select on a list that was never loaded must add
            // none.
            int browses = _f.ServerLog.Count(l => l.Contains("/browse"));
            Assert.True(Crpc(2, menu + ".Select", 1).GetBoolean());
            // Waits 200 ms so that any request the Select might send has time to appear in the
            // log.
            Thread.Sleep(200);
            Assert.Equal(browses, _f.ServerLog.Count(l => l.Contains("/browse")));

            Crpc(2, menu + ".GetData", 1, 10);
            mark = _f.Lines.Count;
            // both requests are out before the server answers either
            lock (_f.Server.Lock)
            {
                Crpc(2, menu + ".Select", 1);
                Crpc(2, menu + ".BackToTop");
            }
            // The wait for busy to end, plus the extra 200 ms, lets the late Select result arrive
            // before the StateChanged events are counted.
            WaitEvent(2, menu + ".BusyChanged", mark, e => Has(e, "on", "False") || Has(e, "on", "false"));
            Thread.Sleep(200);
            var states = Events(2, menu + ".StateChanged", mark);
            // Exactly one StateChanged, at level 1, shows that the Select answer arriving after
            // BackToTop was dropped.
            Assert.Single(states);
            Assert.True(Has(states[0], "Level", "1"));
        }
    }
}
