/*
 * Turns the JSON dictionaries of a browse reply into typed objects. BrowseResult reads the top
 * level and, when the "item" or "list" keys are present, builds a BrowseItem or BrowseList from
 * the nested dictionary. A BrowseItem in turn builds a BrowsePrompt from "input_prompt". Nested
 * parts whose keys are absent stay null. CrestronService adds no members and passes its core and
 * service id to ServiceConsumerBase.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
    public sealed class BrowseResult
    {
        public BrowseAction Action { get; set; }
        public BrowseItem Item { get; set; }
        public BrowseList List { get; set; }
        public bool IsError { get; set; }
        public string Message { get; set; }

        public BrowseResult(JDictionary jd)
        {
            BrowseAction a;
            // If the action text does not parse, Action keeps the enum's default value instead of
            // failing.
            if (Utils.Enum_TryParse<BrowseAction>(jd.GetOptString("action"), true, out a)) Action = a;
            if (jd.ContainsKey("item"))
                Item = new BrowseItem(jd.GetObject("item") as JDictionary);
            if (jd.ContainsKey("list"))
                List = new BrowseList(jd.GetObject("list") as JDictionary);
            // A missing is_error key counts as false and is not read.
            IsError = jd.ContainsKey("is_error") ? jd.GetBool("is_error") : false;
            Message = jd.GetOptString("message");
        }
    }

    public sealed class BrowseList
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string ImageKey { get; set; }
        public int Count { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// Nullable because it stores whatever GetOptInt returns, so it may be null while Count and
        /// Level always hold an int.
        /// </summary>
        public int? DisplayOffset { get; set; }

        public BrowseList(JDictionary jd)
        {
            Title = jd.GetString("title");
            Count = jd.GetInt("count");
            Subtitle = jd.GetOptString("subtitle");
            ImageKey = jd.GetOptString("image_key");
            Level = jd.GetInt("level");
            DisplayOffset = jd.GetOptInt("display_offset");
        }
    }

    public sealed class BrowseItem
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string ImageKey { get; set; }
        public string ItemKey { get; set; }
        public BrowsePrompt InputPrompt { get; set; }

        public BrowseItem(JDictionary jd)
        {
            Title = jd.GetString("title");
            Subtitle = jd.GetOptString("subtitle");
            ImageKey = jd.GetOptString("image_key");
            ItemKey = jd.GetOptString("item_key");
            if (jd.ContainsKey("input_prompt"))
                InputPrompt = new BrowsePrompt(jd.GetObject("input_prompt") as JDictionary);
        }

    }

    public sealed class BrowsePrompt
    {
        public string Prompt { get; set; }
        public string Action { get; set; }
        public string Value { get; set; }
        public bool IsPassword { get; set; }

        public BrowsePrompt(JDictionary jd)
        {
            Prompt = jd.GetString("prompt");
            Action = jd.GetString("action");
            Value = jd.GetOptString("value");
            // When GetOptBool yields null, the prompt is treated as not a password.
            IsPassword = jd.GetOptBool("is_password") ?? false;
        }
    }

    /// <summary>
    /// The attribute names the service this consumer is declared for, with the version suffix ":1".
    /// </summary>
    [ConsumesService("com.roonlabs.crestron:1")]
    public sealed class CrestronService : ServiceConsumerBase
    {
        public CrestronService(Core core, string service_id) : base(core, service_id)
        {
        }
    }
}
