/*
 * Turns a parsed JSON dictionary into a result page, reading items, offset and list once in the
 * constructor.
 */
namespace Zalsabex.Api
{
    using Zalsabex.JSONExtensions;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;

    public sealed class LoadResult
    {
        public LoadResult(JDictionary jd)
        {
            // Entries that are not a JDictionary reach BrowseItem as null, since the as cast
            // yields null.
            this.Items = (from x in jd.GetListOrEmpty("items") select new BrowseItem(x as JDictionary)).ToList<BrowseItem>();
            this.Offset = jd.GetInt("offset");
            this.List = new BrowseList(jd.GetObject("list") as JDictionary);
        }

        public IList<BrowseItem> Items { get; set; }

        public int Offset { get; set; }

        public BrowseList List { get; set; }
    }
}
