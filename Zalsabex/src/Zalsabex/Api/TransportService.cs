/*
 * Wraps a remote transport service: commands go out as named requests with JSON bodies through the
 * base class's Request, and a local mirror of zones and outputs is kept from a "subscribe_zones"
 * subscription. Subscribe opens the server subscription, fills _zones from the "Subscribed" reply,
 * then applies each later "Changed" message by removing, adding, reloading and seek-updating
 * zones. After each update UpdateOutputs rebuilds the flat, sorted output list from the zones and
 * raises OutputsChanged only when that list differs. Zones, Outputs, TryGetZone and TryGetOutput
 * throw unless a subscription is open. The internal underscore methods build per-output or
 * per-zone command bodies and pass the reply on as a status through ReplyStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalsabex;
using Zalsabex.Moo;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
  [ConsumesService("com.roonlabs.transport:2")]
  public class TransportService : ServiceConsumerBase
  {
    public TransportService(Core core, string service_id) : base(core, service_id) {}

    // Operations
    public void MuteAll(ResultCallback<MooMessage> cb_result)
    {
      // UnmuteAll sends the same "mute_all" request, and only the "how" value picks the direction.
      Request("mute_all", new JDictionary("how", "mute"), cb_result);
    }

    public void UnmuteAll(ResultCallback<MooMessage> cb_result)
    {
      Request("mute_all", new JDictionary("how", "unmute"), cb_result);
    }

    public void PauseAll(ResultCallback<MooMessage> cb_result)
    {
      Request("pause_all", cb_result);
    }

    /// <summary>
    /// Both getters throw InvalidOperationException when no subscription is open. They return the
    /// live lists, which the subscription callbacks change in place, and these can still be empty
    /// between Subscribe and the first reply.
    /// </summary>
    public List<Zone> Zones { get { EnsureSubscribed(); return _zones; } }
    public List<Output> Outputs { get { EnsureSubscribed(); return _outputs; } }

    public void Subscribe(ResultCallback cb_result)
    {
      // Subscriptions are reference counted: only the first caller opens the server subscription,
      // and later callers share it until a matching number of Unsubscribe calls. Only the first
      // caller's cb_result runs, once the zones are in or the subscription failed.
      if (++_subscribe_depth == 1)
      {
        // A fresh key is made for each server subscription, and Unsubscribe sends the same key to
        // close it.
        _subkey = System.Guid.NewGuid().ToString();
        // Starting empty makes the "Subscribed" snapshot the whole state.
        _zones.Clear();
        _outputs.Clear();
        Subscribe("subscribe_zones", new JDictionary { { "subscription_key", _subkey } }, 
            first_result =>
            {
              if (first_result.IsFailure)
              {
                Debug.WriteTrace("subscribe not fail transportservice");
                // Undone, so a later Subscribe asks the server again.
                _subscribe_depth--;
                cb_result(new Result(first_result));
              }
              else
              {
                MooMessage msg = first_result.Value;
                JDictionary dict = msg.ContentAsJSON();
                // A successful first reply with any name other than "Subscribed" throws from
                // inside this callback.
                if (msg.Name == "Subscribed")
                {
                  // we got current state, so we can initialize here
                  _zones.AddRange(dict.GetListOrEmpty("zones").Select(jd => { return new Zone(this, jd as JDictionary); }));
                  UpdateOutputs();
                  cb_result(Status.Success);
                }
                else {
                  // core is broken
                  throw new ZalsabexApiException(msg);
                }
              }
            }, 
            rest =>
            {

              // A later failure is only traced: the depth, the key and the lists stay as they are.
              if (rest.IsFailure)
                Debug.WriteTrace("subscribe not fail transportservice");
              else
              {
                  MooMessage msg = rest.Value;
                  // Only "Changed" messages alter state, and any other name is ignored.
                  if (msg.Name != "Changed")
                  {
                    return;
                  }
                  JDictionary dict = msg.ContentAsJSON();
                  Zone zone;

                  // Removals run before additions, and additions before changes and seek updates.
                  // For example, a message with zones_added [A] and zones_changed [A] first adds A
                  // and then reloads it.
                  if (dict.ContainsKey("zones_removed"))
                  {
                    foreach (string zoneid in dict.GetStringList("zones_removed"))
                    {
                      // An id that matches no known zone is skipped.
                      zone = _zones.FirstOrDefault(x => x.ZoneId == zoneid);
                      if (zone != null)
                        _zones.Remove(zone);
                    }
                  }

                  foreach (Zone z in dict.GetListOrEmpty("zones_added").Select(jd => { return new Zone(this, jd as JDictionary); }))
                    _zones.Add(z);

                  foreach (var z in dict.GetListOrEmpty("zones_changed"))
                  {
                    zone = _zones.FirstOrDefault(x => x.ZoneId == z.GetString("zone_id"));
                    if (zone != null)
                      zone.Load(z as JDictionary);
                  }


                  // A seek change only passes the position to SeekUpdate, and GetOptInt covers an
                  // absent "seek_position".
                  foreach (var z in dict.GetListOrEmpty("zones_seek_changed"))
                  {
                    zone = _zones.FirstOrDefault(x => x.ZoneId == z.GetString("zone_id"));
                    if (zone != null)
                      zone.SeekUpdate(z.GetOptInt("seek_position"));
                  }

                  // Outputs are recomputed once per message, after all zone edits.
                  UpdateOutputs();
              }
            }); 
      }
    }

    public delegate void OutputsChangedEvent();
    public event OutputsChangedEvent OutputsChanged;
    private void NotifyOutputsChanged()
    {
      // Copying to a local makes the null check and the call use the same handler list.
      var tmp = OutputsChanged;
      if (tmp != null) {
        tmp();
      }
    }

    private void UpdateOutputs()
    {
      var l = new List<Output>();
      // Distinct drops outputs listed under more than one zone, going by Output's own equality.
      // The key DisplayName + "|" + OutputId orders equal names by id, so two outputs named
      // "Kitchen" with ids "2" and "1" sort as "Kitchen|1" then "Kitchen|2".
      foreach (var o in from x in Zones.SelectMany(x => x.Outputs).Distinct() orderby x.DisplayName + "|" + x.OutputId select x)
        l.Add(o);
      // The list is replaced and the event raised only when the content or the order differs from
      // the current list.
      if (!_outputs.SequenceEqual(l))
      {
        _outputs.Clear();
        _outputs.AddRange(l);
        NotifyOutputsChanged();
      }
    }

    public void Unsubscribe(ResultCallback cb_result)
    {
      // Only the call that brings the depth back to zero clears the lists and closes the server
      // subscription, and earlier calls return without calling cb_result.
      if (--_subscribe_depth == 0)
      {
        // The lists are emptied at once, before the server replies.
        _zones.Clear();
        _outputs.Clear();
        Request("unsubscribe_zones", new JDictionary { { "subscription_key", _subkey } }, 
            result => 
            {
              cb_result(new Result(result));
            });
      }
    }

    private void EnsureSubscribed()
    {
      if (_subscribe_depth == 0)
        throw new InvalidOperationException("must be subscribed to use this method");
    }

    // Find the zone corresponding to a given zone or output ID.
    public bool TryGetZone(string zone_or_output_id, out Zone out_zone)
    {
      EnsureSubscribed();
      // A zone's own id is checked before its outputs, and the first match in list order wins.
      foreach (var z in Zones) {
        // easy cases first
        if (z.ZoneId == zone_or_output_id) {
          out_zone = z;
          return true;
        }

        foreach (var o in z.Outputs) {
          if (o.OutputId == zone_or_output_id) {
            out_zone = z;
            return true;
          }
        }
      }

      out_zone = null;
      return false;
    }

    public bool TryGetOutput(string output_id, out Output out_output)
    {
      // The search walks each zone's outputs rather than _outputs, and it returns the first match.
      EnsureSubscribed();
      foreach (var z in Zones) {
        foreach (var o in z.Outputs) {
          if (o.OutputId == output_id) {
            out_output = o;
            return true;
          }
        }
      }

      out_output = null;
      return false;
    }

    public void GroupOutputs(IEnumerable<ZoneOrOutput> outputs, ResultCallback cb_result)
    {
      // AllOutputIds expands each entry, so a zone contributes all its output ids. ToList
      // evaluates the sequence once before the body is built.
      var ids = outputs.SelectMany(x => x.AllOutputIds).ToList();

      Request(
        "group_outputs",
        new JDictionary { { "output_ids", new JList(from x in ids select (object)x) } },
        result => cb_result(result.ReplyStatus())
      );
    }

    public void UngroupOutputs(IEnumerable<ZoneOrOutput> outputs, ResultCallback cb_result)
    {
      var ids = outputs.SelectMany(x => x.AllOutputIds).ToList();

      Request(
        "ungroup_outputs",
        new JDictionary { { "output_ids", new JList(from x in ids select (object)x) } },
        result => cb_result(result.ReplyStatus())
      );
    }

    internal void _Mute(string id, ResultCallback cb_result)
    {
      // The three mute helpers differ only in "how": "mute", "unmute" or "toggle".
      Request("mute", new JDictionary("how", "mute", "output_id", id), result => cb_result(result.ReplyStatus()));
    }

    internal void _Unmute(string id, ResultCallback cb_result)
    {
      Request("mute", new JDictionary("how", "unmute", "output_id", id), result => cb_result(result.ReplyStatus()));
    }

    internal void _ToggleMute(string id, ResultCallback cb_result)
    {
      Request("mute", new JDictionary("how", "toggle", "output_id", id), result => cb_result(result.ReplyStatus()));
    }

    internal void _ChangeVolume(string id, ChangeVolumeMode how, double volume, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("output_id", id);

      // A mode not named below leaves "how" out, but the request is still sent.
      switch (how) {
      case ChangeVolumeMode.Absolute:
        dict.AddValue("how", "absolute");
        break;
      case ChangeVolumeMode.Relative:
        dict.AddValue("how", "relative");
        break;
      case ChangeVolumeMode.RelativeStep:
        dict.AddValue("how", "relative_step");
        break;
      }
      // How "value" is read depends on the "how" sent with it.
      dict.AddValue("value", volume);

      Request("change_volume", dict, result => cb_result(result.ReplyStatus()));
    }

    /// <summary>
    /// A null setting means the setting is left out. Only non-null arguments add keys, so the
    /// server sees just the settings being changed.
    /// </summary>
    internal void _ChangeSettings(string id, bool? shuffle, bool? auto_radio, LoopType? loop, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("zone_or_output_id", id);
      if (shuffle != null) {
        dict.AddValue("shuffle", shuffle);
      }

      if (auto_radio != null) {
        dict.AddValue("auto_radio", auto_radio);
      }

      if (loop != null) {
        // The cast unwraps the nullable, which the check above has shown to hold a value.
        dict.AddValue("loop", _get_loop_name((LoopType) loop));
      }

      Request("change_settings", dict, result => cb_result(result.ReplyStatus()));
    }

    /// <summary>
    /// Maps each known loop mode to its wire name, and any other value gives "invalid".
    /// </summary>
    string _get_loop_name(LoopType loop)
    {
      switch (loop) {
      case LoopType.Loop:
        return "loop";
      case LoopType.LoopOne:
        return "loop_one";
      case LoopType.Next:
        return "next";
      case LoopType.Disabled:
        return "disabled";
      }

      return "invalid";
    }

    internal void _Seek(string id, SeekType how, int seconds, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("zone_or_output_id", id);
      // The wire value is the enum member name in lower case, so renaming a SeekType member
      // changes the request.
      dict.AddValue("how", how.ToString().ToLower());
      dict.AddValue("seconds", seconds);

      Request("seek", dict, result => cb_result(result.ReplyStatus()));
    }

    internal void _Control(string id, ControlType control, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("zone_or_output_id", id);
      dict.AddValue("control", control.ToString().ToLower());
      // Each control request writes its encoded body to the console before it is sent.
      System.Console.WriteLine("TransportService, Control, dict.encode: {0}", JSON.JsonEncode(dict));

      Request("control", dict, result => cb_result(result.ReplyStatus()));
    }

    internal void _Transfer(string fromid, string toid, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("from_zone_or_output_id", fromid);
      dict.AddValue("to_zone_or_output_id", toid);

      Request("transfer_zone", dict, result => cb_result(result.ReplyStatus()));
    }

    internal void _ToggleStandby(string output_id, string control_key, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("output_id", output_id);
      // The "control_key" key is omitted when no key is given. The same pattern is used by the
      // standby and convenience-switch requests.
      dict.AddValueIf(control_key != null, "control_key", control_key);

      Request("toggle_standby", dict, result => cb_result(result.ReplyStatus()));
    }

    internal void _Standby(string output_id, string control_key, ResultCallback cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("output_id", output_id);
      dict.AddValueIf(control_key != null, "control_key", control_key);

      Request("standby", dict, result => cb_result(result.ReplyStatus()));
    }

    internal void _ConvenienceSwitch(string output_id, string control_key, ResultCallback<ConvenienceSwitchResult> cb_result)
    {
      var dict = new JDictionary();

      dict.AddValue("output_id", output_id);
      dict.AddValueIf(control_key != null, "control_key", control_key);

      // A transport failure passes its status through. A "Success" reply and a "Failed" reply,
      // which carries an optional reason, become results, and any other reply name gives
      // UnexpectedError.
      Request("convenience_switch", dict, result => {
        if (result.IsFailure) { cb_result(result.Status); return; }
        var msg = result.Value;
        var dict2 = msg.ContentAsJSON();
        if (msg.Name == "Success")
          cb_result(new ConvenienceSwitchResult { IsSuccess = true });
        else if (msg.Name == "Failed")
          cb_result(new ConvenienceSwitchResult { IsSuccess = false, Reason = dict2.GetOptString("reason") });
        else
          cb_result(Status.UnexpectedError);
      });
    }

    /// <summary>
    /// Holds the Zone objects built from the snapshot and from "zones_added" entries.
    /// </summary>
    readonly List<Zone> _zones = new List<Zone>();
    /// <summary>
    /// Changed only by UpdateOutputs and by the Clear calls in Subscribe and Unsubscribe.
    /// </summary>
    readonly List<Output> _outputs = new List<Output>();
    /// <summary>
    /// Counts the Subscribe calls not yet matched by Unsubscribe. A failed first reply undoes its
    /// increment.
    /// </summary>
    int _subscribe_depth;
    string _subkey;
  }
}
