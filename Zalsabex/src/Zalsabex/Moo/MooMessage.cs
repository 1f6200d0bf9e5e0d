/*
 * Converts MOO messages to and from bytes: a first line 'MOO/1 verb name', 'Key: value' header
 * lines, a blank line, then a body whose length the Content-Length header gives. The formatter
 * validates an outgoing message, which also sets Content-Length from the body, and writes it to a
 * stream piece by piece. The parser works one byte at a time. It collects header bytes until two
 * line feeds arrive in a row, parses them into a new MooMessage, then collects exactly the
 * announced number of body bytes before validating and returning the message. Its state carries
 * across Feed calls, so one message may arrive in several chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;

namespace Zalsabex.Moo {
    /// <summary>
    /// Thrown when a message's own fields fail validation or its Content-Length value cannot be
    /// read as a number.
    /// </summary>
    public class MooInvalidMessageException : Exception {
        public MooInvalidMessageException() : base() { }
        public MooInvalidMessageException(string s) : base(s) { }
    }

    /// <summary>
    /// Thrown by the parser when the received header text does not follow the wire format.
    /// </summary>
    public class MooProtocolViolationException : Exception {
        public MooProtocolViolationException() : base() { }
        public MooProtocolViolationException(string s) : base(s) { }
    }

    /// <summary>
    /// Thrown when a message grows past the formatter's or parser's MaxMessageSize.
    /// </summary>
    public class MooMessageTooLargeException : Exception {
        public MooMessageTooLargeException() : base() { }
        public MooMessageTooLargeException(string s) : base(s) { }
    }

    public class MooMessageFormatter {
        int _max_message_size = MooConstants.DefaultMaxMessageSize;

        public MooMessageFormatter() { }

        public int MaxMessageSize { get { return _max_message_size; } set { _max_message_size = value; } }

        /// <summary>
        /// Writes the first line, the headers, a blank line and the body, in that order. The size
        /// is checked before each header piece is written, so a throw can leave the earlier pieces
        /// already in the stream.
        /// </summary>
        public void FormatMessage(MooMessage m, Stream output) {
            int size = 0;

            m.ValidateOutgoing();

            // write headers
            byte[] buffer;
            // For verb REQUEST and name x this is 'MOO/1 REQUEST x\n', 16 bytes, counted toward
            // the limit.
            buffer = Encoding.UTF8.GetBytes("MOO/1 " + m.Verb + " " + m.Name + "\n");
            size += buffer.Length;
            if (size > _max_message_size)
                throw new MooMessageTooLargeException();
            output.Write(buffer, 0, buffer.Length);

            foreach (KeyValuePair<string, string> h in m.Headers) {
                buffer = Encoding.UTF8.GetBytes(h.Key + ": " + h.Value + "\n");
                size += buffer.Length;
                if (size > _max_message_size)
                    throw new MooMessageTooLargeException();
                output.Write(buffer, 0, buffer.Length);
            }
            // This empty line ends the headers; the parser sees it as the second of two
            // consecutive line feeds.
            buffer = Encoding.UTF8.GetBytes("\n");
            size += buffer.Length;
            if (size > _max_message_size)
                throw new MooMessageTooLargeException();
            output.Write(buffer, 0, buffer.Length);

            // write content
            if (m.Content.Count > 0) {
                size += m.Content.Count;
                output.Write(m.Content.Data, m.Content.Offset, m.Content.Count);
            }
        }
    }

    public class MooMessageParser {
        const byte LF = 10;
        /// <summary>
        /// The previous byte, kept so a line feed that directly follows another line feed can be
        /// detected.
        /// </summary>
        byte _lastbyte;
        MemoryStream _headerms;
        MemoryStream _contentms;
        /// <summary>
        /// Set to -1 while headers are still being read; afterwards it holds the number of body
        /// bytes still expected.
        /// </summary>
        int _content_left;
        MooMessage _message;
        /// <summary>
        /// Bytes of the current message seen so far, counted across Feed calls and compared against
        /// the limit.
        /// </summary>
        int _message_size;

        /* ignores trailing data */
        public bool TryParse(byte[] data, int offset, int count, out MooMessage message) {
            int bytes_consumed;
            bool retval = Feed(data, offset, count, out bytes_consumed, out message);
            Reset();
            return retval;
        }

        public bool TryParse(byte[] data, out MooMessage message) {
            return TryParse(data, 0, data.Length, out message);
        }

        int _max_message_size = MooConstants.DefaultMaxMessageSize;

        public MooMessageParser() {
            // Reset creates the buffers and the header-reading state, so Feed works right after
            // construction.
            Reset();
        }

        public int MaxMessageSize { get { return _max_message_size; } set { _max_message_size = value; } }

        public void Reset() {
            _message_size = 0;
            _lastbyte = 0;
            _headerms = new MemoryStream();
            _contentms = new MemoryStream();
            _content_left = -1;
            _message = null;
        }

        /// <summary>
        /// Stops at the first completed message and reports bytes_consumed, so the caller can feed
        /// the rest again for the next message. If the data runs out first, it returns false and
        /// keeps the partial state for the next call. A throw leaves the state unreset.
        /// </summary>
        public bool Feed(byte[] data, int offset, int count, out int bytes_consumed, out MooMessage message) {
            bytes_consumed = 0;
            message = null;
            for (; count > 0; offset++, count--) {
                byte b = data[offset];
                bytes_consumed++;
                if (_content_left == -1) {
                    // The first LF of the pair was already written to the header buffer. For
                    // 'MOO/1 GET x\nA: b\n\n' the buffer holds 'MOO/1 GET x\nA: b\n', and the
                    // second LF is never stored.
                    if (b == LF && _lastbyte == LF) {
                        ParseHeaders();
                    } else {
                        _headerms.WriteByte(data[offset]);
                    }
                } else {
                    _contentms.WriteByte(b);
                    _content_left--;
                }
                // This is also true straight after the headers when Content-Length is absent or 0,
                // so such a message completes on its second line feed.
                if (_content_left == 0) {
                    _message.Content.Set(_contentms.ToArray(), false);
                    _message.ValidateIncoming();
                    message = _message;
                    Reset();
                    return true;
                }
                _lastbyte = b;
                if (++_message_size > _max_message_size) {
                    throw new MooMessageTooLargeException();
                }
            }
            return false;
        }

        void ParseHeaders() {

            _message = new MooMessage();

            // Bytes -> string
            byte[] hmd = _headerms.ToArray();

            string hms = Encoding.UTF8.GetString(hmd, 0, hmd.Length);
            // Because the header buffer ends with a line feed, the split yields a final empty
            // string, which the loop below skips.
            string[] headers = hms.Split('\n');
            if (headers.Length == 0)
                throw new MooProtocolViolationException("empty headers");

            // Parse the headers from the string.
            int lc = 0;
            foreach (string line in headers) {
                // A carriage return is a control character, so CRLF line endings are refused.
                if (line.Any(x => char.IsControl(x)))
                    throw new MooProtocolViolationException("headers may not contain control characters '");
                if (lc == 0) {
                    // The first line should contain a MOO/1 messages.
                    var parts = line.Split(' ');
                    // Requires exactly three space-separated parts, so a doubled space or a verb
                    // or name containing a space fails here.
                    if (parts.Length != 3)
                        throw new MooProtocolViolationException(string.Format("invalid first line: '{0}'", line));
                    string pver = parts[0];
                    string verb = parts[1];
                    string name = parts[2];
                    var pparts = pver.Split('/');
                    // Only the exact text 'MOO/1' passes.
                    if (pparts.Length != 2 || pparts[0] != "MOO" || pparts[1] != "1")
                        throw new MooProtocolViolationException(string.Format("invalid protocol specification: '{0}'", pver));
                    _message.Verb = verb;
                    _message.Name = name;
                } else {
                    if (line != "") {
                        // The separator is colon plus space: 'A:b' is refused, while 'A: b: c'
                        // gives the value 'b: c', since the first match is used.
                        var pos = line.IndexOf(": ");
                        if (pos == -1)
                            throw new MooProtocolViolationException(string.Format("invalid header line: '{0}'", line));
                        for (var i = 0; i < pos; i++)
                            if (char.IsWhiteSpace(line[i]))
                                throw new MooProtocolViolationException("header names may not contain whitespace");
                        string hn = line.Substring(0, pos);
                        string hv = line.Substring(pos + 2);
                        // A repeated header name overwrites the earlier value.
                        _message.SetHeader(hn, hv);
                    }
                }
                ++lc;
            }

            // Reading ContentLength can throw MooInvalidMessageException for a non-numeric value.
            // A missing header means no body.
            _content_left = _message.ContentLength ?? 0;
        }
    }
}

namespace Zalsabex.Moo {
    /// <summary>
    /// One MOO message: the verb and name of its first line, its headers, and its body. The request
    /// id, content type and content length live in the headers, so the formatter writes them with
    /// the rest.
    /// </summary>
    public class MooMessage {
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        readonly MooContent _content = new MooContent();

        public string Verb { get; set; }
        public string Name { get; set; }
        public MooContent Content { get { return _content; } }
        public IEnumerable<KeyValuePair<string, string>> Headers { get { return _headers; } }

        public string RequestId { get { return GetHeader("Request-Id"); } set { SetHeader("Request-Id", value); } }
        public string ContentType { get { return GetHeader("Content-Type"); } set { SetHeader("Content-Type", value); } }

        /// <summary>
        /// Null when the header is absent; a value that is not a non-negative number is refused.
        /// </summary>
        public int? ContentLength {
            get {
                string s = GetHeader("Content-Length");
                int n;
                if (s == null) return null;
                // NumberStyles.None accepts only digits: '12' gives 12, while '-1', '+1', ' 5' or
                // anything past int.MaxValue throws.
                if (!int.TryParse(s, System.Globalization.NumberStyles.None, null, out n))
                    throw new MooInvalidMessageException("invalid content length: '" + s + "'");
                return n;
            }
        }

        public string GetHeader(string name) {
            string value;
            return _headers.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// A null value removes the header.
        /// </summary>
        public void SetHeader(string name, string value) {
            if (value == null) _headers.Remove(name);
            else _headers[name] = value;
        }

        /// <summary>
        /// A received message needs a verb, a name, a request id and a body of the length it
        /// announced.
        /// </summary>
        public void ValidateIncoming() {
            Validate();
            // A missing Content-Length counts as 0, so it must match an empty body.
            if ((ContentLength ?? 0) != _content.Count)
                throw new MooInvalidMessageException("content length does not match the body");
        }

        /// <summary>
        /// Sets Content-Length from the body before checking, so the header always matches it.
        /// </summary>
        public void ValidateOutgoing() {
            // An empty body removes the header rather than writing 0; a 5-byte body sets it to
            // '5'.
            SetHeader("Content-Length", _content.Count > 0 ? _content.Count.ToString() : null);
            Validate();
        }

        void Validate() {
            // Spaces are refused because the parser splits the first line on single spaces.
            if (string.IsNullOrEmpty(Verb) || Verb.Contains(" "))
                throw new MooInvalidMessageException("invalid verb: '" + Verb + "'");
            if (string.IsNullOrEmpty(Name) || Name.Contains(" "))
                throw new MooInvalidMessageException("invalid name: '" + Name + "'");
            if (string.IsNullOrEmpty(RequestId))
                throw new MooInvalidMessageException("missing request id");
            // Keys must be non-empty and free of whitespace, control characters and colons. Values
            // may hold spaces but no control characters, since a line feed would split the header
            // line.
            foreach (var h in _headers)
                if (h.Key.Length == 0 || h.Key.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || c == ':') || h.Value.Any(char.IsControl))
                    throw new MooInvalidMessageException("invalid header: '" + h.Key + "'");
        }
    }
}
