// Stand-in for the music server: the zones' state and the transport requests that change it.
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace ZalsabexCore
{
    public class Zone
    {
        public string Id;
        public string Name;
        public string State;
        public int Position;
        public int Index;
        public JList Queue;
        public JDictionary Settings;
        public List<JDictionary> Outputs;
    }

    /// <summary>What one request changed, for the Changed message to subscribers.</summary>
    public class Changes
    {
        public readonly List<Zone> Added = new List<Zone>();
        public readonly List<Zone> Changed = new List<Zone>();
        public readonly List<string> Removed = new List<string>();
        public bool Empty { get { return Added.Count + Changed.Count + Removed.Count == 0; } }
    }

    public class Zones
    {
        public readonly List<Zone> All;
        /// <summary>The zone each output starts in, which it goes back to when ungrouped.</summary>
        readonly Dictionary<string, Zone> _home;

        public Zones(JList zones)
        {
            All = zones.Cast<JDictionary>().Select(z => new Zone {
                Id = z.GetString("zone_id"), Name = z.GetString("display_name"), State = z.GetString("state"),
                Position = z.GetOptInt("seek_position") ?? 0, Queue = z.GetList("queue"), Settings = z.GetJDictionary("settings"),
                Outputs = z.GetList("outputs").Cast<JDictionary>().ToList() }).ToList();
            _home = All.SelectMany(z => z.Outputs.Select(o => new KeyValuePair<string, Zone>(o.GetString("output_id"), z))).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public Zone Find(string zone_or_output_id)
        {
            return All.FirstOrDefault(z => z.Id == zone_or_output_id || z.Outputs.Any(o => o.GetString("output_id") == zone_or_output_id));
        }

        JDictionary Output(string output_id, out Zone zone)
        {
            zone = Find(output_id);
            return zone == null ? null : zone.Outputs.FirstOrDefault(o => o.GetString("output_id") == output_id);
        }

        public static JDictionary Track(Zone z) { return z.Queue.Count == 0 ? null : (JDictionary)z.Queue[z.Index]; }

        public JDictionary ToJson(Zone z)
        {
            var track = Track(z);
            var loop = z.Settings.GetString("loop");
            var jd = new JDictionary {
                { "zone_id", z.Id }, { "display_name", z.Name }, { "state", z.State }, { "settings", z.Settings },
                { "outputs", new JList(z.Outputs.Select(o => (object)new JDictionary(o) {
                    { "zone_id", z.Id }, { "can_group_with_output_ids", new JList(All.SelectMany(x => x.Outputs).Select(x => x["output_id"])) } })) },
                { "is_play_allowed", track != null && z.State != "playing" && z.State != "loading" },
                { "is_pause_allowed", track != null && z.State == "playing" },
                { "is_seek_allowed", track != null },
                { "is_previous_allowed", track != null },
                { "is_next_allowed", track != null && (z.Index + 1 < z.Queue.Count || loop == "loop") } };
            if (track != null)
                jd["now_playing"] = new JDictionary {
                    { "seek_position", z.Position }, { "length", track.GetInt("length") }, { "image_key", track.GetOptString("image_key") },
                    { "one_line", new JDictionary("line1", track.GetString("title") + " - " + track.GetString("artist")) },
                    { "two_line", new JDictionary("line1", track.GetString("title"), "line2", track.GetString("artist")) },
                    { "three_line", new JDictionary("line1", track.GetString("title"), "line2", track.GetString("album"), "line3", track.GetString("artist")) } };
            return jd;
        }

        /// <summary>Applies one transport request; gives the reply's name, and its body in result.</summary>
        public string Apply(string method, JDictionary body, Changes changes, ref JDictionary result)
        {
            Zone zone;
            JDictionary output;
            switch (method)
            {
                case "control":
                    zone = Find(body.GetString("zone_or_output_id"));
                    if (zone == null) return "InvalidRequest";
                    Control(zone, body.GetString("control"));
                    break;
                case "seek":
                    zone = Find(body.GetString("zone_or_output_id"));
                    if (zone == null || Track(zone) == null) return "InvalidRequest";
                    var to = body.GetInt("seconds") + (body.GetString("how") == "relative" ? zone.Position : 0);
                    zone.Position = Math.Max(0, Math.Min(Track(zone).GetInt("length"), to));
                    break;
                case "change_settings":
                    zone = Find(body.GetString("zone_or_output_id"));
                    if (zone == null) return "InvalidRequest";
                    foreach (var key in new[] { "shuffle", "auto_radio" })
                        if (body.ContainsKey(key)) zone.Settings[key] = body.GetBool(key);
                    var loop = body.GetOptString("loop");
                    if (loop == "next")
                        loop = new Dictionary<string, string> { { "disabled", "loop" }, { "loop", "loop_one" }, { "loop_one", "disabled" } }[zone.Settings.GetString("loop")];
                    if (loop != null) zone.Settings["loop"] = loop;
                    break;
                case "change_volume":
                case "mute":
                    output = Output(body.GetString("output_id"), out zone);
                    var volume = output == null ? null : output.GetOptObject("volume") as JDictionary;
                    if (volume == null) return "InvalidRequest";
                    if (method == "mute")
                        volume["is_muted"] = body.GetString("how") == "toggle" ? !volume.GetBool("is_muted") : body.GetString("how") == "mute";
                    else
                    {
                        var how = body.GetString("how");
                        var value = body.GetDouble("value") * (how == "relative_step" ? volume.GetDouble("step") : 1) + (how == "absolute" ? 0 : volume.GetDouble("value"));
                        volume["value"] = Math.Max(volume.GetDouble("min"), Math.Min(volume.GetDouble("max"), value));
                    }
                    break;
                case "mute_all":
                    foreach (var z in All)
                        foreach (var o in z.Outputs.Where(o => o.GetOptObject("volume") != null))
                        {
                            ((JDictionary)o["volume"])["is_muted"] = body.GetString("how") == "mute";
                            changes.Changed.Add(z);
                        }
                    return "Success";
                case "pause_all":
                    foreach (var z in All.Where(z => z.State == "playing"))
                    {
                        z.State = "paused";
                        changes.Changed.Add(z);
                    }
                    return "Success";
                case "group_outputs":
                case "ungroup_outputs":
                    var ids = body.GetStringList("output_ids");
                    if (ids.Count == 0 || ids.Any(id => Output(id, out zone) == null)) return "InvalidRequest";
                    if (method == "group_outputs") Group(ids, changes); else Ungroup(ids, changes);
                    return "Success";
                case "transfer_zone":
                    var from = Find(body.GetString("from_zone_or_output_id"));
                    zone = Find(body.GetString("to_zone_or_output_id"));
                    if (from == null || zone == null) return "InvalidRequest";
                    zone.Queue = from.Queue; zone.Index = from.Index; zone.Position = from.Position; zone.State = from.State;
                    from.Queue = new JList(); from.Index = 0; from.Position = 0; from.State = "stopped";
                    changes.Changed.Add(from);
                    break;
                case "standby":
                case "toggle_standby":
                case "convenience_switch":
                    output = Output(body.GetString("output_id"), out zone);
                    if (output == null) return "InvalidRequest";
                    var key_ = body.GetOptString("control_key");
                    var control = output.GetListOrEmpty("source_controls").Cast<JDictionary>()
                        .FirstOrDefault(c => key_ == null ? method == "convenience_switch" || c.GetBool("supports_standby") : c.GetString("control_key") == key_);
                    if (control == null)
                    {
                        if (method != "convenience_switch") return "NotSupported";
                        result = new JDictionary("reason", "output has no source control");
                        return "Failed";
                    }
                    if (method != "convenience_switch" && !control.GetBool("supports_standby")) return "NotSupported";
                    control["status"] = method == "standby" || (method == "toggle_standby" && control.GetString("status") != "standby") ? "standby" : "selected";
                    break;
                default:
                    return "InvalidRequest";
            }
            changes.Changed.Add(zone);
            return "Success";
        }

        void Control(Zone zone, string control)
        {
            if (Track(zone) == null) return;
            switch (control)
            {
                case "play": zone.State = "playing"; break;
                case "pause": zone.State = "paused"; break;
                case "playpause": zone.State = zone.State == "playing" ? "paused" : "playing"; break;
                case "stop": zone.State = "stopped"; zone.Position = 0; break;
                case "next":
                    zone.Index = (zone.Index + 1) % zone.Queue.Count;
                    zone.Position = 0;
                    break;
                case "previous":
                    if (zone.Position < 3) zone.Index = Math.Max(0, zone.Index - 1);
                    zone.Position = 0;
                    break;
            }
        }

        /// <summary>The outputs join the zone of the first; zones left without outputs go, until ungrouped.</summary>
        void Group(IList<string> ids, Changes changes)
        {
            Zone target;
            Output(ids[0], out target);
            foreach (var id in ids.Skip(1))
            {
                Zone from;
                var o = Output(id, out from);
                if (from == target) continue;
                from.Outputs.Remove(o);
                target.Outputs.Add(o);
                if (from.Outputs.Count == 0) { All.Remove(from); changes.Removed.Add(from.Id); }
                else changes.Changed.Add(from);
            }
            changes.Changed.Add(target);
        }

        /// <summary>Each output given goes back to the zone it started in, which comes back if it went.</summary>
        void Ungroup(IList<string> ids, Changes changes)
        {
            foreach (var id in ids)
            {
                Zone from, home = _home[id];
                var o = Output(id, out from);
                if (from == home) continue;
                from.Outputs.Remove(o);
                home.Outputs.Add(o);
                changes.Changed.Add(from);
                if (All.Contains(home)) changes.Changed.Add(home);
                else { All.Add(home); changes.Added.Add(home); }
            }
        }
    }
}
