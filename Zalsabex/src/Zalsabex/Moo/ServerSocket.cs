/*
 * Presents one client slot of a Crestron TCPServer as an ISocket, so the message transport can use
 * a server-side connection the same way it uses a TCPClient. Every call passes the stored client
 * index to the server.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;                      // for SocketErrorCodes

namespace Zalsabex.Moo
{
    public class ServerSocket : ISocket
    {
        TCPServer _server;
        /// <summary>
        /// Index of the connection on _server that this wrapper speaks for.
        /// </summary>
        uint _client_index;

        public ServerSocket(TCPServer server, uint client_index)
        {
            _server = server;
            _client_index = client_index;
            Debug.WriteTrace("server socket ctor");
        }

        public SocketErrorCodes ReceiveDataAsync(ReceiveCallback pFunctionCallback)
        {
            Debug.WriteTrace("server socket, receive data async");
            return _server.ReceiveDataAsync(_client_index, (server, client_index, count) =>
            {
                Debug.WriteTrace("server socket, receive data callback");
                byte[] buf = new byte[count];
                // The data is copied from this client's incoming buffer to a fresh array sized to
                // the byte count.
                Buffer.BlockCopy(server.GetIncomingDataBufferForSpecificClient(client_index), 0, buf, 0, count);
                pFunctionCallback(buf, count);
            });
        }

        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SendCallback pFunctionCallback)
        {
            Debug.WriteTrace("server socket, send data async");
            return _server.SendDataAsync(_client_index, pBufferToSend, numBytesToSend, (server, client_index, count) =>
            {
                Debug.WriteTrace("server socket, send data callback");
                pFunctionCallback(count);
            });
        }

        /// <summary>
        /// Dispose and Disconnect both disconnect the client only while it is still connected.
        /// MooSocketTransport.Dispose calls Disconnect and then Dispose, and the check lets the two
        /// be called in turn.
        /// </summary>
        public void Dispose()
        {
            if (_server.ClientConnected(_client_index))
                _server.Disconnect(_client_index);
        }
        
        public void Disconnect()
        {
            if (_server.ClientConnected(_client_index))
                _server.Disconnect(_client_index);
        }
    }
}
