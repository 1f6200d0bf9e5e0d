using System;

using Zalsabex.Moo;

namespace Zalsabex.Api.BridgeHiding
{
	public class BrowseService
	{
		private BridgeClient _client;

		public BrowseService (BridgeClient client)
		{
			this._client = client;
		}

		/////////////////////////////////////////////////////////////////////////
		// Browse
		/////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Navigate the virtual library structure.
		/// <para>
		/// This follows the logical tree structure as in the browse module in Zalsabex that is divided into
		/// "playlists", "artists", "composers", "albums" etc.
		/// </para>
		/// <para>
		/// The browse request communicates in a list/stack fashion where each keys are deeper along the want to search the virtual library.
		/// if for instance you do not specify any keys in your request, then you will receive the top list with items such as
		/// "artists", "albums" "playlists" etc. If you send a key for "artists" you will see artists.
		/// </para>
		/// <para>
		/// To set the place in the list stack you can use keys referenced in each item.
		/// </para>
		/// </summary>
		/// <returns>The browse result showing the state of the browse request, included the list and some status information.</returns>
		/// <param name="ps">A struct of type BrowseParams specifiying the parameters of the request.</param>
		/// <param name="cb_result">Callback taking the result of type ResultCallback&lt;BrowseResult&gt;.</param>
		public void Browse (BrowseParams ps, ResultCallback<BrowseResult> cb_result)
		{
			// A set Item overrides any ItemKey already on the params, so the request always
			// targets the item the caller picked; this also writes back into the caller's params
			// object.
			if (ps.Item != null)  ps.ItemKey = ps.Item.ItemKey;

			JDictionary content = new JDictionary ();

			// The server expects the hierarchy name in lower case, so an enum member named Browse
			// is sent as "browse".
			content.AddValue    ("hierarchy",      ps.Hierarchy.ToString().ToLower());
			// Optional fields are only sent when set; a null value is left out rather than sent as
			// an empty entry.
			content.AddValueIf (ps.MultiSessionKey != null, "multi_session_key", ps.MultiSessionKey);
			content.AddValueIf (ps.ItemKey         != null, "item_key",          ps.ItemKey);
			content.AddValueIf (ps.UserInput       != null, "input",             ps.UserInput);
			content.AddValueIf (ps.ZoneOrOutputid  != null, "zone_or_output_id", ps.ZoneOrOutputid);
			
			// Items
			content.AddValueIf (ps.PopAll,                               "pop_all",           ps.PopAll);
			// PopLevels, RefreshList and SetDisplayOffset are sent whenever they hold a value,
			// even zero or false, unlike PopAll, which is sent only when true.
			content.AddValueIf (ps.PopLevels.HasValue,                   "pop_levels",        ps.PopLevels);
			content.AddValueIf (ps.RefreshList.HasValue,                 "refresh_list",      ps.RefreshList);
			content.AddValueIf (ps.SetDisplayOffset.HasValue,            "set_display_offset", ps.SetDisplayOffset);

			// Send request
			_client.Request(
				"com.roonlabs.browse:1/browse",
				content,
				result => {
					// A failed request is passed on with its error and no JSON is read from it, so
					// the callback always runs exactly once per reply.
					if (!result.IsSuccess) {
						cb_result (new Result<BrowseResult> (result));
						return;
					}

					MooMessage response = result.Value;
					JDictionary json = Utils.ContentAsJSON (response);

					cb_result (new BrowseResult (json));
				});
		}

		/////////////////////////////////////////////////////////////////////////
		// Load
		/////////////////////////////////////////////////////////////////////////

		public void Load (BrowseHierarchy hierarchy, int offset, int count, int? set_display_offset, ResultCallback<LoadResult> cb_result)
		{
			Load (hierarchy, offset, count, set_display_offset, null, cb_result);
		}

		public void Load (BrowseHierarchy hierarchy, int offset, int count, int? set_display_offset, string multi_session_key, ResultCallback<LoadResult> cb_result)
		{
			// A level of -1 means no level, so these overloads omit "level" and leave the level
			// choice to the server.
			Load (hierarchy, -1, offset, count, set_display_offset, multi_session_key, cb_result);
		}

		public void Load (BrowseHierarchy hierarchy, int level, int offset, int count, int? set_display_offset, ResultCallback<LoadResult> cb_result)
		{
			Load (hierarchy, level, offset, count, set_display_offset, null, cb_result);
		}

		public void Load (BrowseHierarchy hierarchy, int level, int offset, int count, int? set_display_offset, string multi_session_key, ResultCallback<LoadResult> cb_result)
		{
			JDictionary content = new JDictionary ();

			content.AddValue        ("hierarchy",            hierarchy.ToString().ToLower());
			// Only zero and positive levels are sent; any negative value is treated like the -1
			// default and left out.
			content.AddValueIf      (level >= 0,             "level", level);
			// Offset and count are always sent, for example offset 100 with count 50 asks for
			// items 100 to 149.
			content.AddValue        ("offset",               offset);
			content.AddValue        ("count",                count);
			content.AddValueIf      (set_display_offset.HasValue, "set_display_offset", set_display_offset);
			content.AddValueIf      (multi_session_key != null, "multi_session_key", multi_session_key);

			_client.Request(
				"com.roonlabs.browse:1/load",
				content,
				result => {
					if (!result.IsSuccess) {
						cb_result (new Result<LoadResult> (result));
						return;
					}

					MooMessage response = result.Value;
					JDictionary json = Utils.ContentAsJSON (response);

					cb_result (new LoadResult (json));
				});
		}
	}
}
