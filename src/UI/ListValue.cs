/*
 * Presents a read-only window, given by an offset and a length, over a one-dimensional array of
 * primitives, enums or strings. The public constructors copy their input, and the internal ones
 * wrap a caller's array in place. Large primitive arrays are copied into a JaggedBuffer of
 * fixed-size segments; other arrays are cloned whole. Indexing, enumeration and CopyTo all add
 * m_offset and stop at m_length over m_buffer, whichever kind it is. FillBuffer hands out the raw
 * bytes one chunk per call; the caller advances the byte offset by each return value until it
 * returns 0.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// Defines an interface used to encapsulate a list of numeric or string values.  It
    /// can be implemented as an array or a ranged, non-allocated array (from some larger buffer).  
    /// This makes large collections, such as large readback arrays returned from an instrument more scalable. 
    /// </summary>
    [Serializable]
    public class ListValue : ICollection
    {
        #region Characteristics

        /// <summary>
        /// Set on every construction path and read by FillBuffer to size elements in bytes and by
        /// ToArray to type the result.
        /// </summary>
        private readonly Type m_elementType;

        #endregion

        #region Implementation details

        /// <summary>
        /// Wraps the caller's array without copying, so later writes to that array show through
        /// this instance. Unlike the public constructors, it takes the element type from the array
        /// without the primitive, enum or string check. For example, a 10-element array with offset
        /// 8 and length 3 fails the last check, since 11 is greater than 10.
        /// </summary>
        internal ListValue(Array array, int offset, int length, object syncObject)
	    {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (array.Rank != 1)
            {
                throw new ArgumentException("Array must be of rank 1.", "array");
            }
            if (offset < 0)
            {
                throw Utilities.CreateArgumentOutOfRangeException("offset", offset, "must be non-negative");
            }
            if (length < 0)
            {
                throw Utilities.CreateArgumentOutOfRangeException("length", length, "must be non-negative");
            }
            if (offset + length > array.Length)
            {
                throw new ArgumentException("offset + length cannot be greater than array.Count", "array");
            }

            m_buffer = array;
            m_offset = offset;
            m_length = length;
            m_elementType = array.GetType().GetElementType();
            // May be null; SyncRoot then falls back to the buffer's own SyncRoot.
            m_syncObject  = syncObject;
	    }

	    internal ListValue(Array array, int offset, int length)
            : this(array, offset, length, null)
        {
        }

        /// <summary>
        /// Holds either a plain Array (a clone, or the caller's array) or a JaggedBuffer. CopyTo
        /// and FillBuffer choose their path by testing which one it is.
        /// </summary>
        private IList m_buffer;
        /// <summary>
        /// When m_buffer is a JaggedBuffer, offset is 0 and length is the full count, so the window
        /// covers every element.
        /// </summary>
        private int m_offset;
        private int m_length;

        private object m_syncObject;

        #region serection-specific implementation details

        /// <summary>
        /// Read-only IList that splits one array into segments of at most BytesPerSegment bytes
        /// each. The members that would modify it throw NotSupportedException, and so do Contains
        /// and IndexOf.
        /// </summary>
        [Serializable]
        private class JaggedBuffer : IList
        {
            #region Constructors
            public JaggedBuffer(Array array)
            {
                m_length = array.Length;
                Type elementType = array.GetType().GetElementType();
                // Marshal.SizeOf reports a bool as its 4-byte marshalled size, so bool is forced
                // to 1 byte to match its size in a managed array.
                int elementByteLength = (elementType == typeof(bool)) ? 1 : Marshal.SizeOf(elementType);
                // For int (4 bytes): segment length is 16384 elements and segment byte length is
                // 65536. A 40000-element array gives (40000 + 16383) / 16384 = 3 segments.
                m_segmentLength = BytesPerSegment / elementByteLength;
                m_segmentByteLength = m_segmentLength * elementByteLength;
                m_numSegments = (m_length + m_segmentLength - 1) / m_segmentLength;
                m_segments = new Array[m_numSegments];
                if (m_numSegments > 0)
                {
                    int start = 0;
                    // Every segment except the last is full. The last takes the remainder, which
                    // is 40000 - 32768 = 7232 elements in the example above.
                    for (int i = 0; i < m_numSegments - 1; i++)
                    {
                        Array seg = m_segments[i] = Array.CreateInstance(elementType, m_segmentLength);
                        Array.Copy(array, start, seg, 0, m_segmentLength);
                        start += m_segmentLength;
                    }
                    int lastLength = array.Length - start;
                    Array lastSeg = Array.CreateInstance(elementType, lastLength);
                    Array.Copy(array, start, lastSeg, 0, lastLength);
                    m_segments[m_numSegments - 1] = lastSeg;
                }
            }
            #endregion

            #region IList methods and properties
            /// <summary>
            /// Finds the segment by dividing the index by the segment length. With int, index 20000
            /// maps to segment 1, position 3616.
            /// </summary>
            public object this[int index]
            {
                get
                {
                    int segment = index / m_segmentLength;
                    int segmentOffset = index % m_segmentLength;
                    return m_segments[segment].GetValue(segmentOffset);
                }
            }
            public bool IsReadOnly
            {
                get { return true; }
            }
            object System.Collections.IList.this[int index]
            {
                get { return this[index]; }
                set { throw new NotSupportedException("read-only list"); }
            }
            public void RemoveAt(int index)
            {
                throw new NotSupportedException("read-only list");
            }
            public void Insert(int index, object value)
            {
                throw new NotSupportedException("read-only list");
            }
            public void Remove(object value)
            {
                throw new NotSupportedException("read-only list");
            }
            public bool Contains(object value)
            {
                throw new NotSupportedException();
            }
            public void Clear()
            {
                throw new NotSupportedException("read-only list");
            }
            public int IndexOf(object value)
            {
                throw new NotSupportedException();
            }
            public int Add(object value)
            {
                throw new NotSupportedException("read-only list");
            }
            public bool IsFixedSize
            {
                get { return true; }
            }
            #endregion

            #region ICollection methods and properties
            /// <summary>
            /// Segments are laid end to end. Stepping by m_segmentLength matches each segment's
            /// size, because only the last segment can be shorter.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                int toIndex = index;
                for (int i = 0; i < m_numSegments; i++)
                {
                    Array segment = m_segments[i];
                    segment.CopyTo(array, toIndex);
                    toIndex += m_segmentLength;
                }
            }
            public bool IsSynchronized
            {
                get { return false; }
            }
            public int Count
            {
                get { return m_length; }
            }
            public object SyncRoot
            {
                // Uses the first segment's SyncRoot as the lock for the whole list.
                get { return m_segments[0].SyncRoot; }
            }
            #endregion

            #region IEnumerable methods
            public IEnumerator GetEnumerator()
            {
                return new Enumerator(this);
            }
            #endregion

            #region fields and private members
            private readonly int m_length;
            private readonly int m_segmentLength;
            private readonly int m_segmentByteLength;
            private readonly int m_numSegments;
            private readonly Array[] m_segments;
            #endregion

            /// <summary>
            /// Rebuilds a single flat array from the segments, typed from the first segment's
            /// element type.
            /// </summary>
            public Array ToArray()
            {
                Array retval = Array.CreateInstance(m_segments[0].GetType().GetElementType(), m_length);
                CopyTo(retval, 0);
                return retval;
            }
            
            /// <summary>
            /// Maps a byte offset over all of the data to the segment that holds it, and rewrites
            /// srcByteOffset to the byte position inside that segment. With int, offset 70000 gives
            /// segment 1, local offset 4464. It returns null once the offset lies past the last
            /// segment.
            /// </summary>
            public Array GetBuffer(ref int srcByteOffset)
            {
                if (srcByteOffset < 0)
                {
                    throw Portability.Utilities.CreateArgumentOutOfRangeException("srcByteOffset", srcByteOffset, "Must be non-negative.");
                }
                int segment = srcByteOffset / m_segmentByteLength;
                if (segment >= m_segments.Length)
                {
                    return null;
                }
                else
                {
                    srcByteOffset = srcByteOffset % m_segmentByteLength;
                    return m_segments[segment];
                }
            }

            /// <summary>
            /// Also serves as the threshold in the public constructor: a primitive array of at
            /// least this many bytes is segmented.
            /// </summary>
            public const int BytesPerSegment = 64 * 1024;

            #region enumerator
            /// <summary>
            /// Walks the segments in order. m_index1 selects the segment and m_index2 the element
            /// within it; m_index2 starts at -1 so that the first MoveNext lands on element 0.
            /// </summary>
            private sealed class Enumerator : IEnumerator
            {
                private Array[] m_segments;
                private Array m_segment;
                private int m_index1;
                private int m_index2;

                public Enumerator(JaggedBuffer listValue)
                {
                    this.m_segments = listValue.m_segments;
                    this.Reset();
                }

                public void Reset()
                {
                    m_index1 = 0;
                    m_index2 = -1;
                    m_segment = m_segments[0];
                }

                public object Current
                {
                    get { return m_segment.GetValue(m_index2); }
                }

                /// <summary>
                /// When the current segment is exhausted, it moves to the start of the next one.
                /// After the last segment it sets m_segment to null, so every later call returns
                /// false until Reset.
                /// </summary>
                public bool MoveNext()
                {
                    if (m_segment == null)
                    {
                        return false;
                    }
                    if (++m_index2 >= m_segment.Length)
                    {
                        if (++m_index1 >= m_segments.Length)
                        {
                            m_segment = null;
                            return false;
                        }
                        m_segment = m_segments[m_index1];
                        m_index2 = 0;
                    }
                    return true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Enumerates positions offset through offset + length - 1 of any IList, including a
        /// JaggedBuffer, through its indexer. ListValue.GetEnumerator uses it.
        /// </summary>
        private class ArraySegmentEnumerator : IEnumerator
        {
            private IList m_array;
            private int m_offset;
            private int m_length;
            private int m_currentOffset;

            internal ArraySegmentEnumerator(IList array, int offset, int length)
            {
                m_array = array;
                m_offset = offset;
                m_length = length;
                m_currentOffset = -1;
            }

            public object Current
            {
                get
                {
                    // Reading Current before the first MoveNext, or after MoveNext has returned
                    // false, throws.
                    if (m_currentOffset < 0 || m_currentOffset >= m_length)
                    {
                        throw new InvalidOperationException("tried to retrieve an element outside the bounds of the array");
                    }
                    return m_array[m_offset + m_currentOffset];
                }
            }

            public bool MoveNext()
            {
                return ++m_currentOffset < m_length;
            }

            public void Reset()
            {
                m_currentOffset = -1;
            }
        }
        #endregion

        #endregion

        #region Methods and properties

        #region constructors and operators
        /// <summary>
        /// Constructs a ListValue from an array.
        /// </summary>
        /// <param name="array">The array to use to construct this ListValue.</param>
        public ListValue(Array array)
            : this(null, ((array == null) ? typeof(string) : array.GetType().GetElementType()))
        {
            // The chained private constructor runs first. For a null array it is given
            // typeof(string), so its element-type check passes and the ArgumentNullException below
            // is the one reported.
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (array.Rank != 1)
            {
                throw new ArgumentException("Array must be of rank 1.", "array");
            }
            // The && keeps Buffer.ByteLength, which accepts only primitive arrays, from running on
            // string or enum arrays; enums are not IsPrimitive, so they are always cloned. With
            // int, 16384 elements (65536 bytes) are segmented, while 16383 elements are cloned.
            if (this.m_elementType.IsPrimitive && Buffer.ByteLength(array) >= JaggedBuffer.BytesPerSegment)
            {
                m_buffer = new JaggedBuffer(array);
            }
            else
            {
                // Cloning detaches this instance from later changes to the caller's array. The
                // elements are value types or strings, so a shallow copy is enough.
                m_buffer = (Array) array.Clone();
            }
            m_offset = 0;
            m_length = m_buffer.Count;
        }

        /// <summary>
        /// Checks only the element type and sets the buffer. The calling constructor must still set
        /// m_offset and m_length.
        /// </summary>
        private ListValue(IList privateBuffer, Type elementType)
        {
            if (!elementType.IsPrimitive && elementType != typeof(string) &&
                !elementType.IsEnum)
            {
                throw new ArgumentException("Array must contain a primitive datatype, enum, or string.", "elementType");
            }
            this.m_elementType = elementType;
            this.m_buffer      = privateBuffer;
        }

        /// <summary>
        /// Boxes one value into a one-element array of its runtime type; for example, 5 becomes an
        /// int[1].
        /// </summary>
        private static IList CreateBufferForValueType(ValueType value)
        {
            Array buffer = Array.CreateInstance(value.GetType(), 1);
            buffer.SetValue(value, 0);
            return buffer;
        }

        public ListValue(ValueType value) : this(CreateBufferForValueType(value), value.GetType())
        {
            this.m_offset = 0;
            this.m_length = m_buffer.Count;
        }

        /// <summary>
        /// Allows a single boxed value to be passed wherever a ListValue is expected; the result
        /// always has length 1.
        /// </summary>
        public static implicit operator ListValue(ValueType value)
        {
            return ListValue.FromValueType(value);
        }

        public static ListValue FromValueType(ValueType value)
        {
            return new ListValue(value);
        }

        public static explicit operator ValueType(ListValue bufferValue)
        {
            if (bufferValue == null)
            {
                throw new ArgumentNullException("bufferValue");
            }
            return bufferValue.ToValueType();
        }

        /// <summary>
        /// Only a window of exactly one element converts; any other length throws
        /// InvalidCastException.
        /// </summary>
        public ValueType ToValueType()
        {
            if (this.Length != 1)
            {
                throw new InvalidCastException("ListValue is wrong length to cast to a single ValueType.");
            }
            return (ValueType) this[0];
        }
        #endregion

        /// <summary>
        /// Lets code in the assembly reach the backing store and window start directly, for example
        /// to avoid a copy.
        /// </summary>
        internal IList InnerBuffer
        {
            get { return this.m_buffer; }
        }

        internal int InternalOffset
        {
            get { return this.m_offset; }
        }

        /// <summary>
        /// Adds m_offset, so index 0 is the first element of the window rather than of the backing
        /// buffer.
        /// </summary>
        public object this[int index]
        {
            get
            {
                if (index >= this.m_length)
                {
                    throw new IndexOutOfRangeException();
                }
                return this.m_buffer[this.m_offset + index];
            }
        }

        # region ICollection interface
        /// <summary>
        /// Retrieves the length of the BufferValue.
        /// </summary>
        public int Length
        {
            get { return this.m_length; }
        }

        /// <summary>
        /// Retrieves the type of elements the BufferValue contains.
        /// </summary>
        public Type ElementType
        {
            get { return this.m_elementType; }
        }

        /// <summary>
        /// Copies the ListValue elements into a new array.
        /// </summary>
        public Array ToArray()
        {
            Array retval = Array.CreateInstance(this.ElementType, this.Length);
            this.CopyTo(retval, 0);
            return retval;
        }

        /// <summary>
        /// Gets an enumerator which can enumerate the BufferValue.
        /// </summary>
        /// <returns>An enumerator which can enumerate this instance.</returns>
        public IEnumerator GetEnumerator()
        {
            return new ArraySegmentEnumerator(m_buffer, m_offset, m_length);
        }

        /// <summary>
        /// The explicit ICollection members forward to the protected members below.
        /// </summary>
        bool ICollection.IsSynchronized
        {
            get { return this.IsSynchronized; }
        }
        
        /// <summary>
        /// Retrieves a value indicating whether or not this instance is thread safe.
        /// </summary>
        protected bool IsSynchronized
        {
            get { return this.m_buffer.IsSynchronized; }
        }

        int ICollection.Count
        {
            get { return Count; }
        }

        protected int Count
        {
            get { return this.m_length; }
        }
        
        object ICollection.SyncRoot
        {
            get { return this.SyncRoot; }
        }

        protected object SyncRoot
        {
            get
            {
                // A sync object supplied through the internal constructor takes precedence over
                // the buffer's own lock.
                if (m_syncObject != null)
                    return m_syncObject;
                return this.m_buffer.SyncRoot;
            }
        }

        /// <summary>
        /// Copies the ListValue elements to a one-dimensional array.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            // A JaggedBuffer always spans the whole window, so it copies everything. A plain array
            // copies only the window, and does so while holding SyncRoot.
            if (this.m_buffer is JaggedBuffer)
            {
                this.m_buffer.CopyTo(array, index);
            }
            else
            {
                lock (this.SyncRoot)
                {
                    Array.Copy((Array) this.m_buffer, this.m_offset, array, index, this.m_length);
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Element size in bytes for raw copies. bool is 1 here, as in JaggedBuffer; char is
        /// refused.
        /// </summary>
        internal static int GetSizeOfType(Type type)
        {
            if (type == typeof(bool))
            {
                return 1;
            }
            else if (type == typeof(char))
            {
                throw new InvalidOperationException("This should not be used for char element type");
            }
            else
            {
                return Marshal.SizeOf(type);
            }
        }

        /// <summary>
        /// Copies raw bytes into buffer starting at index 0, beginning at srcByteOffset bytes past
        /// the window start, and returns the number copied, or 0 when nothing is left. For an int
        /// window with offset 2 and length 10: srcSize is 40 and dstByteOffset is 8. With
        /// srcByteOffset 16 and a 64-byte buffer, it copies min(64, 24) = 24 bytes starting at
        /// source byte 24.
        /// </summary>
        internal int FillBuffer(byte[] buffer, int srcByteOffset)
        {
            const int DST_OFFSET = 0;

            int srcSize, byteLength, dstByteOffset;

            Array src = this.m_buffer as Array;
            if (src != null)
            {
                srcSize = this.m_length * GetSizeOfType(m_elementType);
                dstByteOffset = this.m_offset * GetSizeOfType(this.m_elementType);
            }
            else
            {
                // On the segmented path, srcSize is only the current segment's size, so a single
                // call never crosses a segment boundary. With int, offset 70000 and an 8192-byte
                // buffer copies min(8192, 65536 - 4464) = 8192 bytes.
                src = ((JaggedBuffer)this.m_buffer).GetBuffer(ref srcByteOffset);
                if (src == null)
                {
                    return 0;
                }
                dstByteOffset = 0;
                srcSize = Buffer.ByteLength(src);
            }


            byteLength = Math.Min(Buffer.ByteLength(buffer), srcSize - srcByteOffset);

            // Zero or negative when srcByteOffset is at or past the end of the data.
            if (byteLength <= 0)
            {
                return 0;
            }

            Buffer.BlockCopy(src, srcByteOffset + dstByteOffset, buffer, DST_OFFSET, byteLength);
            return byteLength;
        }
    }
}
