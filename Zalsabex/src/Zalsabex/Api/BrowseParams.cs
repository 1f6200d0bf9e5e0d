/*
 * Holds the settable fields of one browse request; BrowseService.Browse reads them, always sending
 * the lowercased hierarchy and sending each other field only when it is non-null, has a value or,
 * for PopAll, is true.
 */
namespace Zalsabex.Api
{
	public sealed class BrowseParams
	{
		private BrowseHierarchy   hierarchy;
		private string            key;
		private string            input;
		private string            zone_or_output_id;
		private bool              pop_all;
		private int?              pop_levels;
		private bool?             refresh_list;
		private int?              set_display_offset;
		private string            multi_session_key;

		public BrowseHierarchy Hierarchy {get {return hierarchy;} set {hierarchy = value;}}
		/// <summary>
		/// When this is non-null, Browse copies its ItemKey into ItemKey before building the
		/// request, replacing any key set directly.
		/// </summary>
		public BrowseItem      Item      {get; set;}
		public string          ItemKey   {get {return key;} set {key = value;}}
		public string          UserInput {get {return input;} set {input = value;}}
		public string          ZoneOrOutputid {get {return zone_or_output_id;} set {zone_or_output_id = value;}}
		/// <summary>
		/// False is never sent; only true adds pop_all.
		/// </summary>
		public bool            PopAll    {get {return pop_all;} set {pop_all = value;}}
		public int?            PopLevels {get {return pop_levels;} set {pop_levels = value;}}
		public bool?           RefreshList {get {return refresh_list;} set {refresh_list = value;}}
		public int?            SetDisplayOffset {get {return set_display_offset;} set {set_display_offset = value;}}
		public string          MultiSessionKey {get {return multi_session_key;} set {multi_session_key = value;}}
	}
}
