/*
 * Runs one message connection over a MooTransport. It reads messages one at a time, raises
 * RequestReceived for incoming requests, and routes CONTINUE and COMPLETE replies to the callbacks
 * that Request registered under their request ids. Outgoing messages, both requests and replies
 * sent through a RequestContext, pass through a queue that keeps one transport write in flight.
 * Shared state sits behind _lock, and handlers and callbacks run while it is held. Start must be
 * called once before anything is sent; a read or write failure, protocol violation or Dispose ends
 * the connection once, notifying open request contexts and calling outstanding callbacks with
 * null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalsabex;

namespace Zalsabex.Moo
{
    public sealed class MooConnection : IDisposable
    {
        //
        // Implementation Notes
        //
        // Don't Block
        
        readonly object         _lock = new object();
        readonly MooTransport   _transport;

        bool    _isinitialized;
        bool    _isdisconnected;
        bool    _isdisposed;
        /// <summary>
        /// Request-id counter. Ids are made by pre-incrementing, so the first request gets "1" and
        /// 0 is never sent.
        /// </summary>
        long    _ridgen;    // 0 = invalid, 1 = "1"...
        
        /// <summary>
        /// Callbacks for requests this side sent, keyed by request id. Each stays until its
        /// COMPLETE reply or a disconnect.
        /// </summary>
        readonly Dictionary<string, MooMessageDelegate>  _outstanding = new Dictionary<string, MooMessageDelegate>();
        /// <summary>
        /// Requests received from the peer that are not completed yet. Only the keys are used, so
        /// that a disconnect can notify each of them.
        /// </summary>
        readonly Dictionary<RequestContext, string>      _cxs         = new Dictionary<RequestContext, string>();
        readonly Queue<MooMessage>                       _write_q     = new Queue<MooMessage>();
        /// <summary>
        /// True while one SendMessage is in progress; later messages wait in _write_q, so they
        /// reach the transport one at a time in queue order.
        /// </summary>
        bool                                             _write_pending;

        public MooConnection(MooTransport transport)
        {
            _transport = transport;
        }

        public DateTime LastActive
        {
            get { return _transport.LastActive; }
        }

        //
        // Start
        //
        public void Start()
        {
            // A second Start throws, since it would begin a second read loop alongside the first.
            if(_isinitialized) throw new InvalidOperationException();
            _isinitialized = true;
            _ReadLoop();
        }
        
        /// <summary>
        /// Each receive callback schedules the next receive only after the message is handled. One
        /// receive is therefore in progress at a time, and messages are handled in arrival order.
        /// The loop stops at the first failure, end of stream or handling error.
        /// </summary>
        void _ReadLoop()
        {
            _transport.ReceiveMessage(result => {
                if(!result.IsSuccess)
                {
                    Debug.WriteLine("[moo] receivemessage, result not success: {0}", result);
                    OnDisconnected(new MooDisconnectReason { Result = result });
                    return;
                }
                
                var msg = result.Value;
                // A null message with a successful result is how the transport reports end of
                // stream, and it is treated as a clean shutdown.
                if(msg == null)
                {
                    OnDisconnected(new MooDisconnectReason { IsCleanShutdown = true });
                    return;
                }
                
                // A failure while handling a message, such as an unknown verb or a handler that
                // throws, ends the connection, so pending requests and listeners are told.
                try
                {
                    switch(msg.Verb)
                    {
                        case "REQUEST":
                        {
                            // The context is recorded in _cxs before the handler runs, so a
                            // disconnect during or after handling still reaches it until Complete
                            // removes it.
                            var cx = new RequestContext(this, msg.RequestId);
                            lock(_lock) _cxs.Add(cx, "");
                            OnRequestReceived(cx, msg);
                            break;
                        }
                        case "CONTINUE":
                        {
                            HandleResponse(msg, false);
                            break;
                        }
                        case "COMPLETE":
                        {
                            HandleResponse(msg, true);
                            break;
                        }
                        default:
                        {
                            // An unknown verb throws, and the catch below ends the connection.
                            throw new MooProtocolViolationException("invalid verb: '" + msg.Verb + "'");
                        }
                    }
                }
                catch(Exception e)
                {
                    OnDisconnected(new MooDisconnectReason { Exception = e });
                    return;
                }
                
                _ReadLoop();
            });
        }

        /// <summary>
        /// rem is true for COMPLETE. The callback is looked up for both verbs but removed only on
        /// COMPLETE, so any number of CONTINUE replies may come before it. An unknown id throws,
        /// and _ReadLoop turns that into a disconnect.
        /// </summary>
        void HandleResponse(MooMessage m, bool rem)
        {
            MooMessageDelegate cb;
            
            lock(_lock)
            {
                if(_outstanding.TryGetValue(m.RequestId, out cb))
                {
                    if(rem) _outstanding.Remove(m.RequestId);
                }
                else
                {
                    throw new MooProtocolViolationException(String.Format("received response for non-outstanding request id '{0}'", m.RequestId));
                }
            }

            lock(_lock)
            {
                // The callback runs under _lock. C# locks are re-entrant on the same thread, so
                // the callback can call Request or Send without deadlocking, but other threads
                // wait until it returns.
                cb(m);
            }
        }
        
        //
        // Messages to send
        //
        void Send(MooMessage msg)
        {
            Debug.WriteTrace("moo connection, send");
            
            // Send throws before Start and after disconnect or dispose, so the caller learns the
            // message was not queued.
            lock(_lock)
            {
                if(!_isinitialized)
                    throw new InvalidOperationException("attempted to send when not initialized");
                
                if(_isdisposed || _isdisconnected)
                    throw new InvalidOperationException("attempted to send when disconnected");

                _write_q.Enqueue(msg);
                _Locked_SpinWriteQueue();
            }
        }
        
        /// <summary>
        /// Must be called with _lock held. It starts at most one transport write, and returns while
        /// disconnected, while a write is pending, or when the queue is empty. For example, three
        /// Sends in a row start a write for the first and queue the other two; each successful
        /// completion clears the flag and starts the next.
        /// </summary>
        void _Locked_SpinWriteQueue()
        {
            Debug.WriteTrace("moo connection, spin write queue, disconnected? {0}, pending? {1}, count: {2}", _isdisconnected, _write_pending, _write_q.Count);
            
            if(_isdisconnected)         return;
            if(_write_pending)          return;
            if(_write_q.Count == 0)     return;
            
            var msg = _write_q.Dequeue();
            Debug.WriteTrace("moo connection, write pending");
            _write_pending = true;
            
            _transport.SendMessage(msg, result => {
                Debug.WriteTrace("moo connection, send message, result success: {0}", result.IsSuccess);
                if(result.IsSuccess)
                {
                    lock(_lock)
                    {
                        _write_pending = false;
                        _Locked_SpinWriteQueue();
                    }
                }
                else
                {
                    // A failed write ends the connection, and messages queued behind it are not
                    // sent.
                    OnDisconnected(new MooDisconnectReason { Result = result });
                }
            });
        }
        
        //
        // Send a request. cb_response will be called on completion
        //
        public void Request(MooMessage request, MooMessageDelegate cb_response)
        {
            // The verb and id are written onto the caller's message. The callback is registered
            // under the lock before Send, so a reply that comes back at once already finds it.
            // cb_response gets each CONTINUE and the COMPLETE message, or null if the connection
            // drops first.
            Debug.WriteTrace("moo connection, request");
            string rid;
            
            lock(_lock)
            {
                rid = (++_ridgen).ToString();
                request.Verb      = "REQUEST";
                request.RequestId = rid;
                _outstanding[rid] = cb_response;
            }
            
            Send(request);
        }

        //
        // Event for Requests
        //
        public event MooRequestDelegate RequestReceived;
        /// <summary>
        /// Raised under _lock, so request handlers do not overlap with response callbacks or
        /// disconnect handling on this connection.
        /// </summary>
        void OnRequestReceived(MooRequestContext cx, MooMessage req)
        {
            lock(_lock)
            {
                var evt = RequestReceived;
                if(evt != null)
                    RequestReceived(cx, req);
            }
        }

        //
        // Event for Disconnected
        //
        public event MooDisconnectedDelegate Disconnected;
        /// <summary>
        /// Only the first call acts; later calls, from another failure or from Dispose, return
        /// without notifying again. Open request contexts hear the reason, each outstanding
        /// callback is called with null to end its wait, and then Disconnected is raised.
        /// </summary>
        void OnDisconnected(MooDisconnectReason reason)
        {
            lock(_lock)
            {
                if(_isdisconnected) return;
                _isdisconnected = true;

                foreach(RequestContext cx in _cxs.Keys)
                    cx.OnDisconnected(reason);

                foreach(MooMessageDelegate cb in _outstanding.Values)
                    lock(_lock) cb(null);

                _outstanding.Clear();

                var evt = Disconnected;
                if(evt != null)
                    Disconnected(reason);
            }
        }
        
        /// <summary>
        /// Reply handle given to RequestReceived handlers for one incoming request; it tags every
        /// reply with that request's id.
        /// </summary>
        class RequestContext : MooRequestContext
        {
            readonly MooConnection  _conn;
            readonly string         _requestid;

            public RequestContext(MooConnection conn, string requestid)
            {
                _conn      = conn;
                _requestid = requestid;
            }

            public void Continue(MooMessage msg)
            {
                msg.Verb      = "CONTINUE";
                msg.RequestId = _requestid;
                _conn.Send(msg);
            }            

            /// <summary>
            /// Complete also removes this context from _cxs, so a later disconnect no longer
            /// notifies it.
            /// </summary>
            public void Complete(MooMessage msg)
            {
                msg.Verb      = "COMPLETE";
                msg.RequestId = _requestid;
                _conn.Send(msg);

                lock(_conn._lock)
                {
                    _conn._cxs.Remove(this);
                }
            }
            
            public event MooDisconnectedDelegate Disconnected;
            /// <summary>
            /// Called from MooConnection.OnDisconnected, which already holds the same lock.
            /// </summary>
            internal void OnDisconnected(MooDisconnectReason reason)
            {
                lock(_conn._lock)
                {
                    var evt = Disconnected;
                    if(evt != null)
                        Disconnected(reason);
                }
            }
        }

        //
        // IDisposable implementation
        //
        public void Dispose()
        {
            // Only the first call acts. It ends the connection with a clean-shutdown reason,
            // unless a failure has already ended it with its own reason, and then disposes the
            // transport.
            Debug.WriteTrace("MooConnection, Dispose()");
            lock(_lock)
            {
                if(_isdisposed) return;
                _isdisposed = true;

                OnDisconnected(new MooDisconnectReason { IsCleanShutdown = true });
                _transport.Dispose();
            }
        }
    }
}
