using System;
using System.IO;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// The standard secure stream: one stream id mapped onto its region of the secure-storage
    /// flash through <see cref="TallalorFlashHardware"/>. Streams of the same id share one mapped
    /// region (reference counted there); each object keeps its own position. The key material
    /// is the key block at the start of the flash's static area.
    /// </summary>
    internal class StandardSecureStorageStream :
        Stream,
        ISecureStream,
        IMirrorStream,
        ITallalorFlashStreamEx
    {
        #region Flash layout
        // Each stream id has a slot of half a sector; the region sizes include the driver's
        // length and metadata words.
        private const int c_slotSize = TallalorFlashHardware.FlashSectorSize / 2;
        private static readonly int[] s_regionSize = { 1024, 7168, 512, 512, 4096, 4096, 1024, 7168, 512, 512, 4096, 4096 };

        // Key block in the static area: CryptoKey 32 | CryptoIV 16 | HashKey 32 | HashIV 16
        private const int c_cryptoKeyOffset = 0;
        private const int c_cryptoIVOffset = 32;
        private const int c_hashKeyOffset = 48;
        private const int c_hashIVOffset = 80;
        private const int c_keyBlockSize = 96;
        #endregion

        private SecureStreamId m_streamID;
        private SecureStreamId m_actualStreamID;
        private bool m_open;
        private long m_position;

        /// <summary>
        /// Maps the stream's flash region, or joins the mapping another object of this id holds.
        /// </summary>
        /// <returns>False if the flash driver could not map the region.</returns>
        public bool Init(SecureStreamId streamIdentifier)
        {
            m_streamID = streamIdentifier;
            m_actualStreamID = streamIdentifier;
            int id = (int)streamIdentifier;
            if (TallalorFlashHardware.GetStream(id) == null)
            {
                int status = TallalorFlashHardware.InitializeStream(this, id,
                    TallalorFlashHardware.FlashAddress + id * c_slotSize, s_regionSize[id]);
                if (status != 0)
                {
                    TallalorFlashHardware.CloseStream(id);
                    return false;
                }
            }
            m_open = true;
            m_position = 0;
            return true;
        }

        private int Id
        {
            get
            {
                if (!m_open)
                {
                    throw new InvalidOperationException("StandardSecureStorageStream " + SecureStorage.StreamName(m_streamID) + " is not open.");
                }
                return (int)m_streamID;
            }
        }

        #region Stream members

        public override bool CanRead
        {
            get { return m_open; }
        }

        public override bool CanSeek
        {
            get { return m_open; }
        }

        public override bool CanWrite
        {
            get { return m_open; }
        }

        /// <summary>
        /// The stored length. A length outside the data area means corruption and throws
        /// <see cref="OverflowException"/>.
        /// </summary>
        public override long Length
        {
            get
            {
                int length = TallalorFlashHardware.GetStreamLength(Id);
                if (length < 0 || length > Size)
                {
                    throw new OverflowException("Detected corruption or hardware failure on length field in SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
                }
                return length;
            }
        }

        public override long Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            SeekFlash();
            int read = TallalorFlashHardware.Read(Id, buffer, offset, count);
            if (read < 0)
            {
                throw new IOException("Failure reading SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
            }
            m_position += read;
            return read;
        }

        /// <summary>
        /// Writes at the position; the end of the write becomes the stored length.
        /// </summary>
        /// <exception cref="TallalorInternalBufferOverflowException">The data goes past Size.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_position + count > Size)
            {
                throw new TallalorInternalBufferOverflowException("Attempted to write past the end of SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
            }
            SeekFlash();
            if (TallalorFlashHardware.Write(Id, buffer, offset, count) != 0)
            {
                throw new IOException("Failure writing SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
            }
            m_position += count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Current:
                    offset += m_position;
                    break;
                case SeekOrigin.End:
                    offset += Length;
                    break;
            }
            m_position = offset;
            return m_position;
        }

        /// <summary>
        /// Not supported: the stored length is set by writing.
        /// </summary>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("Not supported.");
        }

        public override void Flush()
        {
            if (TallalorFlashHardware.Flush(Id) != 0)
            {
                throw new IOException("Failure flushing SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
            }
        }

        /// <summary>
        /// Releases this object's hold on the mapped region; the last one unmaps it.
        /// </summary>
        public override void Close()
        {
            if (m_open)
            {
                m_open = false;
                TallalorFlashHardware.CloseStream((int)m_streamID);
            }
            base.Close();
        }

        private void SeekFlash()
        {
            if (TallalorFlashHardware.SetPosition(Id, (int)m_position) != m_position)
            {
                throw new IOException("Position " + m_position + " is outside SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
            }
        }

        #endregion

        #region ISecureStream Members

        /// <summary>
        /// The size of the data area.
        /// </summary>
        public int Size
        {
            get { return TallalorFlashHardware.GetStreamSize(Id); }
        }

        /// <summary>
        /// Erases the stream's region.
        /// </summary>
        public void Clear()
        {
            if (TallalorFlashHardware.Erase(Id) != 0)
            {
                throw new IOException("Failure erasing SecureStorage stream: " + SecureStorage.StreamName(m_streamID));
            }
            m_position = 0;
        }

        public byte[] CryptoKey
        {
            get { return KeyMaterial(c_cryptoKeyOffset, c_cryptoIVOffset - c_cryptoKeyOffset); }
        }

        public byte[] CryptoIV
        {
            get { return KeyMaterial(c_cryptoIVOffset, c_hashKeyOffset - c_cryptoIVOffset); }
        }

        public byte[] HashKey
        {
            get { return KeyMaterial(c_hashKeyOffset, c_hashIVOffset - c_hashKeyOffset); }
        }

        public byte[] HashIV
        {
            get { return KeyMaterial(c_hashIVOffset, c_keyBlockSize - c_hashIVOffset); }
        }

        private static byte[] KeyMaterial(int offset, int size)
        {
            byte[] keyBlock = new byte[c_keyBlockSize];
            if (TallalorFlashHardware.ReadStaticArea(keyBlock, 0, keyBlock.Length) != keyBlock.Length)
            {
                throw new IOException("Failure reading the SecureStorage key block from the static area.");
            }
            byte[] value = new byte[size];
            Array.Copy(keyBlock, offset, value, 0, size);
            return value;
        }

        #endregion

        #region IMirrorStream and ITallalorFlashStreamEx Members

        public SecureStreamId ActualStreamID
        {
            get { return m_actualStreamID; }
            set { m_actualStreamID = value; }
        }

        public Stream UnderlyingStream
        {
            get { return this; }
        }

        public int ReadMetaData()
        {
            return TallalorFlashHardware.ReadMetaData(Id);
        }

        /// <returns>The meta data, or 0 if writing failed.</returns>
        public int WriteMetaData(int data)
        {
            return (TallalorFlashHardware.WriteMetaData(Id, data) == 0) ? data : 0;
        }

        #endregion
    }
}
