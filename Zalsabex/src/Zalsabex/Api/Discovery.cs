/*
 * Finds services on the network by sending a SOOD query that carries ServiceId, and passes each
 * matching reply on as a parsed DiscoveryData. Start subscribes to SOOD's MessageReceived once,
 * then calls Refresh. Replies to a query arrive through the send callback and other messages
 * arrive through the event, but both go through ev_messagerecieved. That method drops messages
 * whose service_id does not match or that lack unique_id. The query's completion callback raises
 * DiscoveryFinished.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace Zalsabex.Api
{
    public class Discovery : IDisposable
    {
        public static readonly Guid ServiceId = new Guid("00720724-5143-4a9b-abac-0e50cba674bb");

        /// <summary>
        /// Guards the one-time Init and subscription, so a second Start neither reinitializes SOOD
        /// nor adds the handler twice; Dispose checks it before unsubscribing.
        /// </summary>
        bool _isstarted = false;

        public void Start()
        {
            if (!_isstarted)
            {
                _isstarted = true;
                SOOD.Instance.Init();
                SOOD.Instance.MessageReceived += ev_messagerecieved;
            }

            Refresh();
        }

        public void Refresh()
        {
            var sood_data = new Dictionary<string, string>();
            sood_data["query_service_id"] = ServiceId.ToString();
            SOOD.Instance.SendMessage(sood_data, (ip, discoverydata) =>
            {
                // Replies to this query are only consumed, not answered, so no respond callback is
                // passed.
                ev_messagerecieved(ip, discoverydata, null);
            }, () =>
            {
                OnFinished();
            });
        }

        public delegate void DiscoveredDelegate(DiscoveryData discoverydata);
        public delegate void DiscoveryFinishedDelegate();

        public event DiscoveredDelegate Discovered;
        public event DiscoveryFinishedDelegate DiscoveryFinished;

        public void ev_messagerecieved(IPAddress ip, Dictionary<string, string> discoverydata, Action<Dictionary<string, string>> RespondCallback)
        {
            string service_id;

            Guid sid = Guid.Empty;

            bool filter = false;

            // Short-circuiting skips parsing when the key is missing; a missing key, an unparsable
            // value or a different Guid all filter the message.
            if (!discoverydata.TryGetValue("service_id", out service_id) || !_GuidTryParse(service_id, out sid) || sid != ServiceId)
            {
                filter = true;
            }

            if (filter) return;

            if (discoverydata.ContainsKey("unique_id"))
            {
                OnDiscovered(ip, discoverydata);
            }
        }
        void OnDiscovered(IPAddress ip, Dictionary<string, string> discoverydata)
        {
            DiscoveryData dd;
            if (DiscoveryData.TryParse(ip, discoverydata, out dd))
            {
                Discovered?.Invoke(dd);
            }
        }
        bool _GuidTryParse(string s, out Guid g)
        {
            try
            {
                // The Guid constructor throws on a malformed or null string; the catch turns that
                // into false with Guid.Empty.
                g = new Guid(s);
                return true;
            }
            catch
            {
                g = Guid.Empty;
                return false;
            }
        }

        void OnFinished()
        {
            DiscoveryFinished?.Invoke();
        }

        public void Dispose()
        {
            if (_isstarted)
            {
                SOOD.Instance.MessageReceived -= ev_messagerecieved;
            }
        }
    }
}
