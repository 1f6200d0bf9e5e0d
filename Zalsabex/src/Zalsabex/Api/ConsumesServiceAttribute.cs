/*
 * Marks a consumer class with the one service id that Utils.GetConsumedServiceId reads when
 * services are registered.
 */
using System;

using Crestron.SimplSharp;

namespace Zalsabex.Api {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConsumesServiceAttribute : Attribute {
        public readonly string ServiceId;

        public ConsumesServiceAttribute(string service_id)
        {
            ServiceId = service_id;
        }
    }
}
