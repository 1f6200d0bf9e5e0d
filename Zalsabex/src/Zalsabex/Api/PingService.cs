/*
 * Sends a "ping" request through the base service consumer and hands its result status to the
 * callback.
 */
using Zalsabex.Moo;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Api
{
	[ConsumesService("com.roonlabs.ping:1")]
	public class PingService : ServiceConsumerBase
	{
		public PingService(Core core, string service_id) : base(core, service_id) {}
		public void Ping (ResultCallback cb_result) { Request("ping", (result) => cb_result(result)); }
	}
}
