/*
 * Adapts a Crestron TCPClient to the ISocket interface used by the message transport, turning the
 * client's callbacks into the plain byte-array and byte-count callbacks ISocket expects.
 */
using System;
using Crestron.SimplSharp.CrestronSockets;                      // for SocketErrorCodes

namespace Zalsabex.Moo
{
    public class ClientSocket : ISocket
    {
        TCPClient _client;

        public ClientSocket(TCPClient client)
        {
            _client = client;
        }

        public SocketErrorCodes ReceiveDataAsync(ReceiveCallback pFunctionCallback)
        {
            Debug.WriteTrace("client socket, receive data async");
            return _client.ReceiveDataAsync((client, count) =>
            {
                Debug.WriteTrace("client socket, receive data callback");
                // The received bytes are copied out of the client's IncomingDataBuffer into a new
                // array of exactly count bytes, and the caller gets that copy.
                byte[] buf = new byte[count];
                Buffer.BlockCopy(client.IncomingDataBuffer, 0, buf, 0, count);
                pFunctionCallback(buf, count);

            });
        }

        public SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SendCallback pFunctionCallback)
        {
            Debug.WriteTrace("client socket, send data async");
            return _client.SendDataAsync(pBufferToSend, numBytesToSend, (client, count) =>
            {
                Debug.WriteTrace("client socket, send data callback");
                pFunctionCallback(count);
            });
        }

        /// <summary>
        /// Dispose releases the client, while Disconnect ends the connection through
        /// DisconnectFromServer; MooSocketTransport.Dispose calls Disconnect and then Dispose.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
        }
        
        public void Disconnect()
        {
            _client.DisconnectFromServer();
        }
    }
}
