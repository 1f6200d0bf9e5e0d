/*
 * Tags a service handler class with service ids; AllowMultiple lets one class declare several, all
 * read by Utils.GetProvidedServiceIds.
 */
using System;

using Crestron.SimplSharp;

namespace Zalsabex.Api
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ProvidesServiceAttribute : Attribute {
        public readonly string ServiceId;

        public ProvidesServiceAttribute(string service_id)
        {
            ServiceId = service_id;
        }
    }
}
