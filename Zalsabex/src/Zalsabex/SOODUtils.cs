/*
 * Builds a binary SOOD packet in memory: the ASCII marker "SOOD", version byte 2, the caller's
 * type byte, then each dictionary entry as a length-prefixed key and value.
 */
using Crestron.SimplSharp.CrestronIO;
using System.Collections.Generic;

namespace Zalsabex
{
    static class SOODUtils
    {
        internal const byte TYPE_QUERY = (byte)'Q';
        internal const byte TYPE_RESPONSE = (byte)'R';

        internal static byte[] Build(byte type, Dictionary<string, string> args)
        {
            using (var m = new MemoryStream())
            using (var b = new BinaryWriter(m, System.Text.Encoding.UTF8))
            {
                // SOOD
                b.Write(new char[] { 'S', 'O', 'O', 'D' });

                // Version
                b.Write((byte)0x02);

                // Type
                b.Write(type);

                // Entries are written in the dictionary's enumeration order, each as a one-byte
                // key length followed by the UTF-8 key bytes.
                foreach (var a in args)
                {
                    var k = System.Text.Encoding.UTF8.GetBytes(a.Key);
                    b.Write((byte)k.Length);
                    b.Write(k);

                    // A null value is written as the length 0xFFFF with no value bytes after it.
                    if (a.Value == null)
                    {
                        // 0xffff
                        b.Write((byte)0xff);
                        b.Write((byte)0xff);
                    }
                    else
                    {
                        var v = System.Text.Encoding.UTF8.GetBytes(a.Value);
                        // The two-byte length is big-endian, so a 300-byte value gives 0x01 then
                        // 0x2C.
                        b.Write((byte)((v.Length & 0xff00) >> 8));
                        b.Write((byte)(v.Length & 0xff));
                        b.Write(v);
                    }
                }

                b.Flush();
                var d = m.ToArray();
                b.Close();
                m.Close();
                return d;
            }
        }
    }
}
