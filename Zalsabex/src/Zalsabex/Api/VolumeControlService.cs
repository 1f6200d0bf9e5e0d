/*
 * Serves the "com.roonlabs.volumecontrol:1" service and routes each request by name. Requests can
 * list the registered volume controls, subscribe to their changes, or set volume and mute on one
 * control chosen by control_key. Controls are held in a dictionary by key. Each control's Changed
 * event, and each add or remove, becomes a "Changed" message to all subscribers through one shared
 * SubscriptionManager. Volume and mute results come back through callbacks that complete the
 * request with the status name as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.JSONExtensions;
using Zalsabex.Moo;

namespace Zalsabex.Api
{
    [ProvidesService("com.roonlabs.volumecontrol:1")]
	public class VolumeControlService : IServiceProvider
	{
		readonly SubscriptionManager _controls_sub = new SubscriptionManager();
		readonly Dictionary<string, IVolumeControl> _controls = new Dictionary<string, IVolumeControl>();

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a repeated ControlKey here, whereas
		/// AddControls skips repeats. No subscribers exist yet, so nothing is announced.
		/// </summary>
		public VolumeControlService(params IVolumeControl[] controls)
        {
            foreach (var vc in controls)
            {
                _controls.Add(vc.ControlKey, vc);
                vc.Changed += ev_changed;
            }
        }

		public void ProcessRequest(Core core, MooRequestContext rcx, string svcname, string reqname, JDictionary req)
        {
            switch (reqname)
            {
                case "get_controls":
                    Utils.Complete(rcx, "Success", GetControlsState());
                    break;

                case "subscribe_controls":
                    _controls_sub.Subscribe(rcx, req.GetString("subscription_key"));
                    // The subscribing request stays open. Its first message carries the full
                    // state, and later messages carry only added, removed or changed controls.
                    Utils.Continue(rcx, "Subscribed", GetControlsState());
                    break;

                case "unsubscribe_controls":
                    // Unsubscribe is evaluated first, so the old subscription gets "Unsubscribed"
                    // before this request completes with "Success" or "SubscriptionNotFound".
                    Utils.Complete(rcx, _controls_sub.Unsubscribe(req.GetString("subscription_key")) ? "Success" : "SubscriptionNotFound");
                    break;
				
				case "set_volume":
					// An unknown key completes with "InvalidKey" and mode is never read. Otherwise
					// the control completes the request later through the callback, using
					// res.Status as text.
					if (_controls.TryGetValue(req.GetString("control_key"), out var vc))
					{
						switch (req.GetString("mode"))
						{
							case "absolute":
								vc.SetVolume(SetVolumeMode.Absolute, req.GetDouble("value"),  res => Utils.Complete(rcx, res.Status.ToString())); 
								break;

							case "relative":
								vc.SetVolume(SetVolumeMode.Relative, req.GetDouble("value"),  res => Utils.Complete(rcx, res.Status.ToString())); 
								break;

							default:
								Utils.Complete(rcx, "InvalidAction"); 
								break;
						}
					} 
					else
					{
						Utils.Complete(rcx, "InvalidKey");
					}
					break;

				case "set_mute":
					if (_controls.TryGetValue(req.GetString("control_key"), out var vc2))
					{
						// Only "on", "off" and "toggle" are accepted; any other action completes
						// with "InvalidAction".
						switch (req.GetString("action"))
						{
							case "on":
								vc2.SetMute(MuteAction.On, res => Utils.Complete(rcx, res.Status.ToString()));
								break;

							case "off":
								vc2.SetMute(MuteAction.Off, res => Utils.Complete(rcx, res.Status.ToString()));
								break;

							case "toggle":
								vc2.SetMute(MuteAction.Toggle, res => Utils.Complete(rcx, res.Status.ToString()));
								break;

							default:
								Utils.Complete(rcx, "InvalidAction"); 
								break;
						}
					} 
					else
					{
						Utils.Complete(rcx, "InvalidKey");
					}
					break;

                default:
                    Utils.Complete(rcx, "InvalidRequest");
                    break;
            }
        }

		public void AddControl(IVolumeControl vc)
		{
			AddControls(new[] { vc });
		}

		/// <summary>
		/// Keys already registered are skipped without error, and one "controls_added" message
		/// lists only the new controls. For example, adding keys a and b while a exists announces
		/// only b. If nothing is new, no message is sent.
		/// </summary>
		public void AddControls(IEnumerable<IVolumeControl> list)
		{
			var d = new JDictionary();
			var l = new JList();

			foreach(var vc in list) {
				if(!_controls.ContainsKey(vc.ControlKey)) {
					_controls.Add(vc.ControlKey, vc);
					vc.Changed += ev_changed;
					l.Add(ToJson(vc));
				}
			}

			if(l.Count > 0) {
				d.Add("controls_added", l);
				_controls_sub.NotifyChanged(d);
			}
		}

		public void RemoveControl(IVolumeControl vc)
		{
			RemoveControls(new[] { vc });
		}

		/// <summary>
		/// Controls are matched by ControlKey, so any object with that key removes the registered
		/// one; the registered one's handler is detached so it no longer notifies.
		/// </summary>
		public void RemoveControls(IEnumerable<IVolumeControl> list)
		{
			var l = new List<string>();

			foreach(var vc in list) {
				if(_controls.ContainsKey(vc.ControlKey)) {
					_controls[vc.ControlKey].Changed -= ev_changed;
					_controls.Remove(vc.ControlKey);
					l.Add(vc.ControlKey);
				}
			}

			if(l.Count > 0) {
				_controls_sub.NotifyChanged(new JDictionary
					{
						{ "controls_removed", new JList(l.Select(x=>(object)x)) }
					});
			}
		}

		/// <summary>
		/// Each change on a registered control sends a message holding only that control's current
		/// state.
		/// </summary>
		private void ev_changed(IVolumeControl vc)
		{
			var d = new JDictionary
			{
				{ "controls_changed", new JList { ToJson(vc) } }
			};
			_controls_sub.NotifyChanged(d);
		}

        private JDictionary GetControlsState()
        {
            var res = new JDictionary();
            var l = new JList();

            foreach (var vc in _controls.Values) l.Add(ToJson(vc));
                
            res.Add("controls", l);

            return res;
        }

        private JDictionary ToJson(IVolumeControl vc)
        {
            var res = new JDictionary();

            res.Add("control_key", vc.ControlKey);
            res.Add("display_name", vc.DisplayName);
            // The enum member name is sent in lower case.
            res.Add("volume_type", vc.VolumeType.ToString().ToLower());
            res.Add("volume_min", vc.VolumeMin);
            res.Add("volume_max", vc.VolumeMax);
            res.Add("volume_value", vc.VolumeValue);
            res.Add("volume_step", vc.VolumeStep);
            res.Add("is_muted", vc.IsMuted);

            return res;
        }
	}
}
