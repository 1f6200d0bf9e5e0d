/*
 * Builds named requests for one service over a core's connection. The message name is the service
 * id, a slash and the method name, and a JDictionary body is sent as JSON. A null response is
 * reported as Status.NetworkError.
 */
namespace Zalsabex.Api
{
	using Zalsabex;
	using Zalsabex.Moo;
	
	public abstract class ServiceConsumerBase
	{
		internal readonly Core _core;
		internal readonly string _service_id;

		public ServiceConsumerBase(Core core, string service_id)
		{
			_core = core;
			_service_id = service_id;
		}

		protected void Request(string name, ResultCallback<MooMessage> cb_result) 
		{
			Request (name, null, cb_result);
		}

		protected void Request(string name, JDictionary jd, ResultCallback<MooMessage> cb_result)
		{
			var msg = new MooMessage { Name = _service_id + "/" + name };
			if (jd != null) {
				msg.Content.Set (JSON.JsonEncode (jd));
				msg.ContentType = "application/json";
			}
			_core.Connection.Request(msg, response =>
			{
				if (response == null) {
					cb_result (Status.NetworkError);
				} else {
					cb_result (response);
				}			
			});
		}

		/// <summary>
		/// The first flag is captured per call, so the first reply goes to cb_first and every later
		/// one to cb_rest; a null reply always goes to cb_first.
		/// </summary>
		protected void Subscribe(string name, JDictionary jd, ResultCallback<MooMessage> cb_first, ResultCallback<MooMessage> cb_rest)
		{
			var msg = new MooMessage { Name = _service_id + "/" + name };
			if (jd != null) {
				msg.Content.Set (JSON.JsonEncode (jd));
				msg.ContentType = "application/json";
			}
			bool first = true;
			_core.Connection.Request(msg, response => 
			{
				if (response == null) {
                    cb_first(Status.NetworkError);
				} else if (first) {
					first = false;
					cb_first (response);
				} else {
					cb_rest (response);
				}
			});
		}
	}
}
