/*
 * Models settings layout elements and the results that settings handlers report, and converts them
 * to and from JSON. Layout is the base of a class hierarchy whose virtual ToJson lets each
 * subclass add its own keys on top of type and title. Settings parses a JSON object into a list of
 * layout objects, a values dictionary and an error flag. LayoutFromJson maps each element's type
 * string to a concrete class and recurses into groups. ButtonPressResult and SaveSettingsResult
 * carry the status, message, layout, values and errors that SettingsService turns into replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalsabex.Moo;
using Zalsabex.JSONExtensions;
using Zalsabex.Api;

namespace Zalsabex.Api {
    public class Layout {
        /// <summary>
        /// Only subclasses can construct a Layout, and the type string is fixed here because its
        /// setter is private.
        /// </summary>
        protected Layout(string type) {
            Type = type;
        }
        public string Type { get; private set; }
        public string Title { get; set; }
        /// <summary>
        /// Title is written even when null; subclasses call this and append their own keys.
        /// </summary>
        public virtual JDictionary ToJson() {
            return new JDictionary() {
                { "type", Type },
                { "title", Title },
            };
        }
    }

    public class LayoutRadio : LayoutSetting {
        public LayoutRadio() : base ("radio") { }
        public string Group { get; set; }
        /// <summary>
        /// Adds the group key to the base output.
        /// </summary>
        public override JDictionary ToJson() {
            var json = base.ToJson();
            json.Add("group", Group);
            return json;
        }
    }
    public class DropdownLine {
        public string Title { get; set; }
        /// <summary>
        /// Values are integers and are read back with GetInt when parsing.
        /// </summary>
        public int Value { get; set; }
        public JDictionary ToJson() {
            return new JDictionary {
                { "title", Title },
                { "value", Value },
            };
        }
    }
    public sealed class ButtonPressResult {
        public ButtonPressStatus Status { get; set; }
        public string Message { get; set; }
        public IList<Layout> Layout { get; set; }
        public IDictionary<string, Object> Values { get; set; }
        /// <summary>
        /// SettingsService treats both null and an empty list as no errors.
        /// </summary>
        public IList<string> Errors { get; set; }
    }
    public sealed class SaveSettingsResult {
        public SaveSettingsStatus Status { get; set; }
        public IList<Layout> Layout { get; set; }
        public IDictionary<string, Object> Values { get; set; }
        public IList<string> Errors { get; set; }
    }
    public class Settings {
        public IList<Layout> Layout { get; private set; }
        public IDictionary<string, Object> Values { get; private set; }
        public bool HasError { get; private set; }
        /// <summary>
        /// A missing layout or values key leaves that property null rather than empty; has_error
        /// defaults to false when absent.
        /// </summary>
        public Settings(JDictionary json) {
            if (json.ContainsKey("layout")) {
                // Each entry is cast to JDictionary, so a layout entry of any other type throws
                // InvalidCastException.
                Layout = json.GetList("layout").Select(x => LayoutFromJson((JDictionary)x)).ToList();
            } else {
                Layout = null;
            }
            if (json.ContainsKey("values")) {
                // Keys are cast to string and values are kept as parsed objects.
                Values = json.GetJDictionary("values").ToDictionary(kvp => (string)kvp.Key, kvp => kvp.Value);
            } else {
                Values = null;
            }
            HasError = json.GetOptBool("has_error") ?? false;
        }
        public Layout LayoutFromJson(JDictionary json) {
            // Leaf types read a setting name and a title; their limits use the optional getters,
            // so a missing max_length, min or max stays null instead of failing.
            switch (json.GetString("type")) {
            // leaf:
            case "password":
                return new LayoutPassword {
                    MaxLength = json.GetOptInt("max_length"),
                    Setting   = json.GetString("setting"),
                    Title     = json.GetString("title"),
                };
            case "string":
                return new LayoutString() {
                    MaxLength = json.GetOptInt("max_length"),
                    Setting   = json.GetString("setting"),
                    Title     = json.GetString("title"),
                };
            case "integer":
                return new LayoutInteger {
                    Max     = json.GetOptInt("max"),
                    Min     = json.GetOptInt("min"),
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            case "ipaddress":
                return new LayoutIP {
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            case "checkbox":
                return new LayoutCheckBox {
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            case "radio":
                return new LayoutRadio {
                    Group   = json.GetString("group"),
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            case "dropdown":
                // Each entry in values becomes one DropdownLine with a title and an integer value.
                return new LayoutDropdown {
                    Values = json.GetList("values").Select(x => new DropdownLine {
                        Title = x.GetString("title"),
                        Value = x.GetInt("value"),
                    }).ToList(),
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            case "broker":
                return new LayoutBroker {
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            case "zone":
                return new LayoutZone {
                    Setting = json.GetString("setting"),
                    Title   = json.GetString("title"),
                };
            // special:
            case "title":
                return new LayoutTitle {
                    Title = json.GetString("title"),
                };
            case "status":
                return new LayoutStatus {
                    Title = json.GetString("title"),
                };
            // compound:
            case "group":
                // Group items are parsed by recursing into this method, so groups can nest to any
                // depth; the collapsible flag is read from the collapsable key and is required.
                return new LayoutGroup {
                    Title = json.GetString("title"),
                    Items = json.GetList("items").Select(x => LayoutFromJson((JDictionary)x)).ToList(),
                    IsCollapsible = json.GetBool("collapsable"),
                };
            // button:
            case "button":
                return new LayoutButton() {
                    Title = json.GetString("title"),
                    ButtonId = json.GetString("button_id"),
                };
            // otherwise
            default:
                // An unrecognized type becomes an empty LayoutTitle, so parsing keeps going, but
                // the original type and every field are lost.
                return new LayoutTitle();
            }
        }
    }
}
