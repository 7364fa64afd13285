/*
 * Builder<T> holds a fixed-size array of structs along with a count of valid elements, and derived
 * classes create it either filled with one default value or copied from an existing array. Callers
 * read and write elements through the indexer and can swap the whole array, either by reference or
 * as a clone. ReadFromFile fills a byte buffer supplied by the caller from a region of a file and
 * records how many bytes it read. Capacity and MaxLength both report the array size, while Length
 * reports the count.
 */
using System;
using System.IO;

namespace Agilent.Cdf.Api.DataModel
{
    /// <summary>
    /// Abstract builder class. Supports array of structs.
    ///
    ///
    /// Member notes :  elements (not the array) are  implicitly initialized to
    /// zero when objects are created.  (Non-member, for example local, data
    /// must be explicitly initialized to zero)
    /// </summary>
    public abstract class Builder<T> where T : struct
    {
        /// <summary>
        /// Backing array whose size is the capacity; SetDataReference and SetData replace it
        /// wholesale and leave m_length unchanged.
        /// </summary>
        internal T[] m_data;
        /// <summary>
        /// Starts at 0; the copy constructor sets it to the full list length, each indexed write
        /// increments it, and ReadFromFile sets it to the byte count.
        /// </summary>
        internal int m_length = 0;

        /// <summary>
        /// MaxLength of all builders is m_data.length
        /// </summary>
        public int Capacity
        {
            get
            {
                return m_data.Length;
            }
        }

        /// <summary>
        /// Returns the number of valid elements in this.m_data
        /// </summary>
        public int Length
        {
            get
            {
                return m_length;
            }
        }

        /// <summary>
        /// Returns the length of this.m_data.  This can be a different number than the
        /// Length property.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return m_data.Length;
            }
        }

        /// <summary>
        /// Gets the value at position=index
        /// </summary>
        internal T this[int index]
        {
            get
            {
                if (m_data.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                // The index is checked against the whole array, not against Length: with capacity
                // 4 and Length 1, index 3 is still accepted.
                if (index < 0 || index >= m_data.Length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                return m_data[index];
            }

            set
            {
                if (m_data.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                else if (index < 0 || index >= m_data.Length)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                else
                {
                    m_data[index] = value;
                    // Every successful write adds one to the count, so writing index 0 twice on a
                    // capacity-3 builder gives Length 2.
                    ++m_length;
                    // Once the count would exceed capacity it restarts at 1, so the fourth write
                    // on a capacity-3 builder leaves Length at 1.
                    if (m_length > m_data.Length)
                    {
                        m_length = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Allocate an array of size 'defCapacity' with every element set to 'defaultValue'.
        /// </summary>
        /// <param name="defCapacity"></param>
        protected Builder(int defCapacity, T defaultValue)
        {
            // A negative defCapacity makes the allocation throw, and zero gives an empty array on
            // which the indexer always throws. Length stays 0 here even though every slot holds
            // defaultValue.
            m_data = new T[defCapacity];

            // Fill every element with the default value
            for (int i = 0; i < defCapacity; i++)
            {
                m_data[i] = defaultValue;
            }
        } // Constructor

        /// <summary>
        /// Copy Constructor
        /// </summary>
        protected Builder(T[] list)
        {
            System.Diagnostics.Debug.Assert(list != null);

            // A separate array is allocated so that later changes to list do not reach this
            // builder.
            m_data = new T[list.Length];

            Array.Copy(list, m_data, list.Length);

            // Every copied element counts as valid.
            m_length = list.Length;
        } //Copy Constructor

        /// <summary>
        /// Provide read access to underlying array
        /// with out the overhead of copying
        /// </summary>
        public T[] GetDataReference()
        {
            System.Diagnostics.Debug.Assert(m_data != null);

            // This is the live array, so writes through it change the builder without changing
            // Length.
            return m_data;
        }

        /// <summary>
        /// Set the internal reference
        /// without copying
        /// </summary>
        public void SetDataReference(T[] data)
        {
            // The caller's array is kept as is, so the caller's later changes show up here; if it
            // is null, Capacity and the indexer will throw later.
            m_data = data;
        }

        /// <summary>
        /// Get a copy of the underlying array
        /// </summary>
        public T[] GetData()
        {
            // Because T is a struct, the clone holds its own copies of the element values.
            return (T[])m_data.Clone();
        }

        /// <summary>
        /// Copy the contents of given array into this array
        /// </summary>
        public void SetData(T[] data)
        {
            m_data = (T[])data.Clone();
        }

        /// <summary>
        /// INTERNAL (only accessible in CDF Core).
        /// Read from  a file into a payload.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", Justification = "Ignore all Globalization for now. Per Suppression list.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Ignore all Globalization for now. Per Suppression list.")]
        internal void ReadFromFile(byte[] data, string filename, int fileOffset, int length)
        {
            Stream mystream = null;
            try
            {
                // FileShare.ReadWrite lets other handles keep the file open for reading and
                // writing while this read runs.
                mystream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                mystream.Seek(fileOffset, SeekOrigin.Begin);
                int readLength = 0;
                int toRead = length;
                while (toRead > 0)
                {
                    // Read may return fewer bytes than requested, so the loop resumes at
                    // readLength until length bytes have arrived; data must have room for length
                    // bytes starting at index 0.
                    int r = mystream.Read(data, readLength, toRead);

                    // A zero return means the file ended early. For example, a 100-byte file read
                    // at offset 90 for 20 bytes throws after 10 bytes, with 10 left.
                    if (r <= 0)
                    {
                        throw new EndOfStreamException(String.Format("End of stream reached with {0} bytes left to read", toRead));//NOXLATE
                    }
                    toRead -= r;
                    readLength += r;
                }
                // The bytes go into the caller's data buffer, not m_data; only the count is stored
                // here.
                m_length = readLength;
                if (readLength != length)
                {
                    throw new IOException("Error reading data into PayloadImageBuilder: not all bytes read");
                }
            }
            catch (IOException e)
            {
                throw e;
            }
            finally
            {
                // Ensure that the file gets closed
                if (mystream != null)
                {
                    // Runs on success and on any exception, so the file handle is always released.
                    mystream.Close();
                }
            }
        }
    }
}
