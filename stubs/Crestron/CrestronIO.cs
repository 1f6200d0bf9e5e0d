// Stand-in for the SIMPL# streams (Crestron.SimplSharp.CrestronIO), each a .NET stream underneath.
using System.Text;

namespace Crestron.SimplSharp.CrestronIO
{
    public class Stream : System.IO.Stream
    {
        protected readonly System.IO.Stream Inner;

        public Stream(System.IO.Stream inner) { Inner = inner; }

        public override bool CanRead { get { return Inner.CanRead; } }
        public override bool CanSeek { get { return Inner.CanSeek; } }
        public override bool CanWrite { get { return Inner.CanWrite; } }
        public override long Length { get { return Inner.Length; } }
        public override long Position { get { return Inner.Position; } set { Inner.Position = value; } }
        public override void Flush() { Inner.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return Inner.Read(buffer, offset, count); }
        public override long Seek(long offset, System.IO.SeekOrigin origin) { return Inner.Seek(offset, origin); }
        public override void SetLength(long value) { Inner.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { Inner.Write(buffer, offset, count); }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public class MemoryStream : Stream
    {
        public MemoryStream() : base(new System.IO.MemoryStream()) { }
        public MemoryStream(byte[] buffer, int index, int count) : base(new System.IO.MemoryStream(buffer, index, count)) { }

        public byte[] ToArray() { return ((System.IO.MemoryStream)Inner).ToArray(); }
        public byte[] GetBuffer() { return ((System.IO.MemoryStream)Inner).GetBuffer(); }
    }

    public class BinaryWriter : System.IO.BinaryWriter
    {
        public BinaryWriter(Stream output, Encoding encoding) : base(output, encoding) { }
    }
}
