/*
 * Holds two consumers of the core's request channel. ImageService can build an HTTP URL from the
 * core's discovered address and port. It can also fetch image bytes as a message and wrap the
 * reply body in a stream. BrowseService sends browse, load and set_display_offset requests with
 * JSON bodies. It turns each reply into a result object or a failure status, always delivered
 * through the caller's callback.
 */
using System;
using System.Linq;
using Crestron.SimplSharp.CrestronIO;
using Zalsabex.Moo;

namespace Zalsabex.Api
{
	[ConsumesService("com.roonlabs.image:1")]
	public class ImageService : ServiceConsumerBase
	{

		/// <summary>
		/// The query holds only the options that are set, each followed by "&amp;", and the
		/// trailing "&amp;" is trimmed. For example, width 300 and height 200 give
		/// "width=300&amp;height=200". With no options set, the URL ends in a bare "?".
		/// </summary>
		public string GetImageUrl(string image_key, ScaleType scale, int? width, int? height, ImageFormat format)
		{
			var discoverydata = _core.DiscoveryData;

			var query = new System.Text.StringBuilder();
			if (scale != ScaleType.None)
				query.Append("scale=" + scale.ToString().ToLower() + "&");

			if (width != null)
				query.Append("width=" + width + "&");

			if (height != null)
				query.Append("height=" + height + "&");

			if (format != ImageFormat.Unspecified)
				query.Append("format=" + format.ToString() + "&");

			return String.Format("http://{0}:{1}/api/image/{2}?{3}", discoverydata.IPAddress, discoverydata.HttpPort, image_key, query.ToString().TrimEnd(new char[] { '&' }));
		}

		public void GetImage(string image_key, ScaleType scale, int? width, int? height, ImageFormat format, ResultCallback<Crestron.SimplSharp.CrestronIO.Stream> cb_result)
		{
			var json = new JDictionary();
			json.AddValue("image_key", image_key);
			// Unset options are sent as null values rather than left out. Scale is the lowercased
			// name, as in GetImageUrl.
			json.AddValue("scale", scale != ScaleType.None ? scale.ToString().ToLower() : null);
			json.AddValue("width", width);
			json.AddValue("height", height);
			json.AddValue("format", format != ImageFormat.Unspecified ? format.ToString() : null);
			

			Request("get_image", json, result =>
			{
				// A reply other than Success carries its name as the failure status, as in Load.
				if (result.IsSuccess && result.Value.Name != "Success") result = new Result<Zalsabex.Moo.MooMessage>(new Status(result.Value.Name));
				if (result.IsSuccess)
				{
					// The stream covers only the content's segment, starting at Offset and running
					// for Count bytes of Data.
					var img = new MemoryStream(result.Value.Content.Data, result.Value.Content.Offset, result.Value.Content.Count);
					cb_result(new Result<Crestron.SimplSharp.CrestronIO.Stream>(img));
				}
				else
				{
					// A failed request is handed on with its failure status rather than a stream.
					cb_result(new Result<Crestron.SimplSharp.CrestronIO.Stream>(result));
				}
			});
		}

		public ImageService(Core core, string service_id) : base(core, service_id)
		{
		}
    }

    [ConsumesService("com.roonlabs.browse:1")]
    public sealed class BrowseService : ServiceConsumerBase
	{
		public void SetDisplayOffset(int display_offset, ResultCallback cb_result)
		{
			// This overload sends no level by passing null.
			SetDisplayOffset(display_offset, null, cb_result);
		}

		public void SetDisplayOffset(int display_offset, int? level, ResultCallback cb_result)
		{
			// ReplyStatus reduces the reply to a plain status for the callback.
			Request("set_display_offset", new JDictionary("display_offset", display_offset, "level", level), result => cb_result(result.ReplyStatus()));
		}

		public void Browse(BrowseParams ps, ResultCallback<BrowseResult> cb_result)
		{
			// When Item is set, its key takes precedence and overwrites ItemKey on the caller's
			// params object.
			if (ps.Item != null)
				ps.ItemKey = ps.Item.ItemKey;
			
			var json = new JDictionary();
			// The hierarchy is sent as the lowercased enum name.
			json.AddValue("hierarchy", ps.Hierarchy.ToString().ToLower());
			json.AddValueIf(ps.MultiSessionKey != null, "multi_session_key", ps.MultiSessionKey);
			json.AddValueIf(ps.ItemKey != null, "item_key", ps.ItemKey);
			json.AddValueIf(ps.UserInput != null, "input", ps.UserInput);
			json.AddValueIf(ps.ZoneOrOutputid != null, "zone_or_output_id", ps.ZoneOrOutputid);
			// pop_all is included only when it is true.
			json.AddValueIf(ps.PopAll, "pop_all", ps.PopAll);
			json.AddValueIf(ps.PopLevels.HasValue, "pop_levels", ps.PopLevels);
			json.AddValueIf(ps.RefreshList.HasValue, "refresh_list", ps.RefreshList);
			json.AddValueIf(ps.SetDisplayOffset.HasValue, "set_display_offset", ps.SetDisplayOffset);

			Request("browse", json, result =>
			{
				if (result.IsSuccess == false)
				{
					cb_result(new Result<BrowseResult>(result));
				}
				else
				{
					var moo = result.Value;
					JDictionary json_body = Utils.ContentAsJSON(moo);
					// Unlike Load, the reply name is not checked here. Any reply with a JSON body
					// becomes a BrowseResult, and one without a JSON body is reported as
					// NetworkError.
					if (json_body != null)
					{
						cb_result(new BrowseResult(json_body));
					}
					else
					{
						cb_result(new Result<BrowseResult>(Status.NetworkError));
					}
				}
			});
		}

		public void Load(BrowseHierarchy hierarchy, int offset, int count, int? set_display_offset, ResultCallback<LoadResult> cb_result)
		{
			Load(hierarchy, offset, count, set_display_offset, null, cb_result);
		}

		public void Load(BrowseHierarchy hierarchy, int offset, int count, int? set_display_offset, string multi_session_key, ResultCallback<LoadResult> cb_result)
		{
			// A level of -1 means no level: the full Load adds "level" only when it is 0 or more.
			Load(hierarchy, -1, offset, count, set_display_offset, multi_session_key, cb_result);
		}

		public void Load(BrowseHierarchy hierarchy, int level, int offset, int count, int? set_display_offset, ResultCallback<LoadResult> cb_result)
		{
			Load(hierarchy, level, offset, count, set_display_offset, null, cb_result);
		}

		public void Load(BrowseHierarchy hierarchy, int level, int offset, int count, int? set_display_offset, string multi_session_key, ResultCallback<LoadResult> cb_result)
		{
			var json = new JDictionary();
			json.AddValue("hierarchy", hierarchy.ToString().ToLower());
			json.AddValueIf(level >= 0, "level", level);
			json.AddValue("offset", offset);
			json.AddValue("count", count);
			json.AddValueIf(set_display_offset.HasValue, "set_display_offset", set_display_offset);
			json.AddValueIf(multi_session_key != null, "multi_session_key", multi_session_key);

			Request("load", json, result =>
			{
				Debug.WriteTrace("load result, return code: {0}", result.IsSuccess);

				if (result.IsSuccess == false)
				{
					cb_result(new Result<LoadResult>(result));
					return;
				}

				var moo = result.Value;

				// A reply named anything other than Success becomes a failure status carrying that
				// name.
				if (moo.Name == "Success")
				{
					var json_body = Utils.ContentAsJSON(moo);
					cb_result(new LoadResult(json_body));
				}
				else
				{
					cb_result(new Result<LoadResult>(new Status(moo.Name)));
				}
			});
		}

		public BrowseService(Core core, string service_id) : base(core, service_id)
		{
		}
	}
}
