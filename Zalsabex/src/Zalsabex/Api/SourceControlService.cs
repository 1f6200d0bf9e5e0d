/*
 * Exposes a set of source controls to remote callers as request/response messages, looking each
 * control up by its ControlKey. ProcessRequest answers one-shot queries and commands, while
 * callers registered through subscribe_controls get later notices pushed through NotifyChanged.
 * The control map is shared by every path. AddControls and RemoveControls edit it and announce
 * controls_added or controls_removed. Each registered control's Changed event is hooked on entry
 * and unhooked on removal, and produces a controls_changed notice for that one control.
 */
using System;
using System.Linq;
using System.Text;
using Zalsabex;
using Zalsabex.Moo;
using Zalsabex.JSONExtensions;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Zalsabex.Api
{
    [ProvidesService("com.roonlabs.sourcecontrol:1")]
    public class SourceControlService : IServiceProvider
    {
        /// <summary>
        /// Map from ControlKey to control. The constructor replaces this initial instance, and
        /// AddControls, RemoveControls and the request handlers all look controls up by key here.
        /// </summary>
        readonly Dictionary<string, ISourceControl> _controls = new Dictionary<string, ISourceControl>();
        /// <summary>
        /// Holds the subscriptions made by subscribe_controls, and every NotifyChanged payload from
        /// this class goes to them.
        /// </summary>
        readonly SubscriptionManager                _controls_sub = new SubscriptionManager();

        public SourceControlService(params ISourceControl[] controls)
        {
            // ToDictionary throws on duplicate ControlKey values, unlike AddControls, which skips
            // them; each control given here gets the Changed handler, as in AddControls.
            _controls = controls.ToDictionary(x=>x.ControlKey, y=>y);
            foreach (var sc in controls) sc.Changed += ev_changed;
        }

        /// <summary>
        /// Each branch answers through Utils with a status string. subscribe_controls alone leaves
        /// the request open with Continue rather than Complete.
        /// </summary>
        public void ProcessRequest(Core core, MooRequestContext rcx, string ssc, string reqname, JDictionary req)
        {
            ISourceControl control;
            
            switch(reqname)
            {
                case "get_controls":
                {
                    Utils.Complete(rcx, "Success", GetControlsState());
                    break;
                }
                case "subscribe_controls":
                {
                    _controls_sub.Subscribe(rcx, req.GetString("subscription_key"));
                    // The current state is sent right after subscribing, so the subscriber starts
                    // with the full list before any incremental notice arrives.
                    Utils.Continue(rcx, "Subscribed", GetControlsState());
                    break;
                }
                case "unsubscribe_controls":
                {
                    // The reply is Success only when a subscription with that key was found and
                    // removed; otherwise it is SubscriptionNotFound.
                    Utils.Complete(rcx, _controls_sub.Unsubscribe(req.GetString("subscription_key")) ? "Success" : "SubscriptionNotFound");
                    break;
                }
                case "standby":
                {
                    // An unknown control_key answers InvalidKey.
                    if(_controls.TryGetValue(req.GetString("control_key"), out control))
                    {
                        // NotSupported
                        if(!control.SupportsStandby)
                        {
                            Utils.Complete(rcx, "NotSupported");
                            return;
                        }
                        
                        // The reply is sent from the control's callback, so it may come after
                        // ProcessRequest has returned. A failure is reported as the name of
                        // result.Status.
                        control.Standby(result => {
                            if(result.IsSuccess)
                                Utils.Complete(rcx, "Success");
                            else
                                Utils.Complete(rcx, result.Status.ToString());
                        });
                    }
                    else Utils.Complete(rcx, "InvalidKey");
                    break;
                }
                case "convenience_switch":
                {
                    // Unlike standby, no capability flag is checked here, and an unknown key again
                    // answers InvalidKey.
                    if(_controls.TryGetValue(req.GetString("control_key"), out control))
                    {
                        control.ConvenienceSwitch(result => {
                            var csr = result.Value;
                            if(csr.IsSuccess)
                            {
                                Utils.Complete(rcx, "Success");
                            }
                            else
                            {
                                // A failed switch answers Failed and puts the control's reason
                                // string in a reason field.
                                Utils.Complete(rcx, "Failed", new JDictionary {
                                    { "reason", csr.Reason }
                                });
                            }
                        });
                    }
                    else Utils.Complete(rcx, "InvalidKey");
                    break;
                }
                default:
                {
                    Utils.Complete(rcx, "InvalidRequest");
                    break;
                }
            }
        }
        
        /// <summary>
        /// Handler attached to each registered control's Changed event. It pushes a
        /// controls_changed notice whose list holds only that control's current JSON.
        /// </summary>
        void ev_changed(ISourceControl sc)
        {
            JDictionary payload = new JDictionary();
            JList controls = new JList();
            
            controls.Add(this.ToJson(sc));
            payload.Add("controls_changed", controls);
            
           _controls_sub.NotifyChanged(payload);
        }
        
        public void AddControl(ISourceControl sc)
        {
            this.AddControls(new ISourceControl[] { sc });
        }
        
        /// <summary>
        /// A control whose ControlKey is already present is skipped, even if it is a different
        /// object, so the first registration for a key stays. For example, adding A and B when B's
        /// key is already known hooks and announces only A. One controls_added notice covers the
        /// whole batch, and none is sent when nothing new was added.
        /// </summary>
        public void AddControls(IEnumerable<ISourceControl> list)
        {
            JDictionary payload = new JDictionary();
            JList controls = new JList();
            
            foreach(ISourceControl sc in list)
            {
                if(_controls.ContainsKey(sc.ControlKey))
                    continue;
                
                _controls.Add(sc.ControlKey, sc);
                sc.Changed += ev_changed;
                controls.Add(this.ToJson(sc));
            }
            
            if(controls.Count > 0)
            {
                payload.Add("controls_added", controls);
                _controls_sub.NotifyChanged(payload);
            }
        }
        
        public void RemoveControl(ISourceControl sc)
        {
            this.RemoveControls(new ISourceControl[]{ sc });
        }
        
        public void RemoveControls(IEnumerable<ISourceControl> list)
        {
            List<string> remove = new List<string>();
            
            foreach(ISourceControl sc in list)
            {
                if(!_controls.ContainsKey(sc.ControlKey))
                    continue;
                
                // The handler is removed from the stored control for that key, which is the one
                // that was hooked, even if the object passed in is a different one with the same
                // key.
                _controls[sc.ControlKey].Changed -= ev_changed;
                _controls.Remove(sc.ControlKey);
                remove.Add(sc.ControlKey);
            }
            
            // Subscribers get only the removed keys, not full control JSON. Keys that are not
            // present are ignored, and an empty result sends nothing.
            if(remove.Count > 0)
                _controls_sub.NotifyChanged(new JDictionary { 
                    { "controls_removed", new JList(remove.Select(x=>(object)x)) }
                });
        }

        /// <summary>
        /// Builds the {"controls": [...]} body used by get_controls and subscribe_controls, with
        /// one entry per registered control.
        /// </summary>
        JDictionary GetControlsState()
        {
            var json   = new JDictionary();
            var list   = new JList();

            foreach(ISourceControl c in _controls.Values)
                list.Add(ToJson(c));

            json.Add("controls", list);
            return json;
        }
        
        /// <summary>
        /// This is the per-control shape used in every list this class sends; status is the name of
        /// the Status value in lower case.
        /// </summary>
        JDictionary ToJson(ISourceControl sc)
        {
            var json = new JDictionary();
            json.Add("control_key",        sc.ControlKey);
            json.Add("display_name",       sc.DisplayName);
            json.Add("status",             sc.Status.ToString().ToLower());
            json.Add("supports_standby",   sc.SupportsStandby);
            return json;
        }
    }
}
