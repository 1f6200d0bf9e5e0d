/*
 * Unit tests that need no running system: JSON encode and decode round trips and getter errors,
 * MOO message formatting and parsing, and DiscoveryData parsing of discovery replies. The MOO
 * tests feed a parser in 5-byte pieces, feed two messages in one buffer, and check header errors
 * and size limits in both directions.
 */
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Xunit;
using Zalsabex;
using Zalsabex.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Moo;

namespace Tests
{
    public class JsonTests
    {
        [Fact]
        public void NestedValuesSurviveEncodeThenDecode()
        {
            // The values include escapes, a non-ASCII character, a null, a boolean, and a long
            // above the int range.
            var jd = new JDictionary { { "list", new JList { 1, 2.5, "a\"b\\c\n\u00e9", null, true } }, { "obj", new JDictionary { { "big", 5000000000L } } } };
            var back = (JDictionary)JSON.JsonDecode(JSON.JsonEncode(jd));
            var list = back.GetList("list");
            // Assert.Equal on object arrays compares with Equals, so the decoded 1 must come back
            // as an int, not a long or a double.
            Assert.Equal(new object[] { 1, 2.5, "a\"b\\c\n\u00e9", null, true }, list.ToArray());
            // 5000000000 is above int.MaxValue (2147483647), so it must come back as a long.
            Assert.Equal(5000000000L, back.GetJDictionary("obj")["big"]);
        }

        [Fact]
        public void BadTextAndMissingValuesThrow()
        {
            Assert.Throws<JSONException>(() => JSON.JsonDecode("{\"a\": "));
            var jd = (JDictionary)JSON.JsonDecode("{\"a\": \"x\", \"n\": null}");
            // A missing key throws in GetString, and a string read as an int throws in GetInt.
            // GetOptInt returns null for a missing key, and GetString returns null for an explicit
            // null value.
            Assert.Throws<JSONException>(() => jd.GetString("b"));
            Assert.Throws<JSONException>(() => jd.GetInt("a"));
            Assert.Null(jd.GetOptInt("b"));
            Assert.Null(jd.GetString("n"));
        }
    }

    public class MooTests
    {
        static MooMessage Request(string body)
        {
            var m = new MooMessage { Verb = "REQUEST", Name = "com.example:1/do", RequestId = "7" };
            m.ContentType = "application/json";
            m.Content.Set(body);
            return m;
        }

        static byte[] Format(MooMessage m)
        {
            var ms = new MemoryStream();
            new MooMessageFormatter().FormatMessage(m, ms);
            return ms.ToArray();
        }

        [Fact]
        public void FormattedMessageParsesBack()
        {
            MooMessage m;
            // TryParse works on a whole buffer that holds exactly one formatted message.
            Assert.True(new MooMessageParser().TryParse(Format(Request("{\"x\":1}")), out m));
            Assert.Equal("REQUEST", m.Verb);
            Assert.Equal("com.example:1/do", m.Name);
            Assert.Equal("7", m.RequestId);
            Assert.Equal("{\"x\":1}", m.Content.AsString());
        }

        [Fact]
        public void PiecesAndTwoMessagesInOneBuffer()
        {
            var a = Format(Request("first"));
            var b = Format(Request("second"));
            var both = new byte[a.Length + b.Length];
            a.CopyTo(both, 0);
            b.CopyTo(both, a.Length);

            var parser = new MooMessageParser();
            var got = new List<string>();
            int offset = 0;
            // fed 5 bytes at a time
            while (offset < both.Length)
            {
                // count is at most 5. The inner loop feeds the rest of each piece again, because
                // Feed may use fewer bytes than it is given, for example when it stops at the end
                // of the first message.
                int count = System.Math.Min(5, both.Length - offset), used;
                MooMessage m;
                while (count > 0)
                {
                    if (parser.Feed(both, offset, count, out used, out m)) got.Add(m.Content.AsString());
                    offset += used;
                    count -= used;
                }
            }
            Assert.Equal(new[] { "first", "second" }, got);

            MooMessage one;
            int consumed;
            // Given both messages at once, Feed returns only the first. consumed equals a.Length,
            // which leaves b's bytes for the next call.
            Assert.True(new MooMessageParser().Feed(both, 0, both.Length, out consumed, out one));
            Assert.Equal(a.Length, consumed);
        }

        /// <summary>
        /// The three cases are a bare carriage return inside the header lines, a header line
        /// without a colon, and a protocol version of MOO/2.
        /// </summary>
        [Theory]
        [InlineData("MOO/1 REQUEST x\nRequest-Id: 1\nBad\rHeader: 2\n\n")]
        [InlineData("MOO/1 REQUEST x\nRequest-Id 1\n\n")]
        [InlineData("MOO/2 REQUEST x\nRequest-Id: 1\n\n")]
        public void MalformedHeadersAreRefused(string text)
        {
            MooMessage m;
            Assert.Throws<MooProtocolViolationException>(() => new MooMessageParser().TryParse(Encoding.UTF8.GetBytes(text), out m));
        }

        [Fact]
        public void OversizeMessageIsRefused()
        {
            // The 200-character body is over the parser's limit of 100. The formatter's limit of
            // 10 is exceeded even with an empty body, because the first line and the headers alone
            // are longer.
            var data = Format(Request(new string('x', 200)));
            MooMessage m;
            Assert.Throws<MooMessageTooLargeException>(() => new MooMessageParser { MaxMessageSize = 100 }.TryParse(data, out m));
            Assert.Throws<MooMessageTooLargeException>(() => new MooMessageFormatter { MaxMessageSize = 10 }.FormatMessage(Request(""), new MemoryStream()));
        }
    }

    public class DiscoveryDataTests
    {
        /// <summary>
        /// Each case breaks one field: no unique_id, a tcp_port of 0, a non-numeric http_port, or
        /// no http_port at all.
        /// </summary>
        [Theory]
        [InlineData(null, "9100", "9101")]
        [InlineData("core-1", "0", "9101")]
        [InlineData("core-1", "9100", "http")]
        [InlineData("core-1", "9100", null)]
        public void ReplyWithoutUniqueIdOrWithBadPortIsNotTaken(string unique_id, string tcp, string http)
        {
            var map = new Dictionary<string, string> { { "unique_id", unique_id }, { "tcp_port", tcp } };
            if (http != null) map["http_port"] = http;
            DiscoveryData dd;
            Assert.False(DiscoveryData.TryParse(IPAddress.Parse("127.0.0.2"), map, out dd));
            // The same address with all three fields valid is accepted, and the http port is
            // parsed to 9101.
            map = new Dictionary<string, string> { { "unique_id", "core-1" }, { "tcp_port", "9100" }, { "http_port", "9101" } };
            Assert.True(DiscoveryData.TryParse(IPAddress.Parse("127.0.0.2"), map, out dd));
            Assert.Equal(9101, dd.HttpPort);
        }
    }
}
