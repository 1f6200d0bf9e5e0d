/*
 * Turns an ISocket byte stream into MooMessage values and back. Received bytes are fed to a
 * MooMessageParser until it yields a whole message. Outgoing messages are formatted by a
 * MooMessageFormatter and written in as many socket sends as it takes. Bytes left over after one
 * message stay in _readbuf, _readoff and _readcount for the next ReceiveMessage call. That read
 * state is not locked, so it relies on callers such as MooConnection having one receive in
 * progress at a time.
 */
using System;
using Crestron.SimplSharp.CrestronSockets;                      // for SocketErrorCodes
using Crestron.SimplSharp.CrestronIO;                           // for MemoryStream

// this layer deals with actual sockets

namespace Zalsabex.Moo
{
    public class MooSocketTransport : MooTransport, IDisposable
    {
        readonly ISocket _socket;
        readonly MooMessageParser _parser = new MooMessageParser();
        readonly MooMessageFormatter _formatter = new MooMessageFormatter();

        /// <summary>
        /// Updated each time a read delivers data; MooConnection exposes it as LastActive.
        /// </summary>
        DateTime _lastactive = DateTime.UtcNow;
        public DateTime LastActive
        {
            get { return _lastactive; }
        }
        
        // read buffer
        byte[] _readbuf               = new byte[MooConstants.DefaultReadBufferSize];
        /// <summary>
        /// The setter allocates a fresh array, but each completed read replaces _readbuf with the
        /// array the socket delivered.
        /// </summary>
        public int ReadBufferSize
        {
            get { return _readbuf == null ? MooConstants.DefaultReadBufferSize : _readbuf.Length; }
            set { _readbuf = new byte[value]; }
        }

        // read outstanding
        int    _readoff;
        /// <summary>
        /// _readoff is where the unparsed bytes start in _readbuf, and _readcount is how many
        /// remain; when 0 remain, the next receive reads from the socket first.
        /// </summary>
        int    _readcount;

        public int MaxMessageSize
        {
            get { return _parser.MaxMessageSize; }
            // One setting caps both directions, parsing and formatting.
            set { _parser.MaxMessageSize = _formatter.MaxMessageSize = value; }
        }

        public MooSocketTransport(ISocket socket) : this(socket, null) { }
        public MooSocketTransport(ISocket socket, int? max_message_size)
        {
            _socket = socket;
        }

        /////////////////////////////////////////////////////////////////////////
        //
        // receive stuff
        //

        void _Read(ResultCallback<int> cb_result)
        {
            try
            {
                // The callback may run on a socket thread; an exception from cb_result is only
                // logged, not reported through cb_result again, so the read completes once.
                var err = _socket.ReceiveDataAsync((buf, count) => {
                    try
                    {
                        _readbuf = buf;
                        cb_result(count);
                    }
                    catch(Exception ex)
                    {
                        Debug.WriteLine("[moo] _read inner exception: {0}", ex.ToString());
                    }
                });
                
                // Any code other than OK or pending means the receive was not started, so the
                // failure is reported here as NetworkError with the code's name.
                if(err != SocketErrorCodes.SOCKET_OK && 
                   err != SocketErrorCodes.SOCKET_OPERATION_PENDING)
                    cb_result(new Result<int>(Status.NetworkError, err.ToString()));
            }
            catch(Exception ex)
            {
                Debug.WriteLine("[moo] _read outer exception: {0}", ex.ToString());
                cb_result(new Result<int>(Status.NetworkError, ex.ToString()));
            }
        }

        /// <summary>
        /// Reads only when no bytes are buffered, then feeds the parser until it returns a message,
        /// a read fails or the stream ends. For example, a 100-byte read from which Feed decodes 60
        /// and returns a message leaves _readoff at 60 and _readcount at 40. The next call feeds
        /// those 40 bytes before reading again.
        /// </summary>
        public void ReceiveMessage(ResultCallback<MooMessage> cb_result)
        {
            Action loop = null;
            loop = () => {
                Action cont = () => {
                    // if still nothing buffered, signal EOF
                    if(_readcount == 0)
                    {
                        cb_result(null as MooMessage);
                        return;
                    }
                    
                    // feed more data to the parser
                    int    decoded;
                    MooMessage msg;
                    bool   result;
                    
                    // Bytes the parser refuses fail this receive, once, as a failed read does.
                    try { result = _parser.Feed(_readbuf, _readoff, _readcount, out decoded, out msg); }
                    catch(Exception ex) { cb_result(new Result<MooMessage>(Status.NetworkError, ex.ToString())); return; }
                    _readoff  += decoded;
                    _readcount -= decoded;
                    
                    // parse valid
                    if(result)
                        cb_result(msg);
                    else
                        loop();
                };

                // read data if we have nothing buffered
                if(_readcount == 0)
                {
                    _Read(result => {
                        if(!result.IsSuccess)
                        {
                            cb_result(new Result<MooMessage>(result));
                        }
                        else
                        {
                            _readcount = result.Value;
                            _readoff   = 0;
                            _lastactive = DateTime.UtcNow;
                            cont();
                        }
                    });
                }
                else
                {
                    cont();
                }
            };
            
            loop();
        }
        
        /////////////////////////////////////////////////////////////////////////
        //
        // send stuff
        //
        
        void _Write(byte[] arr, int offset, int count, ResultCallback<int> cb_result)
        {
            try
            {
                // The pending slice is copied to a fresh array starting at index 0, because
                // SendDataAsync takes a buffer and a count but no offset.
                byte[] sendbuf = new byte[count];
                
                Buffer.BlockCopy(arr, offset, sendbuf, 0, count);
                
                var err = _socket.SendDataAsync(sendbuf, count, sent => {
                    try
                    {
                        cb_result(sent);
                    }
                    catch(Exception ex)
                    {
                        cb_result(new Result<int>(Status.NetworkError, ex.ToString()));
                    }
                });
                
                if(err != SocketErrorCodes.SOCKET_OK && 
                   err != SocketErrorCodes.SOCKET_OPERATION_PENDING)
                    cb_result(new Result<int>(Status.NetworkError, err.ToString()));
            }
            catch(Exception ex)
            {
                cb_result(new Result<int>(Status.NetworkError, ex.ToString()));
            }
        }
        
        /// <summary>
        /// The formatted bytes are sent in a loop. Each callback advances offset and count by the
        /// bytes actually sent, until none remain. For example, 1000 bytes with a first send of 600
        /// leave offset 600 and count 400 for the next _Write.
        /// </summary>
        public void SendMessage(MooMessage msg, ResultCallback cb_result)
        {
            Action loop = null;
            
            var ms = new MemoryStream();
            _formatter.FormatMessage(msg, ms);
            
            // GetBuffer can return an array longer than the data, so the count comes from
            // ms.Length, not data.Length.
            byte[] data   = ms.GetBuffer();
            int    offset = 0;
            int    count  = (int) ms.Length;
            
            loop = () => {
                // A message that formats to zero bytes reports success without writing.
                if(count == 0)
                    cb_result(Status.Success);
                else
                    _Write(data, offset, count, result => {
                        if(result.IsSuccess)
                        {
                            int sent = result.Value;
                            offset  += sent;
                            count   -= sent;
                            loop();
                        }
                        else
                        {
                            cb_result(result);
                        }
                    });
            };
            
            loop();
        }

        /// <summary>
        /// Exceptions from disconnecting or disposing the socket are caught and dropped, so they do
        /// not leave Dispose.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _socket.Disconnect();
                _socket.Dispose();
            }
            catch
            {
            }
        }
    }
}
