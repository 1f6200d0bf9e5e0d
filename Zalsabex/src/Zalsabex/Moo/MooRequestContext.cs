namespace Zalsabex.Moo
{
    /// <summary>
    /// Interface which represents a MOO request context.
    /// One is presented to a request handler for each request received.
    /// </summary>
    public interface MooRequestContext
    {
        /// <summary>
        /// Response message has more data to follow.
        /// </summary>
        /// <param name="msg">The next message in sequence.</param>
        void Continue(MooMessage msg);

        /// <summary>
        /// Repsonse message is complete; there is no more data to follow.
        /// </summary>
        /// <param name="msg">The final message in sequence.</param>
        void Complete (MooMessage msg);

        ///<summary>
        /// Event triggered on disconnect.
        ///</summary>
        event MooDisconnectedDelegate Disconnected;
    }

    /// <summary>
    /// Handler invoked once for each received request, with a fresh context for that request. It
    /// replies through cx, using Continue for each partial message and Complete once for the final
    /// one, so a multi-part reply can be streamed. The Disconnected event on cx lets a handler stop
    /// replying to a request whose link has dropped.
    /// </summary>
    public delegate void MooRequestDelegate(MooRequestContext cx, MooMessage message);

    /// <summary>
    /// Verbs for MOO messages.
    /// </summary>
    public static class MooVerb
    {
        /// <summary>
        /// MOO Request message
        /// </summary>
        public const string Request = "REQUEST";

        /// <summary>
        /// MOO Continue message.
        /// </summary>
        public const string Continue = "CONTINUE";

        /// <summary>
        /// MOO Complete message.
        /// </summary>
        public const string Complete = "COMPLETE";
    }
}
