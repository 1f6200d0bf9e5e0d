/*
 * Exposes a CRPC browse menu for a Crestron panel on top of the Zalsabex browse service.
 * Navigation calls from the panel (Reset, Select, Back, BackToTop, prompt replies) all go through
 * SelectItem. SelectItem sends an asynchronous Browse request, and a load sequence number lets
 * only the newest result take effect. A List result replaces the current list and raises
 * StateChanged and ListChanged; the panel then pulls rows through GetData. GetData loads them
 * synchronously and caches each item by its zero-based index, so a later Select can map a row back
 * to its item. Busy events bracket requests, and shared state is guarded by one lock that is also
 * held while events are raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.CRPC;
using Crestron.CRPC.Common;
using Zalsabex;

namespace RendaTia
{
  [CrpcCategoryAttribute("Browse Context")]
  [CrpcCategoryAttribute("Residential")]
  [CrpcObjectAttribute("D1BDB9B6-F55F-46a0-AE10-6DD471C92755", Version = "1.0")]
  public class ZalsabexMenu : IMenu
  {
    /// <summary>
    /// Shared by all instances; Interlocked.Increment gives each menu a distinct Instance number,
    /// the first being 1.
    /// </summary>
    private static int _instanceSeed = 0;

    /// <summary>
    /// Prefixed to every log line and sent as the session key on both Browse and Load, so each menu
    /// keeps its own browse session on the service.
    /// </summary>
    private readonly string _uuid;
    /// <summary>
    /// Reset returns false while this is null; ReplaceOutput swaps it and restarts from the top.
    /// </summary>
    private string _output_id;
    /// <summary>
    /// The item whose text prompt is open; StatusMsgResponseMenu consumes or clears it.
    /// </summary>
    private Zalsabex.Api.BrowseItem _prompt_item;
    /// <summary>
    /// Bumped under _lock by every SelectItem and by disconnect. A browse callback acts only if the
    /// value still matches the one taken at request time. For example, request A takes 5 and Back
    /// then takes 6, so A's result sees 6 and is dropped.
    /// </summary>
    private int _load_seq;

    /// <summary>
    /// Read fresh on each access, so it can be null; public entry points check the module's Browse
    /// before going further.
    /// </summary>
    private Zalsabex.Api.BrowseService _service
    {
      get { return RENDATIA_MODULE.Browse; }
    }

    /// <summary>
    /// WriteDebug has only the formatting overload, so its text always passes through
    /// String.Format.
    /// </summary>
    void WriteDebug(string s, params object[] args)
    {
      Zalsabex.Debug.WriteDebug("[crestron/menu] [" + _uuid + "] " + String.Format(s, args));
    }

    void WriteTrace(string s)
    {
      Zalsabex.Debug.WriteTrace("[crestron/menu] [" + _uuid + "] " + s);
    }

    void WriteTrace(string s, params object[] args)
    {
      Zalsabex.Debug.WriteTrace("[crestron/menu] [" + _uuid + "] " + String.Format(s, args));
    }

    void WriteWarning(string s)
    {
      Zalsabex.Debug.WriteWarning("[crestron/menu] [" + _uuid + "] " + s);
    }

    void WriteWarning(string s, params object[] args)
    {
      Zalsabex.Debug.WriteWarning("[crestron/menu] [" + _uuid + "] " + String.Format(s, args));
    }

    void WriteInfo(string s)
    {
      Zalsabex.Debug.WriteInfo("[crestron/menu] [" + _uuid + "] " + s);
    }

    void WriteInfo(string s, params object[] args)
    {
      Zalsabex.Debug.WriteInfo("[crestron/menu] [" + _uuid + "] " + String.Format(s, args));
    }

    /// <summary>
    /// Advertises fixed capabilities: up to 100 rows per GetData, no find, insert or remove, and
    /// BackToTop as the only list-specific function. It ends with SetNotBusy so clients start with
    /// busy off.
    /// </summary>
    public ZalsabexMenu(string output_id, string uuid)
    {
      WriteDebug("constructor 1, output: {0}", output_id);
      _uuid = uuid;
      _output_id = output_id;
      Instance = Interlocked.Increment(ref _instanceSeed);
      Version = 1;
      Language = "eng";
      MaxReqItems = 100;
      FindAvailable = false;
      InsertSupported = false;
      RemoveSupported = false;
      Sorted = "none";
      ActionsSupported = new string[] { };
      ActionsAvailable = new string[] { };
      ListSpecificFunctions = new string[] { "BackToTop" };
      PropertiesSupported = new string[] { };
      _prompt_item = null;

      WriteDebug("constructor 2, instance: {0}", Instance);
      SetNotBusy();
    }

    /// <summary>
    /// Guards _current, _current_items, _load_seq and _prompt_item. Monitor locks are re-entrant,
    /// so the nested locks taken in OnChanged, SetBusy and the event raisers don't block the same
    /// thread.
    /// </summary>
    private readonly object _lock = new object();
    /// <summary>
    /// Null before the first list and after disconnect, which makes Level 1, ItemCnt 0 and GetData
    /// empty.
    /// </summary>
    private Zalsabex.Api.BrowseList _current;
    private Dictionary<int, Zalsabex.Api.BrowseItem> _current_items;

    public void ZalsabexDisconnect()
    {
      lock (_lock)
      {
        _load_seq++;
        _current = null;
        _current_items = null;
      }
      // The state event is raised; with the list cleared, no ListChanged follows. A browse still
      // in flight is now stale and will not clear busy, so it is cleared here.
      OnChanged(false);
      SetNotBusy();
    }

    /// <summary>
    /// Restarts browsing from the root, as Reset does; Reset's result is discarded.
    /// </summary>
    public void ZalsabexReconnect()
    {
      Reset();
    }

		/// <summary>
		/// Points the menu at another zone or output and reloads from the top for it.
		/// </summary>
		public void ReplaceOutput(String outputid)
		{
      WriteTrace("ReplaceOutput, Instance: {0}, old: {1}, new: {2}", Instance, _output_id, outputid);
      _output_id = outputid;
			Reset();
		}

    /// <summary>
    /// A null item with pop_all goes to the root, a null item with pop_levels 1 goes up one level,
    /// and an item with input_text answers its prompt.
    /// </summary>
    private void SelectItem(Zalsabex.Api.BrowseItem item, string input_text, bool pop_all, int? pop_levels)
    {
      Debug.WriteTrace("SelectItem start!");
      WriteTrace("select item {0}, input text: {1}, pop all: {2}, pop levels: {3}, service == null: {4}", item, input_text, pop_all, pop_levels, RENDATIA_MODULE.Browse == null);

      // Popping at level 0 returns before the sequence or busy state is touched, so the shown list
      // and any pending browse stay valid.
      if (_current != null && _current.Level == 0 && pop_levels != null && pop_levels > 0)
      {
        WriteTrace("attempted to pop levels, but already at highest level");
        return;
      }

      int load_seq;
      lock (_lock)
      {
        // The new sequence is taken before the prompt check, so even opening a prompt makes an
        // earlier browse stale.
        load_seq = ++_load_seq;
        // An item with a prompt and no answer yet only opens the text prompt and remembers the
        // item. StatusMsgResponseMenu calls back here with the typed text. Busy is not raised for
        // this path, and a browse it makes stale would leave busy set, so it is cleared.
        if (item != null && item.InputPrompt != null && input_text == null)
        {
          SetNotBusy();
          _prompt_item = item;
          ShowInput(item.InputPrompt.Prompt, item.InputPrompt.Value, item.InputPrompt.Action);
          return;
        }

        SetBusy();
        WriteTrace("Loading item {0}", item);
      }

      // Browse reports through the callback, which may run after this method has returned.
      try
      {
        WriteTrace("SelectItem, Instance: {0}, output id: {1}", Instance, _output_id);
        var opts = new Zalsabex.Api.BrowseParams
        {
          Hierarchy = Zalsabex.Api.BrowseHierarchy.Browse,
          Item = item,
          UserInput = input_text,
          ZoneOrOutputid = _output_id,
          PopAll = pop_all,
          PopLevels = pop_levels,
          MultiSessionKey = _uuid
        };

        _service.Browse(opts, res =>
        {
          WriteDebug("SelectItem, browseresult, isfailure: {0}", res.IsFailure);

          // A failed browse clears busy and leaves the current list and item cache unchanged.
          if (res.IsFailure)
          {
            SetNotBusy();
            return;
          }

          var browseres = res.Value;
          WriteDebug("SelectItem, browseres == null? {0}", browseres == null);

          lock (_lock)
          {
            // A stale result returns without clearing busy. The newer request, prompt or disconnect
            // clears it.
            if (_load_seq != load_seq)
              return;

            // Only List and Message change what the panel sees; the other actions fall through to
            // clearing busy.
            switch (browseres.Action)
            {
              case Zalsabex.Api.BrowseAction.None:
                break;

              case Zalsabex.Api.BrowseAction.ReplaceItem:
                break;

              case Zalsabex.Api.BrowseAction.RemoveItem:
                break;

              case Zalsabex.Api.BrowseAction.List:
                // Every new list starts an empty item cache, even at the same level, so no row
                // selects an item of the previous list; GetData fills it again.
                _current_items = new Dictionary<int, Zalsabex.Api.BrowseItem>();
                _current = browseres.List;
                // Raises StateChanged, then ListChanged for rows 1 to Count, which prompts the
                // panel to call GetData for the new rows.
                OnChanged(true);
                break;

              // Errors show a confirmation box; other messages reuse the text-input prompt without
              // setting _prompt_item.
              case Zalsabex.Api.BrowseAction.Message:
                if (browseres.IsError)
                {
                  ShowError(browseres.Message);
                }
                else
                {
                  ShowInput(browseres.Message, null, null);
                }
                break;
            }

            // Reached for every action of a current, non-failed result.
            SetNotBusy();
          }
        });
      }
      catch (Exception e)
      {
        // Covers only exceptions thrown while issuing the request, not those inside the callback.
        Debug.WriteException("crestron/menu", e);
        SetNotBusy();
      }
    }

    /// <summary>
    /// Builds an alphanumeric input prompt with no timeout, the action text as its only button
    /// label, and an empty initial value when none is given. The handler is called under _lock, and
    /// its exceptions are swallowed.
    /// </summary>
    private void ShowInput(string prompt, string value, string action)
    {
      WriteTrace("ShowInput({0})", prompt);

      var s = new MenuStatusMsg()
      {
        text = prompt,
        timeoutSec = 0,
        userInputRequired = "alphanumeric",
        initialUserInput = value ?? "",
        show = true,
        textForItems = action != null ? new[] { action } : new string[] { },
        localExit = true
      };

      var handler = StatusMsgMenuChanged;
      if (handler != null)
      {
		    try
		    {
		      lock (_lock)
		      {
			      handler(this, new MenuStatusMsgEventArgs(s.text, s.timeoutSec, s.userInputRequired, s.initialUserInput, s.show, s.textForItems, s.localExit));
      		}
  		  }
        catch { }
      }
    }

    /// <summary>
    /// A confirmation box with a single Ok button that times out after 3 seconds; handler
    /// exceptions are swallowed.
    /// </summary>
    private void ShowError(string text)
    {
      WriteTrace("ShowError({0})", text);

      var s = new MenuStatusMsg()
      {
        text = text,
        timeoutSec = 3,
        userInputRequired = "confirmation",
        initialUserInput = "",
        show = true,
        textForItems = new[] { "Ok" },
        localExit = true
      };

      var handler = StatusMsgMenuChanged;
      if (handler != null)
      {
        lock (_lock)
        {
		      try
		      {
			      handler(this, new MenuStatusMsgEventArgs(s.text, s.timeoutSec, s.userInputRequired, s.initialUserInput, s.show, s.textForItems, s.localExit));


        	}
		      catch { }
      	}
      }
    }

    /// <summary>
    /// Only logs the response; it returns false only when there is no browse service.
    /// </summary>
    [CrpcMember()]
    public bool StatusMsgResponse(int id, string userInput, bool localExit)
    {
		  WriteTrace("Status message response");
       if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
        WriteTrace("StatusMsgResponse(id={0}, userInput={1}, localExit={2})", id, userInput, localExit);
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public bool StatusMsgResponseMenu(int id, string userInput, bool localExit)
    {
	  WriteTrace("Status message resp menu");
      if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
        WriteTrace("StatusMsgResponseMenu(id={0}, userInput={1}, localExit={2})", id, userInput, localExit);
        lock (_lock)
        {
          if (_prompt_item != null)
          {
            if (!localExit && userInput != null)
            {
              SelectItem(_prompt_item, userInput, false, null);
              _prompt_item = null;
            }
            else
            {
              _prompt_item = null;
            }
          }
        }
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public bool Reset()
    {
		 WriteTrace("Reset outer, service null? {0}, output_id: {1}", _service == null, _output_id);
     if (_service == null) return false;
		 if (_output_id == null) return false;
      try
      {
		WriteTrace("Reset after null checks");
        SelectItem(null, null, true, null);
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public bool Select(int item)
    {
		WriteTrace("Select");
      if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
        lock (_lock)
        {
          WriteTrace("Select({0})", item);
          item--;
          if (_current != null && _current_items.ContainsKey(item))
          {
            SelectItem(_current_items[item], null, false, null);
          }
        }
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public bool PressAndHold(int item)
    {
      // A long press acts exactly like a tap.
      return Select(item);
    }

    [CrpcMember()]
    public bool Back()
    {
      if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
		WriteTrace("Back()");
        SelectItem(null, null, false, 1);
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public bool BackToTop()
    {
	WriteTrace("BackToTop()");
      if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
	WriteTrace("Back()");
        SelectItem(null, null, true, null);
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    /// <summary>
    /// Updates the Busy property and raises BusyChanged with a 2 second timeout. SelectItem calls
    /// it while holding _lock.
    /// </summary>
    private void SetBusy()
    {
      WriteDebug("setbusy 1");
      Busy = new MenuBusy() { on = true, timeoutSec = 2 };
      var aux = BusyChanged;
      if (aux != null)
      {
        try
        {
		      lock (_lock)
		      {
            aux(this, new MenuBusyEventArgs(true, 2));
          }
        }
        catch { }
      }
      WriteDebug("setbusy 2");
    }

    /// <summary>
    /// Mirror of SetBusy with the flag off; also called from constructor, disconnect, failures and
    /// prompts.
    /// </summary>
    private void SetNotBusy()
    {
      WriteDebug("setnotbusy 1");
      Busy = new MenuBusy() { on = false, timeoutSec = 2 };
      var aux = BusyChanged;
      if (aux != null)
      {
        try
        {
		      lock (_lock)
		      {
            aux(this, new MenuBusyEventArgs(false, 2));
          }
        }
        catch { }
      }
      WriteDebug("setnotbusy 2");
    }

    [CrpcMember()]
    public MenuItem[] GetData(int item, int count)
    {
      // Before any list exists, an empty page is returned without contacting the service.
      if (_current == null) return new MenuItem[] { };
      if (RENDATIA_MODULE.Browse == null) return new MenuItem[] { };
      count = Math.Min(count, MaxReqItems);
      try
      {
        WriteTrace("GetData(item={0}, count={1})", item, count);
        SetBusy();
        WriteTrace("GetData after set busy");
        item--;
        var ev = new CEvent(false, false);
        Zalsabex.Result<Zalsabex.Api.LoadResult> loadres = null;
        // The current list's level tells the service which level the rows come from.
        RENDATIA_MODULE.Browse.Load(Zalsabex.Api.BrowseHierarchy.Browse, _current.Level, item, count, null, _uuid, x =>
        {
          loadres = x;
          ev.Set();
        });
        ev.Wait();
        ev.Close();
        WriteTrace("GetData after load");
        if (loadres.IsFailure)
        {
          SetNotBusy();
          return new MenuItem[] { };
        }
        // Every returned item is cached under Offset + i, so Select can find it. GetData(11, 20)
        // asks from index 10; with Offset 10 the items land at keys 10 to 29, which are rows 11 to
        // 30.
        var res = new MenuItem[loadres.Value.Items.Count];
        for (int i = 0; i < loadres.Value.Items.Count; i++)
        {
          var li = loadres.Value.Items[i];
          lock (_lock) _current_items[loadres.Value.Offset + i] = li;
          var rr = new MenuItem()
          {
            L1 = li.Title ?? "",
            L2 = li.Subtitle ?? ""
          };
          WriteTrace("    data {0} '{1}' '{2}'", i, rr.L1, rr.L2);
          res[i] = rr;
        }
        SetNotBusy();
        return res;
      }
      catch (Exception e)
      {
        // Any exception is logged and an empty page returned.
        Debug.WriteException("crestron/menu", e);
      }
      return new MenuItem[] { };
    }

    [CrpcMember()]
    public bool Insert(int item, int count)
    {
      if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
        WriteTrace("Insert(item={0}, count={1})", item, count);
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public bool Remove(int item, int count)
    {
      if (RENDATIA_MODULE.Browse == null) return false;
      try
      {
        WriteTrace("Remove(item={0}, count={1})", item, count);
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
      }
      return true;
    }

    [CrpcMember()]
    public Dictionary<string, int> Find(string query)
    {
      try
      {
        WriteTrace("Find({0})", query);
        var res = new Dictionary<string, int>();
        res.Add("Find", 0);
        return res;
      }
      catch (Exception e)
      {
        Debug.WriteException("crestron/menu", e);
        throw;
      }
    }

    [CrpcMember()]
    public bool PlayAll()
    {
      WriteTrace("PlayAll()");
      return true;
    }

    [CrpcMember()]
    public bool Create()
    {
      WriteTrace("Create()");
      return true;
    }

    [CrpcMember()]
    public bool Search()
    {
      WriteTrace("Search()");
      return true;
    }

    [CrpcMember()]
    public bool KeypadInput(string input)
    {
      WriteTrace("KeypadInput({0})", input);
      return true;
    }

    [CrpcMember()]
    public bool QuickList()
    {
      WriteTrace("QuickList()");
      return true;
    }

    [CrpcMember()]
    public bool Advanced()
    {
      WriteTrace("Advanced()");
      return true;
    }

    [CrpcMember()]
    public int Level
    {
      get
      {
        try
        {
          return _current == null ? 1 : _current.Level + 1;
        }
        catch (Exception e)
        {
          Debug.WriteException("crestron/menu", e);
          throw;
        }
      }
    }

    [CrpcMember()]
    public string Subtitle
    {
      get {
        try
        {
          return _current == null ? "" : _current.Subtitle ?? "";
        }
        catch (Exception e)
        {
          Debug.WriteException("crestron/menu", e);
          throw;
        }
      }
    }

    [CrpcMember()]
    public string Title
    {
      get {
        try
        {
          return _current == null ? "" : _current.Title ?? "";
        }
        catch (Exception e)
        {
          Debug.WriteException("crestron/menu", e);
          throw;
        }
      }
    }

    [CrpcMember()]
    public int ItemCnt
    {
      get {
        try
        {
          return _current == null ? 0 : _current.Count;
        }
        catch (Exception e)
        {
          Debug.WriteException("crestron/menu", e);
          throw;
        }
      }
    }

    [CrpcMember()]
    public bool IsMenuAvailable
    {
      get {
        try
        {
          return _current != null && _current.Level != 0;
        }
        catch (Exception e)
        {
          Debug.WriteException("crestron/menu", e);
          throw;
        }
      }
    }

    /// <summary>
    /// Snapshots the five state values under _lock and raises StateChanged. ListChanged for rows 1
    /// to Count follows only when forcelistchanged is set and a list exists; handler exceptions are
    /// swallowed.
    /// </summary>
    private void OnChanged(bool forcelistchanged)
    {
      lock (_lock)
      {
        WriteTrace("OnChanged(Level={0}, ItemCnt={1}, Title={2}, Subtitle={3}, IsMenuAvailable={4})", Level, ItemCnt, Title, Subtitle, IsMenuAvailable);
        var h = new Dictionary<string, object>();
        h["Level"] = Level;
        h["ItemCnt"] = ItemCnt;
        h["Title"] = Title;
        h["Subtitle"] = Subtitle;
        h["IsMenuAvailable"] = IsMenuAvailable;
        var x = StateChanged;
        if (x != null)
        {
          try
          {
            lock (_lock) {
              x(this, new MenuStateChangedEventArgs(h));
            }
          }
          catch { }
        }
        if (_current != null && forcelistchanged)
        {
          var a = ListChanged;
          if (a != null)
          {
            try
            {
              WriteTrace("OnListChanged({0},{1})", 1, _current.Count);
              lock (_lock) {
                a(this, new MenuUpdateEventArgs(1, _current.Count));
              }
            }
            catch { }
          }
        }
      }
    }
    //---------------------------------------------------
    // Properties
    //---------------------------------------------------

    [CrpcMember()]
    public MenuBusy Busy { get; set; }

    [CrpcMember()]
    public int Version { get; set; }

    [CrpcMember()]
    public int Instance { get; set; }

    [CrpcMember()]
    public string[] ActionsSupported { get; set; }

    [CrpcMember()]
    public string[] ActionsAvailable { get; set; }

    [CrpcMember()]
    public string[] PropertiesSupported { get; set; }

    [CrpcMember()]
    public string Language { get; set; }

    [CrpcMember()]
    public string FindDesired { get; set; }

    [CrpcMember()]
    public string[] FindSupported { get; set; }

    [CrpcMember()]
    public bool FindAvailable { get; set; }

    [CrpcMember()]
    public string Sorted { get; set; }

    /// <summary>
    /// GetData clamps each request's count to this value.
    /// </summary>
    [CrpcMember()]
    public int MaxReqItems { get; set; }

    /// <summary>
    /// Its entry names the BackToTop member above.
    /// </summary>
    [CrpcMember()]
    public string[] ListSpecificFunctions { get; set; }

    [CrpcMember()]
    public bool InsertSupported { get; set; }

    [CrpcMember()]
    public bool RemoveSupported { get; set; }

    //---------------------------------------------------
    // Events
    //---------------------------------------------------

    [CrpcMember()]
    public event CrpcEventHandler<MenuUpdateEventArgs> ListChanged;

    /// <summary>
    /// Empty add and remove drop every subscription, so this event never reaches a handler.
    /// </summary>
    [CrpcMember()]
    public event CrpcEventHandler<MenuClearEventArgs> ClearChanged
    {
      add { }
      remove { }
    }

    [CrpcMember()]
    public event CrpcEventHandler<MenuBusyEventArgs> BusyChanged;

    [CrpcMember()]
    public event CrpcEventHandler<MenuStateChangedEventArgs> StateChanged;

    [CrpcMember()]
    public event CrpcEventHandler<MenuStatusMsgEventArgs> StatusMsgMenuChanged;

    /// <summary>
    /// Never assigned here, so it reads false unless a client sets it.
    /// </summary>
    [CrpcMember()]
    public bool ListItemIcons { get; set; }

    //---------------------------------------------------
    // StatusMsg
    //---------------------------------------------------

    [CrpcMember()]
    public MenuStatusMsg StatusMsgMenu
    {
      // Only stored; ShowInput and ShowError build their own MenuStatusMsg and never assign this
      // property.
      get;
      set;
    }
  }
}
