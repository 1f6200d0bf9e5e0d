using System;
using System.Text;

namespace Zalsabex.Moo {
    /// <summary>
    /// Provides a byte array with an offset and count that allow it to be used like a stream.
    /// </summary>
    public sealed class MooContent
    {
        private byte[] _data;
        private int _offset;
        private int _count; 
        
        /// <summary>
        /// The byte stream.
        /// </summary>
        public byte[] Data
        {
            // Returns the internal array itself, not a copy. Read it only through Offset and
            // Count, because when it is shared with a caller the bytes outside that range belong
            // to the caller.
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// The byte offset into the data that represents the start of the byte stream.
        /// </summary>
        public int Offset
        {
            get
            {
                return _offset;
            }
        }

        /// <summary>
        /// The number of bytes starting from the offset that represent the byte stream/content.
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// Sets the content to the byte stream. This will copy the contents around.
        /// </summary>
        /// <param name="data">The byte stream that represents the content.</param>
        public void Set(byte[] data)
        {
            // A null array throws at data.Length before any field changes, so the previous content
            // stays in place.
            Set(data, 0, data.Length, true);
        }

        /// <summary>
        /// Sets the content to the byte stream. This optionally copies the byte stream.
        /// </summary>
        /// <param name="data">The byte stream that represents the content.</param>
        /// <param name="copy_data">Whether to copy the incoming byte stream.</param>
        public void Set(byte[] data, bool copy_data)
        {
            Set(data, 0, data.Length, copy_data);
        }

        /// <summary>
        /// Sets the content to the byte stream. This will copy the contents around.
        /// </summary>
        /// <param name="data">The byte stream that represents the content.</param>
        /// <param name="offset">The beginning offset of the content within the byte stream.</param>
        /// <param name="count">The length of the content within the byte stream.</param>
        public void Set(byte[] data, int offset, int count)
        {
            Set(data, offset, count, true);
        }

        /// <summary>
        /// Sets the content to the byte stream. This optionally copies the byte stream.
        /// </summary>
        /// <param name="data">The byte stream that represents the content.</param>
        /// <param name="offset">The beginning offset of the content within the byte stream.</param>
        /// <param name="count">The length of the content within the byte stream.</param>
        /// <param name="copy_data">Whether to copy the incoming byte stream.</param>
        public void Set(byte[] data, int offset, int count, bool copy_data)
        {
            // if the user wishes to copy the data, copy it
            if (copy_data)
            {
                // create a local buffer based on the incoming data
                _data = new byte[count];

                // set the required fields
                _offset = 0;
                // A copy always starts at zero. For example, Set(buf, 10, 4) leaves a 4-byte array
                // with Offset 0 and Count 4.
                _count  = count;

                // copy the data from the incoming buffer to the local buffer
                Buffer.BlockCopy(data, offset, _data, 0, count);
            }
            else
            {
                // set the required fields
                _data   = data;
                // The caller's array is kept as it is, so later writes to it show through Data and
                // AsString.
                _offset = offset;
                _count  = count;
            }
        }

        /// <summary>
        /// Sets the content to the byte stream of the specified string encoded using UTF8 encoding.
        /// This will copy the contents around.
        /// </summary>
        /// <param name="data">The string to encode.</param>
        public void Set(string data)
        {
            Set(data, null);
        }

        /// <summary>
        /// Sets the content to the byte stream of the specified string encoded using the specified encoding.
        /// This will copy the contents around.
        /// </summary>
        /// <param name="data">The string to encode.</param>
        /// <param name="encoding">The encoding to be used to convert the string; this can be <c>null</c> in which case UTF8 is used.</param>
        public void Set(string data, Encoding encoding)
        {
            // GetBytes already returns a new array, so the copy made by Set(byte[]) only
            // duplicates it. "héllo" in UTF8 gives 6 bytes.
            Set((encoding ?? Encoding.UTF8).GetBytes(data));
        }
        
        /// <summary>
        /// Returns a string representation of this object using UTF8 decoding.
        /// </summary>
        public string AsString()
        {
            return AsString(null);
        }

        /// <summary>
        /// Returns a string representation of this object using the specified decoding.
        /// </summary>
        /// <param name="encoding">The encoding to be used when converting the object; this can be <c>null</c> in which case UTF8 is used.</param>
        public string AsString(Encoding encoding)
        {
            // Before any Set, _data is still null and this call throws.
            return (encoding ?? Encoding.UTF8).GetString(_data, _offset, _count);
        }
        
        /// <summary>
        /// Returns a deep copy of this content.
        /// </summary>
        public MooContent Clone()
        {
            MooContent content = new MooContent();
            // Uses the copying overload, so the clone owns a buffer holding only the
            // Offset..Offset+Count range, even when this instance shares a caller's array.
            content.Set(_data, _offset, _count);
            return content;
        }
    }
}
