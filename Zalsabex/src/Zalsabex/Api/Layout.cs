/*
 * Builds the JSON description of a settings form, with one class per element type. Each class
 * passes its type string to the Layout base constructor. Each ToJson override starts from the base
 * result and adds its own keys, so the output of a subclass includes the fields of every ancestor.
 * LayoutSetting adds the "setting" key shared by the input elements. LayoutGroup and
 * LayoutDropdown nest their children by converting each one with ToJson into a JList.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Api {
    public class LayoutSetting : Layout {
        /// <summary>
        /// Protected, so setting elements exist only through subclasses that supply a type string.
        /// </summary>
        protected LayoutSetting(string type) : base(type) {
        }
        public string Setting { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            result.Add("setting", Setting);
            return result;
        }
    }

    public class LayoutPassword : LayoutSetting {
        public LayoutPassword() : base("password") {
        }
        public int? MaxLength { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            // Nullable limits are written only when set, so an unset MaxLength leaves the key out
            // rather than writing null.
            if (MaxLength.HasValue) result.Add("max_length", MaxLength.Value);
            return result;
        }
    }

    public class LayoutString : LayoutSetting {
        public LayoutString() : base("string") { }
        public int? MaxLength { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            if (MaxLength.HasValue) result.Add("max_length", MaxLength.Value);
            return result;
        }
    }

    public class LayoutInteger : LayoutSetting {
        public LayoutInteger() : base("integer") { }
        public int? Min { get; set; }
        public int? Max { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            // Max is added before Min, so with Min 0 and Max 10 the object gains "max": 10 and
            // then "min": 0; a key whose value is null is left out.
            if (Max.HasValue) result.Add("max", Max.Value);
            if (Min.HasValue) result.Add("min", Min.Value);
            return result;
        }
    }

    public class LayoutIP : LayoutSetting {
        public LayoutIP() : base("ipaddress") { }
    }

    public class LayoutCheckBox : LayoutSetting {
        public LayoutCheckBox() : base("checkbox") { }
    }

    public class LayoutDropdown : LayoutSetting {
        public LayoutDropdown() : base("dropdown") {
            // Starting with an empty list lets callers add lines directly and keeps ToJson from
            // failing on null; an empty list serializes as an empty "values" array.
            Values = new List<DropdownLine>();
        }
        public IList<DropdownLine> Values { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            JList values = new JList(Values.Select(x => x.ToJson()));
            result.Add("values", values);
            return result;
        }
    }

    public class LayoutBroker : LayoutSetting {
        public LayoutBroker() : base("broker") { }
    }

    public class LayoutZone : LayoutSetting {
        public LayoutZone() : base("zone") { }
    }

    public class LayoutTitle : Layout
    {
        public LayoutTitle() : base("title") { }
    }

    public class LayoutStatus : Layout
    {
        public LayoutStatus() : base("status") { }
        public bool IsError { get; set; }
        public override JDictionary ToJson()
        {
            var result = base.ToJson();
            result.Add("is_error", IsError);
            return result;
        }
    }

    public class LayoutGroup : Layout {
        public LayoutGroup() : base("group") { }
        /// <summary>
        /// The constructor does not set this, so Items must be assigned before ToJson, because
        /// Select on a null list throws.
        /// </summary>
        public IList<Layout> Items { get; set; }
        public bool? IsCollapsible { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            JList values = new JList(Items.Select(x => x.ToJson()));
            result.Add("items", values);
            // Unlike the optional numbers in the other classes, this key is always added, even
            // when IsCollapsible is null.
            result.Add("collapsable", IsCollapsible);
            return result;
        }
    }

    public class LayoutButton : Layout {
        public LayoutButton() : base("button") {}
        public string ButtonId { get; set; }
        public override JDictionary ToJson() {
            var result = base.ToJson();
            result.Add("button_id", ButtonId);
            return result;
        }
    }
}
