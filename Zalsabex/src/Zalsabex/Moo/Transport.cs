using System;
using System.Net.Sockets;
using Crestron.SimplSharp;

namespace Zalsabex.Moo
{
    /// <summary>
    /// Raw byte-level receive callback, separate from MooTransport, whose methods take
    /// ResultCallback instead. The count says how many bytes of buf hold data, so a reader should
    /// use count rather than the array's length.
    /// </summary>
    public delegate void ReceiveCallback(byte[] buf, int count);
    /// <summary>
    /// Raw byte-level send callback, also not used by MooTransport's methods. The count is the
    /// number of bytes reported as sent for one send call.
    /// </summary>
    public delegate void SendCallback(int count);
    /// <summary>
    /// MOO message transport interface. Transports given to MooConnection
    /// must implement this interface.
    /// </summary>
    public interface MooTransport : IDisposable
    {
        /// <summary>
        /// Sends a message.
        /// </summary>
        /// <param name="msg">The message to send.</param>
        /// <param name="cb_done">Callback to invoke when message is sent. Count may be 0 on failure.</param>
        /// <remarks>
        /// Callback will always be invoked.
        /// </remarks>
        void SendMessage(MooMessage msg, ResultCallback cb_done);

        /// <summary>
        /// Receives a message.
        /// </summary>
        /// <param name="cb_done">Callback to invoke when received. Message may be null on failure.</param>
        /// <remarks>
        /// Callback will always be invoked.
        /// </remarks>
        void ReceiveMessage(ResultCallback<MooMessage> msg);

        /// <summary>
        /// Gets the last active time for this transport.
        /// </summary>
        DateTime LastActive { get; }

        /// <summary>
        /// Gets or sets the maximum message size.
        /// Received messages larger than this will not be passed to the receive
        /// callback and the session will be discared.
        /// 
        /// Sent messages larger than this will be immediately rejected.
        /// </summary>
        int MaxMessageSize { get; set; }
    }

}
