/*
 * Accepts TCP clients on port 9001, wraps each accepted connection in a Moo socket transport and
 * connection, and routes its incoming requests. Requests named with the crestronbridge prefix go
 * to RegisterEvent subscribers. Other requests are relayed through the Core set by SetApiCore:
 * Continue responses keep the client request open, and any other response completes it. The
 * constructor starts the first accept, and each accept callback starts the next one.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp.CrestronSockets;
using Zalsabex.Api;
using Zalsabex.Moo;

namespace Zalsabex.Api.BridgeHiding
{
    public class BridgeServer
    {
        public BridgeServer ()
        {
            Debug.WriteTrace ("bridge server ctor 1");

            _server = new TCPServer ("0.0.0.0", 9001, MooConstants.DefaultReadBufferSize, Crestron.SimplSharp.EthernetAdapterType.EthernetUnknownAdapter, 256);
            _server.WaitForConnectionAsync ((server, client_index) => {
                Debug.WriteTrace ("bridge server connect callback, index: {0}", client_index);
                ev_connected (server, client_index);
            });

            Debug.WriteTrace ("bridge server ctor 2");
        }

        public void SetApiCore (Core core)
        {
            _core = core;
        }

        public event MooRequestDelegate RegisterEvent;

        void NotifyRegister (MooRequestContext cx, MooMessage msg)
        {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var evh = RegisterEvent;
            Debug.WriteTrace ("server bridge, notify register, evh == null? {0}", evh == null);
            if (evh != null) {
                evh (cx, msg);
            }
        }

        void ev_connected (TCPServer server, uint client_index)
        {
            Debug.WriteTrace ("bridge server, ev_connected 1, server status: {0}, index: {1}", server.NumberOfClientsConnected, client_index);

            var ss = new ServerSocket (_server, client_index);
            var transport = new MooSocketTransport (ss);
            var cx = new MooConnection (transport);
            cx.RequestReceived += ev_from_crestron;
            cx.Start ();

            // Indexer assignment replaces any earlier connection stored under a reused client
            // index rather than throwing.
            _connections [client_index] = cx;

            // Waits for the next client, so more than one can connect and a client can reconnect.
            _server.WaitForConnectionAsync (ev_connected);

            Debug.WriteTrace ("bridge server, ev_connected 2");
        }

        void ev_from_crestron (MooRequestContext cx, MooMessage message)
        {
            Debug.WriteTrace ("ev_from_crestron, name: {0}", message.Name);
            if (message.Name.StartsWith ("com.roonlabs.crestronbridge:1")) {
                NotifyRegister (cx, message);
            } else if (_core != null) {
                // A null response reaches the client as NetworkError; the relay can answer several
                // times, once per Continue.
                _core.Connection.Request (message, response => {
                    if (response == null) Utils.Complete (cx, "NetworkError");
                    else if (response.Verb == MooVerb.Continue) cx.Continue (response); else cx.Complete (response);
                });
            } else {
                // No paired server to relay to yet.
                Utils.Complete (cx, "NotAvailable");
            }
        }

        Dictionary<uint, MooConnection> _connections = new Dictionary<uint, MooConnection> ();
        TCPServer _server;
        Core _core;
    }
}
