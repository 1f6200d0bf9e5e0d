// Stand-in for the music server: the browse tree of browse.json, one place in it for each browse
// session (multi_session_key).
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.JSONExtensions;

namespace ZalsabexCore
{
    public class Browser
    {
        readonly JDictionary _root;
        readonly Zones _zones;
        readonly Dictionary<string, List<JDictionary>> _sessions = new Dictionary<string, List<JDictionary>>();

        public Browser(JDictionary root, Zones zones)
        {
            _root = root;
            _zones = zones;
        }

        List<JDictionary> Path(JDictionary body)
        {
            // Only multi_session_key picks the session here, and hierarchy is never read, so every
            // hierarchy shares one path through one tree; the real server keeps a separate browse
            // for each hierarchy.
            var key = body.GetOptString("multi_session_key") ?? "";
            List<JDictionary> path;
            if (!_sessions.TryGetValue(key, out path)) _sessions[key] = path = new List<JDictionary> { _root };
            return path;
        }

        static JDictionary ListJson(List<JDictionary> path)
        {
            var node = path[path.Count - 1];
            return new JDictionary { { "title", node.GetString("title") }, { "count", node.GetListOrEmpty("items").Count }, { "level", path.Count - 1 } };
        }

        /// <summary>
        /// Goes to the top, up some levels, or into an item: a list opens, a search with input
        /// opens its results, a message item answers its message, and a track plays in the zone.
        /// </summary>
        public JDictionary Browse(JDictionary body, Changes changes, out string name)
        {
            name = "Success";
            var path = Path(body);
            if (body.GetOptBool("pop_all") == true) path.RemoveRange(1, path.Count - 1);
            else if (body.GetOptInt("pop_levels") != null) path.RemoveRange(System.Math.Max(1, path.Count - body.GetInt("pop_levels")), System.Math.Min(path.Count - 1, body.GetInt("pop_levels")));
            else if (body.GetOptString("item_key") != null)
            {
                var item = path[path.Count - 1].GetListOrEmpty("items").Cast<JDictionary>().FirstOrDefault(x => x.GetOptString("item_key") == body.GetString("item_key"));
                if (item == null) { name = "InvalidItemKey"; return null; }
                var input = body.GetOptString("input");
                if (item.ContainsKey("input_prompt") && input != null)
                    path.Add(new JDictionary { { "title", "Results for " + input }, { "items", new JList(Leaves(_root).Where(x => x.GetString("title").ToLower().Contains(input.ToLower()))) } });
                else if (item.ContainsKey("items"))
                    path.Add(item);
                else if (item.ContainsKey("message"))
                    return new JDictionary { { "action", "message" }, { "message", item.GetString("message") }, { "is_error", false } };
                else if (item.ContainsKey("track"))
                {
                    var zone = _zones.Find(body.GetOptString("zone_or_output_id"));
                    if (zone == null) return new JDictionary { { "action", "message" }, { "message", "No zone to play in" }, { "is_error", true } };
                    zone.Queue = new JList { item["track"] };
                    zone.Index = zone.Position = 0;
                    zone.State = "playing";
                    changes.Changed.Add(zone);
                    return new JDictionary("action", "none");
                }
            }
            return new JDictionary { { "action", "list" }, { "list", ListJson(path) } };
        }

        static IEnumerable<JDictionary> Leaves(JDictionary node)
        {
            foreach (JDictionary x in node.GetListOrEmpty("items"))
            {
                if (x.ContainsKey("track")) yield return x;
                foreach (var y in Leaves(x)) yield return y;
            }
        }

        /// <summary>The items offset..offset+count of the session's current list.</summary>
        public JDictionary Load(JDictionary body, out string name)
        {
            name = "Success";
            var path = Path(body);
            int offset = body.GetInt("offset"), count = body.GetInt("count");
            var items = path[path.Count - 1].GetListOrEmpty("items").Cast<JDictionary>().Skip(offset).Take(count)
                .Select(x => (object)new JDictionary { { "title", x.GetString("title") }, { "subtitle", x.GetOptString("subtitle") }, { "item_key", x.GetOptString("item_key") } }
                    .AddValueIf(x.ContainsKey("input_prompt"), "input_prompt", x.GetOptObject("input_prompt")));
            return new JDictionary { { "items", new JList(items) }, { "offset", offset }, { "list", ListJson(path) } };
        }
    }
}
