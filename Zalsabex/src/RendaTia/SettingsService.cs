/*
 * Keeps per-zone settings keyed by integer id, stores them as a one-line JSON token in the
 * extension state, and mirrors the values and a layout built from them into an API settings
 * service that uses string keys. The constructor builds the service with empty values and then
 * loads any saved token. Loads, name updates and non-dry-run saves all end in OnChanged. OnChanged
 * rebuilds the layout, copies each known zone's output_id into SettingToOutput, raises
 * SettingsChanged and writes the token back. JList and JDictionary add JSON formatting, escaping
 * and deep cloning to the standard collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.Api;


namespace RendaTia
{
    public class SettingsService : ISettings
    {
        /// <summary>
        /// Token-store key under which the serialized values are saved and loaded.
        /// </summary>
        const string _values_key = "12b72b50bb144ad59b61ed07d85ea3c9";

        public SettingsService(IExtensionState state)
        {
            _state = state;

            _values = new Dictionary<int, object>();

            _layout = _MakeLayout();

            // Service has to exist before LoadValues runs, because LoadValues and OnChanged call
            // Service.UpdateSettings on it.
            Service = new Zalsabex.Api.SettingsService(this, _values.ToDictionary(k => k.Key.ToString(), k => k.Value), _layout, false);
            LoadValues();
        }

        public bool Enabled { get { return true; } }

        /// <summary>
        /// Returns the live map rather than a copy. UpdateNames adds ids to it with an empty output
        /// id, and OnChanged fills each one in from the values.
        /// </summary>
        public Dictionary<int, string> SettingToOutput { get { return _outputid_from_id; } }
		
        public void ButtonPress(string button_id, Settings settings, ResultCallback<ButtonPressResult> cb_result)
        {
            // Ignores button_id and settings and sends back the current layout and values
            // unchanged.
            cb_result(new ButtonPressResult { Status = ButtonPressStatus.Success, Message = null, Layout = _layout, Values = _values.ToDictionary(k => k.Key.ToString(), k => k.Value), Errors = null });
        }

        /// <summary>
        /// A dry run changes no state. It only reports the incoming settings, using the current
        /// values or layout for any part that is null.
        /// </summary>
        public void SaveSettings(Settings settings, Boolean is_dry_run, ResultCallback<SaveSettingsResult> cb_result)
        {
            if (!is_dry_run)
            {
                // A null Values keeps the current values. Keys are parsed with int.Parse, so a
                // non-numeric key throws FormatException before anything is replaced.
                _values = (settings.Values == null ? _values : settings.Values.ToDictionary(kvp => int.Parse(kvp.Key), kvp => kvp.Value));
                _layout = (settings.Layout == null ? _layout : settings.Layout.ToList());

				Service.UpdateSettings(_values.ToDictionary(k => k.Key.ToString(), k => k.Value), _layout, false);
                OnChanged();
            }

            // tell callback interface of any changes we made by passing back the final settings
            cb_result(new SaveSettingsResult {
                Status = SaveSettingsStatus.Success,
                Values = settings.Values ?? _values.ToDictionary(k => k.Key.ToString(), k => k.Value), 
                Layout = settings.Layout ?? _layout,
                Errors = null
            });
        }
        
        internal event Action<SettingsService> SettingsChanged;
        public void LoadValues()
        {
		    // restore settings saved in the token store
            string token;
            // With no saved token the values stay as they are, but OnChanged still runs and saves
            // them.
            if(_state.TryGetToken(_values_key, out token)) {
				Debug.WriteDebug(token);
				// A token that does not decode to a JSON object is ignored.
				var jo = JSON.JsonDecode(token) as JDictionary;
                if (jo != null)
                {
					// keys are numeric, but were represented as strings
					_values = jo.ToDictionary(kvp => int.Parse((string)kvp.Key), kvp => kvp.Value);

					Service.UpdateSettings(_values.ToDictionary(k => k.Key.ToString(), k => k.Value), _layout, false);
				}
			}
			OnChanged();
        }
		
		/// <summary>
		/// Adds or overwrites the name for each given id. Ids missing from the argument keep their
		/// old name and stay in the layout.
		/// </summary>
		public void UpdateNames(Dictionary<int, ZALSABEX_DEVICE_MODULE> devmod_from_id)
		{
			Debug.WriteTrace("RendaTia.SettingService.UpdateNames:");
			foreach (KeyValuePair<int, ZALSABEX_DEVICE_MODULE> devmod in devmod_from_id)
			{
				Debug.WriteTrace("devmod line, id: {0}, name: {1}", devmod.Key, devmod.Value.Name);
				int idx = devmod.Key;
				string name = devmod.Value.Name;
				_name_from_id[idx] = name;
				if (!_outputid_from_id.ContainsKey(idx))
					_outputid_from_id[idx] = "";
			}
			_layout = _MakeLayout();
			Service.UpdateSettings(_values.ToDictionary(k => k.Key.ToString(), k => k.Value), _layout, false);
			Debug.WriteTrace("RendaTia.SettingService.UpdateNames complete");
			OnChanged();
		}
		
		
		/// <summary>
		/// Builds one LayoutZone per named id, with the id as a string for the setting key and the
		/// name as the title.
		/// </summary>
		List<Layout> _MakeLayout()
		{
			List<Layout> l = new List<Layout> {};
			foreach (KeyValuePair<int, string> kv in _name_from_id)
			{
				l.Add(new LayoutZone {Setting = kv.Key.ToString(), Title = kv.Value});
			}
			return l;
		}
		
		
 		/// <summary>
 		/// Steps run in this order: the layout is rebuilt, the output map is refreshed, listeners
 		/// are notified, and the values are persisted, so the event sees the updated output map.
 		/// </summary>
 		void OnChanged()
        {
			_layout = _MakeLayout();
			// copy output_id for all zones we know about into the output config
			foreach (var zoneid in _outputid_from_id.Keys.ToList())
			{
				// Only ids already in the output map are updated. Each value must be a JDictionary
				// with a string "output_id", or the casts throw. For example, names {1,2} and
				// values {2:{output_id:"x"}} give the map {1:"",2:"x"}.
				if (_values.ContainsKey(zoneid))
					_outputid_from_id[zoneid] = (string)((JDictionary)_values[zoneid])["output_id"];
			}
			
            if (null != SettingsChanged) SettingsChanged(this);

            JDictionary jo = new JDictionary();
            // Keys are added as ints. LoadValues expects them back as strings and parses them to
            // int.
            foreach (var i in _values) jo.Add(i.Key, i.Value);

            _state.SaveToken(_values_key, jo.ToOneLine());
        }

        Dictionary<int, object> _values;
        List<Layout> _layout;
        Dictionary<int, string> _outputid_from_id = new Dictionary<int, string>();
        Dictionary<int, string> _name_from_id = new Dictionary<int, string>();
        IExtensionState _state;
        public Zalsabex.Api.SettingsService Service;
    }
}

namespace Zalsabex
{
    public class JList : List<object>
    {
		public JList() { }
		public JList(IEnumerable<object> l) : base(l) { }

		public override string ToString()
		{
			return JSON.FormatJson(JSON.JsonEncode(this));
		}

		public string ToString(char quote)
		{
			// Backslashes are doubled before the quote is escaped, so the backslashes added for
			// quotes are not doubled again. This lets the text sit inside a literal delimited by
			// quote.
			return JSON.FormatJson(JSON.JsonEncode(this)).Replace("\\", "\\\\").Replace(quote.ToString(), "\\" + quote.ToString());
		}

		public string ToOneLine()
		{
			return JSON.JsonEncode(this);
		}

		public string ToOneLine(char quote)
		{
			return JSON.JsonEncode(this).Replace("\\", "\\\\").Replace(quote.ToString(), "\\" + quote.ToString());
		}

		public string ToOneHtmlLine()
		{
			// The ampersand is replaced first so the entities made by the later replacements are
			// not escaped a second time.
			return JSON.JsonEncode(this).Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("'", "&apos;").Replace("\"", "&quot;");
		}

		/// <summary>
		/// Nested JList and JDictionary items are cloned recursively; all other items are shared
		/// with the original.
		/// </summary>
		public JList Clone()
		{
			JList l = new JList();
			foreach (var i in this)
			{
				if (i is JDictionary) l.Add(((JDictionary)i).Clone());
				else if (i is JList) l.Add(((JList)i).Clone());
				else l.Add(i);
			}
			return l;
		}
    }

    public class JDictionary : Dictionary<object, object>
    {
		public JDictionary() { }
		/// <summary>
		/// Copies only the top-level entries; nested collections are shared.
		/// </summary>
		public JDictionary(JDictionary d) : base(d) { }

        /// <summary>
        /// Takes alternating key and value arguments. An odd count or a null key throws, a key that
        /// is not a string fails the cast, null values are skipped, and a repeated key keeps its
        /// last value.
        /// </summary>
        public JDictionary(params object[] values)
        {
            if (values.Length % 2 != 0) throw new ArgumentException("values");

            for (int i = 0; i < values.Length; i += 2)
            {
                var k = (string)values[i];
                var v = values[i + 1];
                if (k == null) throw new ArgumentNullException("values");
                if (v == null) continue;
                this[k] = v;
            }
        }
		
		public override string ToString()
		{
			return JSON.FormatJson(JSON.JsonEncode(this));
		}

		public string ToString(char quote)
		{
			return JSON.FormatJson(JSON.JsonEncode(this)).Replace("\\", "\\\\").Replace(quote.ToString(), "\\" + quote.ToString());
		}

		public string ToOneLine()
		{
			return JSON.JsonEncode(this);
		}

		public string ToOneLine(char quote)
		{
			return JSON.JsonEncode(this).Replace("\\", "\\\\").Replace(quote.ToString(), "\\" + quote.ToString());
		}

		public string ToOneHtmlLine()
		{
			return JSON.JsonEncode(this).Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("'", "&apos;").Replace("\"", "&quot;");
		}

        public JDictionary AddValue(object key, object val)
        {
            this[key] = val;
            return this;
        }

		/// <summary>
		/// Sets the entry only when pred is true and returns this either way, so calls can be
		/// chained.
		/// </summary>
		public JDictionary AddValueIf(bool pred, object key, object val)
        {
			if (pred) this[key] = val;
            return this;
        }

        public JDictionary RemoveValue(object key)
        {
            this.Remove(key);
            return this;
        }
		
		public JDictionary Clone()
		{
			JDictionary d = new JDictionary();
			foreach (var i in this)
			{
				if (i.Value is JDictionary) d.Add(i.Key, ((JDictionary)i.Value).Clone());
				else if (i.Value is JList) d.Add(i.Key, ((JList)i.Value).Clone());
				else d.Add(i.Key, i.Value);
			}
			return d;
		}
    }
	
	static class JsonHelperExtensions
	{
		/// <summary>
		/// Runs action on each item in enumeration order, going through the sequence once.
		/// </summary>
		public static void ForEach<T>(this System.Collections.Generic.IEnumerable<T> ie,System.Action<T> action)
		{
			foreach (T i in ie) action(i);
		}
	}
}
