/*
 * Extension helpers around Moo messages and service metadata. They build named replies with
 * optional JSON bodies, read JSON content and turn reply names into success or exceptions. Others
 * read service ids from attributes and build consumers by reflection. ToXxd produces an xxd-style
 * hex dump for debugging.
 */
using System;
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using System.Collections.Generic;
using System.Text;

namespace Zalsabex.Api {
    static class Utils {
        /// <summary>
        /// Wraps the name in a body-less message through MakeResponse and sends it with Complete;
        /// the other three overloads differ only in Continue or an added JSON body.
        /// </summary>
        public static void Complete(this Zalsabex.Moo.MooRequestContext rcx, string name)
        {
            rcx.Complete(MakeResponse(name));
        }

        public static void Continue(this Zalsabex.Moo.MooRequestContext rcx, string name)
        {
            rcx.Continue(MakeResponse(name));
        }

        public static void Complete(this Zalsabex.Moo.MooRequestContext rcx, string name, JDictionary jd)
        {
            rcx.Complete(MakeResponse(name, jd));
        }

        public static void Continue(this Zalsabex.Moo.MooRequestContext rcx, string name, JDictionary jd)
        {
            rcx.Continue(MakeResponse(name, jd));
        }

        // work around a shortcoming in .NET 2.0
        public static bool Enum_TryParse<T>(string s, bool ignoreCase, out T val) where T : struct {
            // Any failure, including null or an unknown name, returns false with val set to the
            // default value of T.
            try {
                val = (T)Enum.Parse(typeof(T), s, ignoreCase);
                return true;
            }
            catch {
                val = new T();
                return false;
            }
        }

        private static Zalsabex.Moo.MooMessage MakeResponse(string name)
        {
            return MakeResponse(name, null);
        }

        /// <summary>
        /// Sets content type and JSON body only when jd is non-null; a null jd yields a message
        /// carrying just the name.
        /// </summary>
        private static Zalsabex.Moo.MooMessage MakeResponse(string name, JDictionary jd)
        {
            var msg = new Zalsabex.Moo.MooMessage { Name = name };

            if (jd != null) {
                msg.ContentType = "application/json";
                msg.Content.Set(JSON.JsonEncode(jd));
            }

            return msg;
        }

        /// <summary>
        /// The status a reply stands for: a failed request's own status, else the reply's name.
        /// </summary>
        public static Status ReplyStatus(this Result<Zalsabex.Moo.MooMessage> result)
        {
            return result.IsSuccess ? new Status(result.Value.Name) : result.Status;
        }

        /// <summary>
        /// Returns null unless the content type is application/json and the body is non-empty; JSON
        /// that is not an object also gives null because of the as cast.
        /// </summary>
        public static JDictionary ContentAsJSON(this Zalsabex.Moo.MooMessage msg) {
            if (msg.ContentType != "application/json")
                return null;

            if (msg.Content.Count == 0)
                return null;

			return JSON.JsonDecode(msg.Content.AsString()) as JDictionary;
		}

        /// <summary>
        /// Reads the type's own ConsumesServiceAttribute; First throws InvalidOperationException
        /// when there is none.
        /// </summary>
        public static string GetConsumedServiceId(Type t)
        {
            return t.GetCustomAttributes(typeof(ConsumesServiceAttribute), false)
                .Select(attr => ((ConsumesServiceAttribute)attr).ServiceId)
                .First();
        }

        /// <summary>
        /// Reads the ids from the object's runtime class, so subclasses are looked up by their own
        /// attributes; no attribute gives an empty list.
        /// </summary>
        public static IList<string> GetProvidedServiceIds(object o)
        {
            return o.GetType().GetCustomAttributes(typeof(ProvidesServiceAttribute), false)
                .Select(attr => ((ProvidesServiceAttribute)attr).ServiceId)
                .ToList();
        }

        public static IList<string> GetRequiredServiceIds(Extension e) { return e.RequiredServices.Keys.ToList(); }
        public static IList<string> GetOptionalServiceIds(Extension e) { return e.OptionalServices.Keys.ToList(); }
        public static IList<string> GetProvidedServiceIds(Extension e) { return e.ProvidedServices.Keys.ToList(); }

        /// <summary>
        /// Checks that the core offers T's service id, then calls T's (Core, string) constructor
        /// through Crestron reflection with the core and that id. A missing service or a missing
        /// constructor both throw NotSupportedException.
        /// </summary>
        public static T CreateServiceConsumer<T>(Extension e, Core c)
        {
            var serviceid = GetConsumedServiceId(typeof(T));
            if (!c.ProvidesService(serviceid))
                throw new NotSupportedException("service not supported: " + serviceid);

            var t = (CType)typeof(T);
            var ctor = t.GetConstructor(new CType[] { (CType)typeof(Core), (CType)typeof(string) });
            if (ctor == null)
                throw new NotSupportedException("service does not have appropriate .ctor(Core, string)");
            return (T)ctor.Invoke(new object[] { c, serviceid });
        }

        /// <summary>
        /// A new array is built on each access.
        /// </summary>
        public static string[] SuccessNames{get {return new[]{"Success", "Subscribed", "Changed", "Unsubscribed"};}}

        /// <summary>
        /// Any reply name outside SuccessNames becomes a ZalsabexApiException; on success the same
        /// message is returned so calls can be chained.
        /// </summary>
        public static Zalsabex.Moo.MooMessage ThrowIfNonSuccess(this Zalsabex.Moo.MooMessage msg)
        {
            // Any name outside SuccessNames, such as InvalidRequest, throws.
            if (!SuccessNames.Contains(msg.Name))
                throw new ZalsabexApiException(msg);

            return msg;
        }

        // 00000000: 00000000 00000000 00000000 00000000  ................
        static string zpadhex(int x, int width)
        {
            // Lowercase hex, left-padded with zeros: x=26 with width 8 gives "0000001a". Longer
            // values are not cut.
            var s = x.ToString("x");
            while (s.Length < width)
                s = "0" + s;
            return s;
        }

        static bool isprint(char c)
        {
            // Symbols such as '+' are not punctuation to char.IsPunctuation, so they show as '.'
            // in the dump.
            if (char.IsLetterOrDigit(c) || c == ' '
                || char.IsPunctuation(c))
                return true;
            return false;
        }

        public static string ToXxd(byte[] b)
        {
            return ToXxd(b, 0, b.Length);
        }

        /// <summary>
        /// Each 16-byte row is an 8-digit offset, bytes in hex pairs with a space after each pair,
        /// then the text column. Example: bytes 41 42 0a give "00000000: 4142 0a", padding, then
        /// "AB." because a newline is not printable.
        /// </summary>
        public static string ToXxd(byte[] b, int offset, int count)
        {
            var sb = new StringBuilder();
            var str = new StringBuilder(20);
            int i;
            for (i = 0; i < count; ++i) {
                if (i % 16 == 0)
                    sb.Append(zpadhex(i, 8) + ": ");
                sb.Append(zpadhex(b[i + offset], 2));
                if (i % 2 == 1)
                    sb.Append(' ');
                char c = (char)b[i + offset];
                // Bytes above 127 print as '.' even if the char cast would make a letter.
                if (isprint(c) && b[i+offset] <= 127)
                    str.Append(c);
                else
                    str.Append('.');
                if (i % 16 == 15) {
                    sb.Append(str.ToString());
                    sb.Append('\n');
                    str = new StringBuilder(20);
                }
            }

            // Pads a final partial row with two spaces per missing byte and one per missing pair,
            // so its text column lines up with full rows.
            if (i % 16 != 0) {
                while (i % 16 != 0) {
                    sb.Append("  ");
                    if (i % 2 == 1)
                        sb.Append(' ');
                    ++i;
                }
                sb.Append(str.ToString());
                sb.Append('\n');
            }

            return sb.ToString();
        }
    }
}
