using System;
using System.IO;
using System.Reflection;
using Agilent.Cdf.Api.Security;

namespace FieldFox
{
    #region FieldFox

    /// <summary>
    /// FieldFox secure stream class which implements 
    /// Agilent.Cdf.Api.Security.ISecureStream interface.
    /// </summary>
    [Obfuscation(Feature = "trigger", Exclude = false)]
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = false)]
    internal class FieldFoxSecureStream :
        Stream,
        ISecureStream,
        IMirrorStream,
        ITallalorFlashStreamEx
    {
        private const int LengthFieldSize = 4;
        private const int CounterFieldSize = 4;

        #region [Fortification strengthening constants]
        private const int cryptoKeySize = 32;
        private const int cryptoKeyIVSize = 16;
        private const int hashKeySize = 32;
        private const int hashKeyIVSize = 16;
        #endregion

        private const int lastWriteableCryptoByteDelta = 100;

        private const String c_emulatedFileFolderName = "\\SecureStorage\\";
        private const String c_emulatedFileFolderPath = @"\FactoryData\SecureStorage\";
        private const String c_emulatedCommonStreamFolderPath = @"\Windows\";
        private System.IO.FileStream fStream;

        private static String m_fileDir;

        SecureStreamId m_streamID = SecureStreamId.Crypto;
        private static string[] m_path = new string[12];
        private static bool[] m_alreadyChangedFileAccess = new bool[m_path.Length];
        SecureStreamId m_ActualStreamID;

        private byte[] m_CryptoKey = new byte[cryptoKeySize];
        
        private byte[] m_CryptoIV = new byte[cryptoKeyIVSize];

        private byte[] m_HashKey = new byte[hashKeySize];

        private byte[] m_HashIV = new byte[hashKeyIVSize];
        
        private int m_cryptoStorageSize = 4096;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldFoxSecureStream"/> class.
        /// </summary>
        public FieldFoxSecureStream()
            : base()
        {
        }

        /// <summary>
        /// Gets the asynchronous read completion percentage.
        /// </summary>
        /// <value>The asynchronous read completion percentage.</value>
        public int AsynchReadCompletionPercentage
        {
            // Returns the crypto reserve constant (100), so both completion percentages always
            // report 100.
            get { return lastWriteableCryptoByteDelta; }
        }

        /// <summary>
        /// Gets the asynchronous write completion percentage.
        /// </summary>
        /// <value>The asynchronous write completion percentage.</value>
        public int AsynchWriteCompletionPercentage
        {
            get { return lastWriteableCryptoByteDelta; }
        }
               
        public bool AsynchSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Always throws a <see cref="NotSupportedException"/> since
        /// asynchronous I/O is not supported.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException("Not supported.");
        }

        /// <summary>
        /// Always throws a <see cref="NotSupportedException"/> since
        /// asynchronous I/O is not supported.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException("Not supported.");
        }

        /// <summary>
        /// Gets the size of the CAL secure storage.
        /// </summary>
        /// <value>
        /// Returns the size of the CAL secure storage.
        /// </value>
        public int CalStorageSize 
        {
            get { return 512; } 
        }

        /// <summary>
        /// Returns true if stream is not open or supports reading.
        /// </summary>
        /// <value></value>
        /// <returns>Returns true if we are not open or can read data.</returns>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override bool CanRead
        {
            // A closed stream reports true for CanRead, CanSeek and CanWrite because Read and
            // Write reopen the file on demand.
            get { return this.fStream == null || this.fStream.CanRead; }
        }

        /// <summary>
        /// Returns true if stream is not open or supports seek.
        /// </summary>
        /// <value></value>
        /// <returns>Returns true if we are not open or support seeking.</returns>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override bool CanSeek
        {
            get { return this.fStream == null || this.fStream.CanSeek; }
        }

        /// <summary>
        /// Returns true if stream is not open or the underlying stream supports writing.
        /// </summary>
        /// <value></value>
        /// <returns>Returns true if we are not open or can write.</returns>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override bool CanWrite
        {
            get { return this.fStream == null || this.fStream.CanWrite; }
        }

        /// <summary>
        /// Erase the data in the stream to zero length.  
        /// </summary>
        public void Clear()
        {
            if (this.fStream != null)
            {
                // Truncates the physical file to zero bytes; a later ReadLength reads past the end
                // and fails the length check.
                fStream.Position = 0;
                fStream.SetLength(0);
            }
        }

        /// <summary>
        /// Closes the current stream.
        /// </summary>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override void Close()
        {
            if (this.fStream != null)
            {
                this.fStream.Close();
                // Nulling the handle lets Read and Write reopen the file later.
                this.fStream = null;
            }
        }

        /// <summary>
        /// Gets the crypto IV.
        /// </summary>
        /// <value>Returns the crypto IV.</value>
        public byte[] CryptoIV
        {
            get { return m_CryptoIV; }
        }

        /// <summary>
        /// Gets the crypto key.
        /// </summary>
        /// <value>Returns the crypto key.</value>
        public byte[] CryptoKey
        {
            get { return m_CryptoKey; }
        }
        		
        /// <summary>
        /// Gets the size of the crypto secure storage.
        /// </summary>
        /// <value>
        /// Returns the size of the crypto secure storage.
        /// </value>
        public int CryptoStorageSize
        {
            get { return m_cryptoStorageSize; }
            // Only this property changes; Size and Capacity do not use this value.
            set { m_cryptoStorageSize = value; }
        }

        /// <summary>
        /// Always throws a <see cref="NotSupportedException"/> since
        /// asynchronous I/O is not supported.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        public override int EndRead(IAsyncResult asyncResult)
        {
            throw new NotSupportedException("Not supported.");
        }

        /// <summary>
        /// Always throws a <see cref="NotSupportedException"/> since
        /// asynchronous I/O is not supported.
        /// </summary>
        /// <param name="asyncResult"></param>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            throw new NotSupportedException("Not supported.");
        }

        /// <summary>
        /// When overridden in a derived class, clears all buffers for this stream
        /// and causes any buffered data to be written to the underlying device.
        /// </summary>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override void Flush()
        {
            if (this.fStream != null)
            {
                this.fStream.Flush();
            }
        }
        				
		/// <summary>
        /// Gets the crypto Hash IV.
        /// </summary>
        /// <value>Returns the crypto Hash IV.</value>
        public byte[] HashIV
        {
            get { return m_HashIV; }
        }

        /// <summary>
        /// Gets the crypto Hash key.
        /// </summary>
        /// <value>Returns the crypto Hash key.</value>
        public byte[] HashKey
        {
            get { return m_HashKey; }
        }        

        /// <summary>
        /// Writes the crypto key, crypto IV, hash key and hash IV into the reserved area past Size,
        /// keeping length and position unchanged.
        /// </summary>
        private void InitFieldFoxStream()
        {
            // The length is captured first because writing the key material must not change the
            // data length that ReadLength reports.
            int length = this.ReadLength();
            long pos = fStream.Position;
            // Key material is placed right after the data region, so for Crypto (Capacity 7168,
            // Size 7064) the keys start at 7064 and occupy 7064..7159 (32+16+32+16 bytes).
            int CryptoKeyOffset = this.Size;
            int CryptoIVOffset = CryptoKeyOffset + m_CryptoKey.Length;
            int HashKeyOffset = CryptoIVOffset + m_CryptoIV.Length;
            int HashIVOffset = HashKeyOffset + m_HashKey.Length;
            fStream.Seek(CryptoKeyOffset, SeekOrigin.Begin);
            fStream.Write(m_CryptoKey, 0, m_CryptoKey.Length);
            fStream.Seek(CryptoIVOffset, SeekOrigin.Begin);
            fStream.Write(m_CryptoIV, 0, m_CryptoIV.Length);
            fStream.Seek(HashKeyOffset, SeekOrigin.Begin);
            fStream.Write(m_HashKey, 0, m_HashKey.Length);
            fStream.Seek(HashIVOffset, SeekOrigin.Begin);
            fStream.Write(m_HashIV, 0, m_HashIV.Length);
            // Rewrites the captured length into the length field after the key writes, then puts
            // the caller's position back.
            SetLength(length);
            fStream.Position = pos;
        }

        /// <summary>
        /// Gets the length of the stream.
        /// </summary>
        /// <value></value>
        /// <returns>Returns the length of the stream.</returns>
        /// <remarks>
        /// This property is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override long Length
        {
            // Throws InvalidOperationException when closed and OverflowException when the length
            // field is out of range.
            get { return this.ReadLength(); }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position value.</value>
        /// <remarks>
        /// This property is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override long Position
        {
            get
            {
                if (this.fStream != null)
                {
                    return this.fStream.Position;
                }
                else
                {
                    // A closed stream reports position 0, and setting the position while closed is
                    // ignored.
                    return 0;
                }
            }
            set
            {
                if (this.fStream != null)
                {
                    this.fStream.Position = value;
                }
            }
        }

        /// <summary>
        /// Reads bytes from the stream.
        /// </summary>
        /// <param name="buffer">The buffer where to store the characters.</param>
        /// <param name="offset">The location in buffer to begin storing the characters.</param>
        /// <param name="count">The maximum number of characters to read.</param>
        /// <returns>
        /// Returns the number of characters that have been read.
        /// The number of characters will be less than the number
        /// specified by count if all that many characters are
        /// not currently available, or the end of the stream is
        /// reached before any bytes were read.  The value return
        /// will be zero if the end of the stream has been reached
        /// and no more bytes will be able to be read.
        /// </returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int ret = 0;
            // Caps the request at the buffer size, but offset is not subtracted, so offset + count
            // must still fit the buffer.
            int maxCount = Math.Min(count, buffer.Length);
            // If the storage directory vanished, the cached handle is dropped and the directory
            // recreated before reopening the file.
            if (!Directory.Exists(m_fileDir))
            {
                if (this.fStream != null)
                {
                    this.fStream.Close();
                    this.fStream = null;
                }
                Directory.CreateDirectory(m_fileDir);
            }
            if (this.fStream == null)
            {
                // Reopened read-write: InitFieldFoxStream writes the key block for Crypto, and
                // ReadLength restores the file length.
                this.fStream = new System.IO.FileStream(m_path[(int)m_streamID], System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                if (m_streamID == SecureStreamId.Crypto)
                    InitFieldFoxStream();
            }
            int thisReadCount;
            // Reads stop at the recorded data length rather than the physical end of the file; the
            // length is re-read each pass.
            int toRead = (int)(this.ReadLength() - fStream.Position);
            while (toRead > 0 && maxCount > 0)
            {
                thisReadCount = fStream.Read(buffer, offset + ret, Math.Min(maxCount, toRead));
                if (thisReadCount <= 0)
                    break;
                ret += thisReadCount;
                maxCount -= thisReadCount;
                toRead = (int)(this.ReadLength() - fStream.Position);
            }
            return ret;
        }

        /// <summary>
        /// Reads the length field.
        /// </summary>
        /// <returns>The length of the file's data component.</returns>
        private int ReadLength()
        {
            if (this.fStream == null)
            {
                throw new InvalidOperationException("FieldFoxSecureStream is not open at ReadLength method call.");
            }
            long prev = fStream.Position;
            long pos = fStream.Length;
            byte[] bytes = new byte[LengthFieldSize];
            // The length field occupies the last LengthFieldSize bytes of the fixed Capacity, not
            // the end of the physical file, so reads here can land past a short file's end.
            fStream.Seek(Capacity - LengthFieldSize, SeekOrigin.Begin);
            fStream.Read(bytes, 0, LengthFieldSize);
            int length;
            try
            {
                if (Convert.ToInt16(bytes[3]) < 128)
                {
                    // Little-endian decode of the length field; bytes[3] must be below 128 so the
                    // result stays non-negative. Example: bytes 0x10,0x02,0x00,0x00 give 16 +
                    // 2*256 = 528.
                    length = Convert.ToInt32(bytes[0]) + Convert.ToInt32(bytes[1] * 256) + Convert.ToInt32(bytes[2] * 65536) + Convert.ToInt32(bytes[3] * 16777216);

                    fStream.Position = prev;
                    // A decoded length outside 0..Size is treated as corruption and falls through
                    // to the exception below, leaving Position restored but the file length
                    // untouched.
                    if (length >= 0 && length <= this.Size)
                    {
                        // Restores the file length captured before the field read, so reading the
                        // length never changes the physical file size.
                        fStream.SetLength(pos);
                        return length;
                    }
                }
            }
            catch (OverflowException ) {}
            // if we reach here, we've detected a corruption or a hardware failure, throw exception
            string exMessage = "Detected corruption or hardware failure on length field in SecureStorage stream: " + Agilent.Cdf.Api.Security.SecureStorage.StreamName(m_streamID);
            throw new OverflowException(exMessage);
        }

        /// <summary>
        /// Sets the stream's current position.
        /// </summary>
        /// <param name="offset">Position to set.</param>
        /// <param name="origin">Origin of position.</param>
        /// <returns>
        /// Returns the computed position.
        /// </returns>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (this.fStream != null)
            {
                return this.fStream.Seek(offset, origin);
            }
            else
            {
                throw new InvalidOperationException("FieldFoxSecureStream is not open at Seek property call.");
            }
        }

        /// <summary>
        /// Sets the length of the stream.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <remarks>
        /// This method is required to implement <see cref="Stream"/>.
        /// </remarks>
        public override void SetLength(long value)
        {
            if (this.fStream == null)
            {
                throw new InvalidOperationException("FieldFoxSecureStream is not open at SetLength method call.");
            }
            // Encodes the length little-endian into the four bytes read back by ReadLength.
            // Example: 528 becomes 0x10,0x02,0x00,0x00.
            Byte[] bytes = { Convert.ToByte(value % 256), Convert.ToByte(value / 256 % 256),
                             Convert.ToByte(value / 65536 % 256), Convert.ToByte(value / 16777216 % 256)};
            long pos = fStream.Position;
            // Writing at Capacity - LengthFieldSize extends a shorter file out to the full
            // Capacity, zero-filling the gap.
            fStream.Seek(Capacity - LengthFieldSize, SeekOrigin.Begin);
            fStream.Write(bytes, 0, bytes.Length);
            fStream.Position = pos;
        }

        /// <summary>
        /// Gets the size of the data storage region.
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get
            {
                switch (m_streamID)
                {
                    case SecureStreamId.Cal:
                    case SecureStreamId.CalMirror:
                        // Cal reserves the length field, the LxiPasswordConstants area and a
                        // 4-byte slot; with Capacity 512 the data region is 504 minus that
                        // password length.
                        return Capacity - 4 - LxiPasswordConstants.Length - 4;
                    case SecureStreamId.Common:
                        // 1024 - 4 - 4 = 1016 data bytes for Common.
                        return Capacity - LengthFieldSize - CounterFieldSize;
                    case SecureStreamId.Crypto:
                    case SecureStreamId.CryptoMirror:
                        // Crypto reserves lastWriteableCryptoByteDelta bytes for key material plus
                        // the 4-byte length field: 7168 - 100 - 4 = 7064.
                        return Capacity - lastWriteableCryptoByteDelta - 4;
                    case SecureStreamId.InstrSpecific:
                    case SecureStreamId.InstrSpecificMirror:
                    case SecureStreamId.Scratch1Pad:
                    case SecureStreamId.Scratch2Pad:
                    case SecureStreamId.ScratchPad1Mirror:
                    case SecureStreamId.ScratchPad2Mirror:
                        // 512 - 4 - 4 = 504 data bytes for InstrSpecific, 4088 for the scratch pads.
                        return Capacity - 4 - CounterFieldSize;
                    default:
                        // Stream IDs without a case, such as CommonMirror, get a zero-sized data
                        // region.
                        return 0;
                }
            }
        }

        /// <summary>
        /// Writes bytes to the stream.
        /// </summary>
        /// <param name="buffer">The buffer to read the characters from.</param>
        /// <param name="offset">The location in buffer to begin reading the characters.</param>
        /// <param name="count">The number of characters to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!Directory.Exists(m_fileDir))
            {
                if (this.fStream != null)
                {
                    this.fStream.Close();
                    this.fStream = null;
                }
                Directory.CreateDirectory(m_fileDir);
            }
            if (this.fStream == null)
            {
                // Reopened as Read does, so the stored data, keys and metadata stay in the file.
                this.fStream = new FileStream(m_path[(int)m_streamID], System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                if (m_streamID == SecureStreamId.Crypto)
                    InitFieldFoxStream();
            }
            fStream.Write(buffer, offset, count);
            // Every write makes the current position the new data length, so writing in the middle
            // truncates what follows.
            SetLength(fStream.Position);
        }

        #region ISecureStream Members

        /// <summary>
        /// The actual stream ID
        /// </summary>
        public SecureStreamId ActualStreamID
        {
            get
            {
                return m_ActualStreamID;
            }
            set
            {
                m_ActualStreamID = value;
            }
        }

        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <value></value>
        public System.IO.Stream UnderlyingStream
        {
            get { return this; }
        }

        /// <summary>
        /// Writes lxi secure storage open token meta data information.
        /// </summary>
        /// <param name="data">The meta data.</param>
        /// <returns>The meta data, or 0 if writing failed.</returns>
        public int WriteMetaData(int data)
        {
            const int metadataSize = 4;

            long initialPosition = Position;
            long initialLength = Length;
            // The metadata slot sits in the 4 bytes immediately before the length field, i.e.
            // outside the data region for Common and InstrSpecific.
            long newPosition = Capacity - LengthFieldSize - metadataSize;

            try
            {
                Seek(newPosition, SeekOrigin.Begin);
                byte[] metadata = BitConverter.GetBytes(data);
                // Write sets the length field to the new position, so the length is captured
                // beforehand and restored in the finally block.
                Write(metadata, 0, metadata.Length);
            }
            catch (Exception)
            {
                // Any failure is reported as 0, so a stored value of 0 cannot be told apart from a
                // failure by the return value alone.
                return 0;
            }
            finally
            {
                // Always runs, restoring both position and data length even when the write failed.
                Position = initialPosition;
                SetLength(initialLength);
            }

            return data;
        }

        public int ReadMetaData()
        {
            const int metadataSize = 4;

            long initialPosition = Position;
            long initialLength = Length;
            long newPosition = Capacity - LengthFieldSize - metadataSize;

            Seek(newPosition, SeekOrigin.Begin);

            byte[] metadata = new byte[metadataSize];
            // The slot lies past the recorded data length, where Read stops, so the file is read
            // directly.
            fStream.Read(metadata, 0, metadata.Length);

            // BitConverter uses the platform byte order, matching WriteMetaData's
            // BitConverter.GetBytes only on the same platform.
            int data = BitConverter.ToInt32(metadata, 0);

            Position = initialPosition;
            // Reapplies the captured length so reading the metadata leaves the length field as it
            // was.
            SetLength(initialLength);

            return data;
        }
        #endregion
        internal static string DeveloperMachinePathForStreamID(SecureStreamId streamID)
        {
            switch (streamID)
            {
                case SecureStreamId.Common:
                    {
                    // Common and CommonMirror live in a different folder from the other streams.
                    return  Path.Combine(c_emulatedCommonStreamFolderPath, "SS00"); 
                    }
                case SecureStreamId.Crypto: 
                    {
                        return Path.Combine(c_emulatedFileFolderPath,"SS01"); 
                    }
                case SecureStreamId.Cal: 
                    {
                    return  Path.Combine(c_emulatedFileFolderPath,"SS02"); 
                    }
               case SecureStreamId.InstrSpecific: 
                    {
                        return Path.Combine(c_emulatedFileFolderPath,"SS03"); 
                    }
                case SecureStreamId.Scratch1Pad: 
                    {
                    return  Path.Combine(c_emulatedFileFolderPath,"SS04"); 
                    }
                case SecureStreamId.Scratch2Pad: 
                    {
                    return  Path.Combine(c_emulatedFileFolderPath,"SS05"); 
                    }
                case SecureStreamId.CommonMirror: 
                    { 
                        return Path.Combine(c_emulatedCommonStreamFolderPath,"SSM00"); 
                    }
                case SecureStreamId.CryptoMirror: 
                    {
                        return Path.Combine(c_emulatedFileFolderPath,"SSM01"); 
                    }
                case SecureStreamId.CalMirror: 
                    {
                    return  Path.Combine(c_emulatedFileFolderPath,"SSM02"); 
                    }
                case SecureStreamId.InstrSpecificMirror: 
                    {
                        return Path.Combine(c_emulatedFileFolderPath,"SSM03"); 
                    }
                case SecureStreamId.ScratchPad1Mirror: 
                    {
                        return Path.Combine(c_emulatedFileFolderPath,"SSM04"); 
                    }
                case SecureStreamId.ScratchPad2Mirror: 
                    {
                        return Path.Combine(c_emulatedFileFolderPath,"SSM05"); 
                    }
                default:
                    // Every stream ID without a case here makes Init throw while filling the path
                    // table.
                    throw new ArgumentOutOfRangeException("streamID", "Invalid StreamID");
            }
        }

        /// <summary>
        /// Sets up the emulated file paths for all stream IDs, verifies access
        /// to the storage directory and opens the file of the given stream.
        /// </summary>
        /// <param name="streamIdentifier">The stream ID.</param>
        /// <returns></returns>
        [Obfuscation(Feature = "trigger", Exclude = false)]
        [Obfuscation(Feature = "renaming", Exclude = true)]
        public bool Init(SecureStreamId streamIdentifier)
        {
            // m_path and m_alreadyChangedFileAccess are static and shared by all instances; each
            // Init refills every path.
            m_streamID = streamIdentifier;
            m_path[(int)SecureStreamId.Cal] = DeveloperMachinePathForStreamID(SecureStreamId.Cal);
            m_path[(int)SecureStreamId.Common] = DeveloperMachinePathForStreamID(SecureStreamId.Common);
            m_path[(int)SecureStreamId.Crypto] = DeveloperMachinePathForStreamID(SecureStreamId.Crypto);
            m_path[(int)SecureStreamId.InstrSpecific] = DeveloperMachinePathForStreamID(SecureStreamId.InstrSpecific);
            m_path[(int)SecureStreamId.Scratch1Pad] = DeveloperMachinePathForStreamID(SecureStreamId.Scratch1Pad);
            m_path[(int)SecureStreamId.Scratch2Pad] = DeveloperMachinePathForStreamID(SecureStreamId.Scratch2Pad);
            m_path[(int)SecureStreamId.CalMirror] = DeveloperMachinePathForStreamID(SecureStreamId.CalMirror);
            m_path[(int)SecureStreamId.CommonMirror] = DeveloperMachinePathForStreamID(SecureStreamId.CommonMirror);
            m_path[(int)SecureStreamId.CryptoMirror] = DeveloperMachinePathForStreamID(SecureStreamId.CryptoMirror);
            m_path[(int)SecureStreamId.InstrSpecificMirror] = DeveloperMachinePathForStreamID(SecureStreamId.InstrSpecificMirror);
            m_path[(int)SecureStreamId.ScratchPad1Mirror] = DeveloperMachinePathForStreamID(SecureStreamId.ScratchPad1Mirror);
            m_path[(int)SecureStreamId.ScratchPad2Mirror] = DeveloperMachinePathForStreamID(SecureStreamId.ScratchPad2Mirror);

            // See if we have access to the file directory and test it by writing to it.
            m_fileDir = Path.GetDirectoryName(m_path[(int)m_streamID]);

            // This GUID-named file is never created here; the finally only deletes it if it
            // happens to exist.
            string testFileNotToBeCreated = m_fileDir + @"\" + Guid.NewGuid().ToString();

            try
            {
                if (CreateOrValidateTestDirectory(m_fileDir))
                {
                    // Write-then-read probe: writes one byte to a "test" file, reopens it and
                    // checks the same byte comes back.
                    fStream = new System.IO.FileStream(m_fileDir + "\\test", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                    fStream.SetLength(0);
                    byte[] buffer = new byte[] { (byte)68 };
                    fStream.Write(buffer, 0, 1);
                    byte[] verify = new byte[5];
                    fStream.Close();
                    fStream = new System.IO.FileStream(m_fileDir + "\\test", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                    int cnt = fStream.Read(verify, 0, 1);
                    if (cnt == buffer.Length && verify[0] == buffer[0])
                    {
                        fStream.Close();
                        fStream = null;
                    }
                    else
                    {
                        // NotSupportedException is not caught below, so a failed probe propagates
                        // out of Init; IO and access errors are swallowed instead.
                        throw new NotSupportedException("Not supported, test failed.");
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                if (fStream != null)
                {
                    fStream.Close();
                    fStream = null;
                }
                if(System.IO.File.Exists(testFileNotToBeCreated))
                    System.IO.File.Delete(testFileNotToBeCreated);
            }

            // Open the file now.
            bool condition;
            System.IO.FileMode mode = System.IO.FileMode.OpenOrCreate;
            do
            {
                // Shared, because choosing between the two copies opens a file that a stream of
                // the same id may still hold.
                fStream = new FileStream(m_path[(int)m_streamID], mode, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);

                // File access is changed only once per stream ID for the life of the process,
                // since the flag is static.
                if (!(m_alreadyChangedFileAccess[(int)m_streamID]))
                {
                    Agilent.Cdf.Api.Security.SecureStreamCommon.ChangeFileAccess(m_path[(int)m_streamID]);
                    m_alreadyChangedFileAccess[(int)m_streamID] = true;
                }

                // Don't care what it was, want it to be at most as large as the emulated capacity.
                if (fStream.Length > this.Capacity)
                {
                    fStream.Close();
                    mode = System.IO.FileMode.Create;
                    condition = true;
                }
                else
                {
                    mode = System.IO.FileMode.OpenOrCreate;
                    condition = false;
                }
            } while (condition);

            // The static flag means key material is written only on the first Crypto Init in the
            // process; Read and Write still rewrite it when they reopen.
            if ((m_streamID == SecureStreamId.Crypto) && (!initializedCryptoStream))
            {
                InitFieldFoxStream();
                initializedCryptoStream = true;
            }

            return true;
        }
        /// <summary>
        /// Shared across instances, so later Crypto instances skip the initial key write in Init.
        /// </summary>
        private static bool initializedCryptoStream = false;
        /// <summary>
        /// Returns the stream ID's maximum capacity.
        /// </summary>
        private int Capacity
        {
            get
            {
                switch (m_streamID)
                {
                    case SecureStreamId.Cal:
                    case SecureStreamId.CalMirror:
                        return 512;
                    case SecureStreamId.Common:
                        return 1024;
                    case SecureStreamId.Crypto:
                    case SecureStreamId.CryptoMirror:
                        return 7168;
                    case SecureStreamId.InstrSpecific:
                    case SecureStreamId.InstrSpecificMirror:
                        return 512;
                    case SecureStreamId.Scratch1Pad:
                    case SecureStreamId.Scratch2Pad:
                    case SecureStreamId.ScratchPad1Mirror:
                    case SecureStreamId.ScratchPad2Mirror:
                        return 4096;
                    default:
                        // Stream IDs without a case have Capacity 0, which puts the length field
                        // at offset -4.
                        return 0;
                }
            }
        }
	
	/// <summary>
        /// Create the directory structure and validate the access to the storage.
        /// </summary>
        /// <param name="testDirectoryPath"></param>
        /// <returns></returns>
        [System.Diagnostics.DebuggerNonUserCode]
        private static bool CreateOrValidateTestDirectory(string testDirectoryPath)
        {
            try
            {
                if (!Directory.Exists(testDirectoryPath))
                {
                    // Only IOException is turned into false; other exceptions, such as access
                    // denial, propagate to Init.
                    Directory.CreateDirectory(testDirectoryPath);
                }
                return true;
            }
            catch (System.IO.IOException)
            {
            }
            return false;
        }

    }
    #endregion
}
