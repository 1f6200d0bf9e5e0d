/*
 * Holds the current settings values, layout and error flag, answers remote requests about them,
 * and pushes a fresh snapshot to subscribers whenever they change. ProcessRequest dispatches by
 * request name: get and subscribe answer straight from the stored state, while button_press and
 * save_settings parse the request into a Settings object and hand it to the ISettings
 * implementation, whose callback completes the request. Each property setter and UpdateSettings
 * funnel into ev_changed, which sends subscribers the same JSON shape that get_settings returns.
 */
using Zalsabex.JSONExtensions;
using Zalsabex.Moo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp.Net.Http;
using System.Diagnostics;

namespace Zalsabex.Api
{
    [ProvidesService("com.roonlabs.settings:1")]
    public class SettingsService : IServiceProvider
    {
        /// <summary>
        /// The dictionary is kept by reference, so later edits by the caller show up in replies but
        /// send no notification.
        /// </summary>
        Dictionary<string, Object> _values;
        List<Layout> _layout;
        bool _has_error;
        public SettingsService(ISettings settings, Dictionary<string, Object> values, IList<Layout> layout, bool has_error)
        {
            Settings = settings;
            _values = values;
            // Layout is copied into a new list, unlike the values dictionary.
            _layout = layout.ToList();
            _has_error = has_error;
            foreach (KeyValuePair<string, Object> pair in _values)
            {
                Debug.WriteLine("key: {0}, val: {1}", pair.Key, pair.Value);
            }
        }
        /// <summary>
        /// Tracks subscribe_settings requests by subscription key so ev_changed can push each
        /// change to every open subscription.
        /// </summary>
        private readonly SubscriptionManager _controls_sub = new SubscriptionManager();
        public Dictionary<string, Object> Values
        {
            // Each setter notifies on its own, so changing all three through properties sends
            // three snapshots; UpdateSettings sends one.
            set
            {
                _values = value;
                ev_changed();
            }
            get
            {
                return _values;
            }
        }
        public IList<Layout> Layout
        {
            set
            {
                _layout = value.ToList();
                ev_changed();
            }
            get
            {
                return _layout;
            }
        }
        public bool HasError
        {
            set
            {
                _has_error = value;
                ev_changed();
            }
            get
            {
                return _has_error;
            }
        }
        public ISettings Settings { get; set; }
        /// <summary>
        /// Replaces all three pieces of state, then notifies once, so subscribers never see a mix
        /// of old and new parts.
        /// </summary>
        public void UpdateSettings(Dictionary<string, Object> values, IList<Layout> layout, bool has_error)
        {
            Debug.WriteLine("update 1");
            _values = values;
            Debug.WriteLine("update 2");
            _layout = layout.ToList();
            Debug.WriteLine("update 3");
            _has_error = has_error;
            Debug.WriteLine("update 4");
            ev_changed();
        }
        public void ProcessRequest(Core core, MooRequestContext rcx, string ssc, string reqname, JDictionary req)
        {
            switch (reqname)
            {
                case "get_settings":
                    Utils.Complete(rcx, "Success", SettingsToJson(_values, _layout, _has_error));
                    break;

                case "subscribe_settings":
                    Debug.WriteLine("sub 1");
                    // The reply uses Continue rather than Complete, which leaves the request open
                    // so later NotifyChanged messages can follow this first snapshot.
                    _controls_sub.Subscribe(rcx, req.GetString("subscription_key"));
                    Debug.WriteLine("sub 2");
                    Utils.Continue(rcx, "Subscribed", SettingsToJson(_values, _layout, _has_error));
                    break;

                case "unsubscribe_settings":
                    // Unsubscribe returning false means no subscription had this key.
                    if (!_controls_sub.Unsubscribe(req.GetString("subscription_key")))
                        Utils.Complete(rcx, "SubscriptionNotFound");
                    else
                        Utils.Complete(rcx, "Success");
                    break;

                case "button_press":
                    var setting = new Settings(req.GetJDictionary("settings"));
                    // The reply is sent from the callback, so the request stays open until
                    // ISettings calls back; the break runs straight away.
                    Settings.ButtonPress(req.GetString("button_id"), setting, result =>
                    {
                        var response = result.Value;
                        // The error flag comes from the handler's Errors, not from the request:
                        // null or an empty list both give false, and the reply then carries the
                        // message.
                        var has_error = response.Errors != null && response.Errors.Count > 0;
                        // SettingsToJson already returns an object with a settings key, so here
                        // the snapshot ends up nested under settings twice.
                        var json = new JDictionary
                        {
                            { "settings", SettingsToJson(response.Values, response.Layout, has_error) }
                        };
                        if (has_error)
                            json.Add("errors", response.Errors);
                        else
                            json.Add("message", response.Message);
                        Utils.Complete(rcx, response.Status.ToString(), json);
                    });
                    break;

                case "save_settings":
                    var save_settings = new Settings(req.GetJDictionary("settings"));
                    Settings.SaveSettings(save_settings, req.GetBool("is_dry_run"), result =>
                    {
                        var response = result.Value;
                        var has_error = response.Errors != null && response.Errors.Count > 0;
                        // Unlike button_press, the wrapper from SettingsToJson is used as the
                        // reply itself, so errors are added beside its settings key.
                        var json = SettingsToJson(response.Values, response.Layout, has_error);
                        if (has_error)
                        {
                            json.Add("errors", response.Errors);
                            // Any errors force the NotValid status, whatever Status the handler
                            // returned.
                            Utils.Complete(rcx, "NotValid", json);
                            return;
                        }
                        Utils.Complete(rcx, response.Status.ToString(), json);
                    });
                    break;

                default:
                    Utils.Complete(rcx, "InvalidRequest");
                    break;
            }
        }

        private void ev_changed()
        {
            _controls_sub.NotifyChanged(SettingsToJson(_values, _layout, _has_error));
        }

        /// <summary>
        /// Builds {"settings": {"values": {...}, "layout": [...], "has_error": bool}}; values are
        /// copied key by key, and each layout item is serialized through its virtual ToJson so
        /// subclasses add their own fields.
        /// </summary>
        private JDictionary SettingsToJson(IDictionary<string, Object> values, IList<Layout> layout, bool has_error)
        {
            JDictionary settings = new JDictionary();
            var valuestojson = new JDictionary();
            foreach (var obj in values)
            {
                valuestojson.Add(obj.Key, obj.Value);
            }
            settings.Add("values", valuestojson);
            settings.Add("layout", new JList(layout.Select(x => x.ToJson())));
            settings.Add("has_error", has_error);
            var json = new JDictionary
            {
                { "settings", settings },
            };
            return json;
        }
    }
}
