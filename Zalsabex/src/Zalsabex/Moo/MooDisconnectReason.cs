using System;

namespace Zalsabex.Moo {
    /// <summary>
    /// Describes why a connection was shut down.
    /// </summary>
    public sealed class MooDisconnectReason
    {
        /// <summary>
        /// The three values are set independently, and no setter clears the others, so several can
        /// be set at once.
        /// </summary>
        private bool                 _isCleanShutdown;
        private Exception            _exception;
        private Zalsabex.Result      _result;
        
        /// <summary>
        /// Indicates a clean shutdown.
        /// </summary>
        public bool IsCleanShutdown
        {
            get => _isCleanShutdown;
            set => _isCleanShutdown = value;
        }
        
        /// <summary>
        /// Set if the connection was shut down due to an exception; otherwise <c>null</c>.
        /// </summary>
        public Exception Exception
        {
            get => _exception;
            set => _exception = value;
        }
        
        /// <summary>
        /// Set if the connection was shut down due to a Moo result; otherwise <c>null</c>.
        /// </summary>
        public Zalsabex.Result Result
        {
            get => _result;
            set => _result = value;
        }
        /// <summary>
        /// String representation of the reason.
        /// </summary>
        public override string ToString()
        {
            // Precedence is Result, then Exception, then the clean flag. Only the first one that
            // is set appears in the text.
            if (Result != null)             return '[' + Result.ToString() + ']';
            if (Exception != null)          return Exception.ToString();
            if (IsCleanShutdown)            return "[Clean Shutdown]";
            return "[Unknown Reason]";
        }
    }
}
