using System.Net.Sockets;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

namespace Zalsabex.Moo {
    public static class MooConstants {
        /// <summary>
        /// 16 MiB (16 * 1024 * 1024) limit for one message; the read buffer is 32 KiB.
        /// </summary>
        public const int DefaultMaxMessageSize = 16777216;
        public const int DefaultReadBufferSize = 32768;
    }
    // this is an abstraction at a different level...
    // it used to be that zalsabex created sockets and gave us connected sockets.
    // we could not duplicate this with the TcpClient and Moo; TcpClient was
    // not a Crestron Socket...  so I needed a level of abstration above that
    // so that both the CrestronZalsabexSocket and TcpClient could work.
    public interface ISocket {
        SocketErrorCodes ReceiveDataAsync(ReceiveCallback pFunctionCallback);
        SocketErrorCodes SendDataAsync(byte[] pBufferToSend, int numBytesToSend, SendCallback pFunctionCallback);
        void Dispose();
        void Disconnect();
    }

    public delegate void MooMessageDelegate(MooMessage message);
    public delegate void MooDisconnectedDelegate(MooDisconnectReason reason);
}
