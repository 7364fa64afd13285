using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using OpenNETCF;
using System.Reflection;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// Class used to access the SecureStreams of Secure Storage
    /// </summary>
    /// <remarks>
    /// <para>
    /// Do not attempt to Clear() the Common SecureStream.
    /// </para>
    /// 
    /// </remarks>
    internal class TallalorCryptoStream : Stream
    {
        #region Crypto Stream structure layout
        const int CryptoKeySize = 32; // 256 bits
        const int CryptoIVSize = 16;  // 128 bits
        const int HashKeySize = 32; // 256 bits
        const int HashIVSize = 16;  // 128 bits

        const int CryptoKeyOffset = 0;
        const int CryptoIVOffset = CryptoKeyOffset + CryptoKeySize;
        const int HashKeyOffset = CryptoIVOffset + CryptoIVSize;
        const int HashIVOffset = HashKeyOffset + HashKeySize;
        #endregion

        #region public properties

        internal static string NullCommonValue
        {
            get { return c_nullCommonValue; }
        }

        public bool SimpleSerialization
        {
            set
            {
                m_simpleSerialization = value;
            }
            get
            {
                return m_simpleSerialization;
            }
        }

        #endregion

        #region Constructor & Class variables

        private SecureStreamId m_streamID = SecureStreamId.Crypto;
        private const string c_nullCommonValue = "0";

        private MemoryStream m_msEncrypt;
        private MemoryStream m_msDecrypt;
        private ISecureStream m_issEncrypt;
        private ISecureStream m_issDecrypt;
        private MemoryStream m_readStream;
        private static byte[] s_eraseKey = new byte[CryptoKeySize];
        private static byte[] s_eraseIV = new byte[CryptoIVSize];
        private static InvalidOperationException s_noSecureStreamException = new InvalidOperationException("Could not find/load a Secure Storage stream.");
        private bool m_simpleSerialization;
        private string m_noDataErrorMessage = "";
        private static Object s_cryptoStreamLock = new Object();
        private static SecureStreamBackup s_secureStreamBackup;
        private MemoryStream m_msEncrypted;
        private static StreamCounter[] m_counters;

        /// <summary>
        /// TallalorCryptoStream - opens stream identified by streamID.
        /// </summary>
        /// <param name="streamID">Stream identifying enum - this describes how the SecureStream is viewed in the Programming Guide.</param>
        /// 
        public TallalorCryptoStream(SecureStreamId streamID)
        {
            ValidateSignature.ValidateAssembly(this.GetType().Assembly, ValidateSignature.ValidationType.self);
            ValidateSignature.ValidateAssembly(Assembly.GetCallingAssembly(), ValidateSignature.ValidationType.caller);
            m_streamID = streamID;
            s_secureStreamBackup = new SecureStreamBackup();
            s_secureStreamBackup.Init(streamID);

            m_noDataErrorMessage = "Couldn't get usable data from backup and got error decrypting licensing data stream " + SecureStorage.StreamName(m_streamID) + "; have hardware repaired.";
        }
#endregion

        #region Stream members

        /// <summary>
        /// Gets a value indicating whether the current stream supports reading. Always 'true'.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the current stream supports seeking. True once data has been read.
        /// </summary>
        /// <value></value>
        public override bool CanSeek
        {
            get
            {
                if (m_readStream == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current stream supports writing. Always true.
        /// </summary>
        public override bool CanWrite
        {
            get { return true; }
        }


        /// <summary>
        /// Clears the SecureStream.  Destroys existing contents.
        /// </summary>
        /// <exception cref="InvalidOperationException">Attempt to Clear() the Common SecureStream.</exception>
        public void Clear()
        {
            if (m_streamID == SecureStreamId.Common)
                throw new InvalidOperationException("Cannot Clear the Common SecureStream");

            lock (s_cryptoStreamLock)
            {
                if (m_issEncrypt != null)
                    m_issEncrypt.Clear();
                else if (m_issDecrypt != null)
                    m_issDecrypt.Clear();
                else
                {
                    ISecureStream iss = GetApplicableSecureStream(m_streamID, false, true);
                    if (iss != null)
                    {
                        iss.Clear();
                        iss.Close();
                        iss = null;
                    }
                    else
                        throw s_noSecureStreamException;
                }
                if (m_msEncrypt != null)
                    m_msEncrypt.SetLength(0);
                if (m_msEncrypted != null)
                {
                    m_msEncrypted.Close();
                    m_msEncrypted = null;
                }
                if (m_readStream != null)
                    m_readStream.SetLength(0);

                s_secureStreamBackup.WriteStreamContentsToBackup(new byte[0], m_streamID);
            }
        }

        /// <summary>
        /// Closes the current stream and releases any resources (such as sockets and file handles) associated with the current stream. 
        /// </summary>
        public override void Close()
        {
            lock (s_cryptoStreamLock)
            {
                if (m_msEncrypt != null)
                {
                    if (m_issEncrypt == null)
                    {
                        m_issEncrypt = GetApplicableSecureStream(m_streamID, false, true);
                        if (m_issEncrypt == null)
                            throw s_noSecureStreamException;
                    }

                    if (m_msEncrypt.Length > 0)
                    {
                        int stmCounterValue;
                        if (m_streamID == SecureStreamId.Common)
                        {
                            m_issEncrypt.Close();
                            m_issEncrypt = null;
                            m_msEncrypt.Close();
                            m_msEncrypt = null;

                            throw new InvalidOperationException("Cannot Write to the Common SecureStream");
                        }

                        if (m_msEncrypted == null || m_msEncrypted.Length == 0)
                            m_msEncrypted = new MemoryStream(CompressAndEncrypt(m_msEncrypt));
                        s_secureStreamBackup.WriteStreamContentsToBackup(m_msEncrypted.ToArray(), m_streamID);

                        try
                        {
                            m_issEncrypt.Position = 0;
                            stmCounterValue = ReadStreamCounter(m_issEncrypt);
                            m_issEncrypt.Write(m_msEncrypted.ToArray(), 0, (int)m_msEncrypted.Length);
                            m_issEncrypt.Flush();
                            WriteStreamCounter(m_issEncrypt, stmCounterValue);
                        }
                        catch (TallalorInternalBufferOverflowException)
                        {
                            EventLogHelper.WriteEntry("Attempted to write more data to " + SecureStorage.StreamName(m_streamID) + " than would fit.",
                                EventLogEntryType.Error, 1);
                        }
                        m_msEncrypted.Close();
                        m_msEncrypted = null;
                    }
                    else
                    {
                        if (m_streamID != SecureStreamId.Common)
                        {
                            // empty stream, clear the SecureStream
                            m_issEncrypt.Clear();
                        }
                        s_secureStreamBackup.WriteStreamContentsToBackup(new byte[0], m_streamID);
                    }
                    m_msEncrypt.Close();
                    m_msEncrypt = null;
                    if (m_issEncrypt != null)
                    {
                        m_issEncrypt.Close();
                        m_issEncrypt = null;
                    }
                }

                if (m_msDecrypt != null)
                {
                    m_msDecrypt.Close();
                    m_msDecrypt = null;
                    if (m_issDecrypt != null)
                    {
                        m_issDecrypt.Close();
                        m_issDecrypt = null;
                    }

                    if (m_readStream != null)
                    {
                        m_readStream.Close();
                    }
                }
            }
        }

        private byte[] CompressAndEncrypt(MemoryStream msToEncrypt)
        {
            if (SimpleSerialization)
                return msToEncrypt.ToArray();

            byte[] cryptBuffer = new byte[0];
            msToEncrypt.Position = 0;
            byte[] buffer = CompressMemoryStream(msToEncrypt);

            using (RijndaelManaged rjd = new RijndaelManaged())
            {
                if (m_issEncrypt == null && m_issDecrypt == null)
                {
                    rjd.Key = CryptoKeyLock;
                    rjd.IV = CryptoIVLock;
                }
                else
                {
                    rjd.Key = CryptoKeyNoLock;
                    rjd.IV = CryptoIVNoLock;
                }

#if CODE_ANALYSIS
                using (ICryptoTransform cryptTransform = rjd.CreateEncryptor())
                {
                    using (MemoryStream msCipher = new MemoryStream())
                    {
                        using (CryptoStream csCipher = new CryptoStream(msCipher, cryptTransform, CryptoStreamMode.Write))
                        {
                            csCipher.Write(buffer, 0, buffer.Length);
                            csCipher.FlushFinalBlock();
                            csCipher.Close();
                            cryptBuffer = msCipher.ToArray();
                        }
                    }
                }
                rjd.Key = s_eraseKey;
                rjd.IV = s_eraseIV;
#else
                try
                {
                    using (ICryptoTransform cryptTransform = rjd.CreateEncryptor())
                    {
                        using (MemoryStream msCipher = new MemoryStream())
                        {
                            using (CryptoStream csCipher = new CryptoStream(msCipher, cryptTransform, CryptoStreamMode.Write))
                            {
                                csCipher.Write(buffer, 0, buffer.Length);
                                csCipher.FlushFinalBlock();
                                csCipher.Close();
                                cryptBuffer = msCipher.ToArray();
                            }
                        }
                    }
                }
                finally
                {
                    rjd.Key = s_eraseKey;
                    rjd.IV = s_eraseIV;
                }
#endif
            }
            return cryptBuffer;
        }

        private byte[] CryptoIVLock
        {
            get
            {
                byte[] val;
                lock (s_cryptoStreamLock)
                {

                    val = CryptoIVNoLock;
                }
                return val;
            }
        }

        private byte[] CryptoKeyLock
        {
            get
            {
                byte[] val;
                lock (s_cryptoStreamLock)
                {
                    val = CryptoKeyNoLock;
                }
                return val;
            }
        }

        private MemoryStream DecryptStream(MemoryStream streamToDecrypt)
        {
            if (streamToDecrypt == null)
                return null;

            if (streamToDecrypt.Length > 0)
            {
                string error = "";

                try
                {
                    return DecryptData(streamToDecrypt);
                }
                catch (CryptographicException e)
                {
                    error = "Error decrypting licensing data from " + SecureStorage.StreamName(m_streamID) + "; details: " + e.Message;
                }
                catch (IOException e)
                {
                    error = "Error retrieving licensing data from " + SecureStorage.StreamName(m_streamID) + "; details: " + e.Message;
                }
                catch (FormatException e)
                {
                    error = "Error decompressing licensing data from " + SecureStorage.StreamName(m_streamID) + "; details: " + e.Message;
                }

                if (error.Length > 0)
                {
                    EventLogHelper.WriteEntry(error, EventLogEntryType.Error, 1);
                    return null; // that keeps lots of stuff from falling over
                }
            }
            return new MemoryStream();
        }

        /// <summary>
        /// Does nothing; written data is committed by Close().
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Must be called before Read() 
        /// </summary>
        internal void InitRead()
        {
            lock (s_cryptoStreamLock)
            {
                string error = "";
                try
                {
                    m_issDecrypt = GetApplicableSecureStream(m_streamID, true, true);
                    if (m_issDecrypt == null)
                        throw s_noSecureStreamException;
                    bool cryptoStreamOK = false;
                    try
                    {
                        m_issDecrypt.Position = 0;
                        m_msDecrypt = ReadSecureStream(m_streamID, m_issDecrypt);
                        cryptoStreamOK = true;
                    }
                    catch (IOException)
                    {
                        m_msDecrypt = new MemoryStream();
                    }
                    catch (ArgumentException)
                    {
                        m_msDecrypt = new MemoryStream();
                    }

                    m_issDecrypt.Position = 0;
                    byte[] cryptoBytes = (byte[])m_msDecrypt.ToArray().Clone();

                    // need to keep a copy of it in case DecryptStream destroys it
                    using (MemoryStream copyForPossibleRecovery = new MemoryStream((byte[])m_msDecrypt.ToArray().Clone()))
                    {
                        using (MemoryStream decodedStream = DecryptStream(m_msDecrypt))
                        {
                            // if cryptoBytes is not 0 length and got normal results out of DecryptStream...
                            if (decodedStream == null)
                                cryptoStreamOK = false;

                            if (m_streamID == SecureStreamId.Common)
                            {
                                if (cryptoStreamOK)
                                {
                                    DeliverSecureStreamContents(decodedStream);
                                    return;
                                }
                                else
                                    error = "Failure to read Common SecureStream; have hardware repaired";
                            }
                            else
                            {
                                using (MemoryStream backupStream = s_secureStreamBackup.ReadStreamFromBackup(m_streamID))
                                {
                                    if (backupStream != null)
                                    {
                                        byte[] backupBytes = (byte[])backupStream.ToArray().Clone();
                                        using (MemoryStream copyForBackupRecovery = new MemoryStream((byte[])backupStream.ToArray().Clone()))
                                        {
                                            using (MemoryStream backupDecodedStream = DecryptStream(backupStream))
                                            {
                                                if (backupDecodedStream != null)
                                                {
                                                    if (cryptoStreamOK)
                                                    {
                                                        DeliverSecureStreamContents(decodedStream);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // this is the signal to recover from the backup again
                                                        error = m_noDataErrorMessage; // just so it's not blank
                                                        RecoverFromBackup(m_streamID, m_issDecrypt, copyForBackupRecovery.ToArray());
                                                        error = "";
                                                        DeliverSecureStreamContents(backupDecodedStream);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (cryptoStreamOK)
                                    {
                                        try
                                        {
                                            // restore the backup: the older copy, the one ReadStreamFromBackup read
                                            ISecureStream backupCopy = GetApplicableSecureStream(m_streamID, true, false);
                                            if (backupCopy == null)
                                                throw new IOException("Could not find/load the backup Secure Storage stream of " + SecureStorage.StreamName(m_streamID) + ".");
                                            try
                                            {
                                                RecoverFromBackup(m_streamID, backupCopy, copyForPossibleRecovery.ToArray());
                                            }
                                            finally
                                            {
                                                backupCopy.Close();
                                            }
                                            DeliverSecureStreamContents(decodedStream);
                                            return;
                                        }
                                        catch (IOException f)
                                        {
                                            // fall through to failure to decrypt message
                                            error = "Couldn't update essential backup licensing data on SecureStream: " + SecureStorage.StreamName(m_streamID) + "; details: " + f.Message;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(error))
                        error = m_noDataErrorMessage;

                    // go on to the exception
                    throw new IOException(error);
                }
                catch (IOException e)
                {
                    if (string.IsNullOrEmpty(error))
                        error = "Failure to read licensing data on SecureStream: " + SecureStorage.StreamName(m_streamID) + "; details: " + e.ToString();
                    EventLogHelper.WriteEntry(error, EventLogEntryType.Error, EventId.UnexpectedException);
                    throw new IOException(error);
                }
                finally
                {
                    if (m_issDecrypt != null)
                    {
                        m_issDecrypt.Close();
                        m_issDecrypt = null;
                    }
                }
            }
        }

        private void DeliverSecureStreamContents(MemoryStream secureStreamContents)
        {
            if (m_readStream != null)
                m_readStream.Close();

            m_readStream = new MemoryStream(secureStreamContents.ToArray());
        }

        private MemoryStream DecryptData(MemoryStream msToDecrypt)
        {
            if (SimpleSerialization)
                return msToDecrypt;

            msToDecrypt.Position = 0;
            byte[] buffer = new byte[msToDecrypt.Length * 110 / 100];

            int j = 0;
            using (RijndaelManaged rjd = new RijndaelManaged())
            {
                rjd.Key = CryptoKeyNoLock;
                rjd.IV = CryptoIVNoLock;

#if CODE_ANALYSIS
                using (ICryptoTransform cryptTransform = rjd.CreateDecryptor())
                {
                    using (CryptoStream csCipher = new CryptoStream(msToDecrypt, cryptTransform, CryptoStreamMode.Read))
                    {
                        int len = buffer.Length;
                        int n = 0;
                        do
                        {
                            n = csCipher.Read(buffer, j, len);
                            j += n;
                            len -= n;
                        } while (n > 0);
                        csCipher.Close();
                    }
                }
                rjd.Key = s_eraseKey;
                rjd.IV = s_eraseIV;
#else
                try
                {
                    using (ICryptoTransform cryptTransform = rjd.CreateDecryptor())
                    {
                        using (CryptoStream csCipher = new CryptoStream(msToDecrypt, cryptTransform, CryptoStreamMode.Read))
                        {
                            int len = buffer.Length;
                            int n = 0;
                            do
                            {
                                n = csCipher.Read(buffer, j, len);
                                j += n;
                                len -= n;
                            } while (n > 0);
                            csCipher.Close();
                        }
                    }
                }
                finally
                {
                    rjd.Key = s_eraseKey;
                    rjd.IV = s_eraseIV;
                }
#endif
            }
            return DecompressBuffer(buffer, j);
        }


        /// <summary>
        /// Gets the length in bytes of the stream.
        /// </summary>
        /// <value>0 if no data has been read through this class.</value>
        public override long Length
        {
            get
            {
                if (m_readStream == null)
                    return 0;
                return m_readStream.Length;
            }
        }
        
        internal static byte[] NullHashKey
        {
            get { return s_eraseKey; }
        }

        internal static byte[] NullHashIV
        {
            get { return s_eraseIV; }
        }

        private byte[] CryptoKeyNoLock
        {
            get
            {
                if (m_issDecrypt != null && m_streamID == SecureStreamId.Crypto)
                    return m_issDecrypt.CryptoKey;
                if (m_issEncrypt != null && m_streamID == SecureStreamId.Crypto)
                    return m_issEncrypt.CryptoKey;

                ISecureStream cryptoStorage = GetApplicableSecureStream(SecureStreamId.Crypto, true, true);
                if (cryptoStorage != null)
                {
                    byte[] returnValue = cryptoStorage.CryptoKey;
                    cryptoStorage.Close();
                    cryptoStorage = null;
                    return returnValue;
                }
                else
                    throw s_noSecureStreamException;
            }
        }

        private byte[] CryptoIVNoLock
        {
            get
            {
                if (m_issDecrypt != null && m_streamID == SecureStreamId.Crypto)
                    return m_issDecrypt.CryptoIV;
                if (m_issEncrypt != null && m_streamID == SecureStreamId.Crypto)
                    return m_issEncrypt.CryptoIV;

                ISecureStream cryptoStorage = GetApplicableSecureStream(SecureStreamId.Crypto, true, true);
                if (cryptoStorage != null)
                {
                    byte[] returnValue = cryptoStorage.CryptoIV;
                    cryptoStorage.Close();
                    cryptoStorage = null;
                    return returnValue;
                }
                else
                    throw s_noSecureStreamException;
            }
        }

        internal static byte[] HashKey
        {
            get
            {
                lock (s_cryptoStreamLock)
                {
                    ISecureStream cryptoStorage = GetApplicableSecureStream(SecureStreamId.Crypto, true, true);
                    if (cryptoStorage != null)
                    {
                        byte[] returnValue = cryptoStorage.HashKey;
                        cryptoStorage.Close();
                        cryptoStorage = null;
                        return returnValue;
                    }
                    else
                        throw s_noSecureStreamException;

                }
            }
        }

        internal static byte[] HashIV
        {
            get
            {
                lock (s_cryptoStreamLock)
                {
                    ISecureStream cryptoStorage = GetApplicableSecureStream(SecureStreamId.Crypto, true, true);
                    if (cryptoStorage != null)
                    {
                        byte[] returnValue = cryptoStorage.HashIV;
                        cryptoStorage.Close();
                        cryptoStorage = null;
                        return returnValue;
                    }
                    else
                        throw s_noSecureStreamException;
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets the current position within the current stream. 
        /// </summary>
        /// <value></value>
        /// <exception cref="ObjectDisposedException">If no data yet read from Secure Storage in this class instance.</exception>
        public override long Position
        {
            get
            {
                if (m_readStream == null)
                    throw new ObjectDisposedException("m_readStream", "Position property is only valid between InitRead() and the next stream Close().");

                return m_readStream.Position;
            }
            set
            {
                if (m_readStream == null)
                    throw new ObjectDisposedException("m_readStream", "Position property is only valid between the first Read() and the next stream Close().");

                m_readStream.Position = value;
            }

        }

        internal int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read. 
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <exception cref="ArgumentOutOfRangeException">	offset is less than 0. -or- offset is greater than the length of buffer. -or- count is less than 0. -or- count is greater than the length of buffer.</exception>
        /// <exception cref="ArgumentNullException">buffer is null.</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
            {
                count = m_readStream.Read(buffer, offset, Math.Min(buffer.Length - offset, (int)m_readStream.Length));
                return count;
            }

            int extraData = m_readStream.Read(buffer, offset, count);
            return Math.Min(count, extraData);
        }

        /// <summary>
        /// Reads stream from secureStream, validating the hash based on knowledge of streamIdentifier.
        /// </summary>
        /// <param name="streamIdentifier">SecureStream identifier of which the SecureStream parameter was created to be an instance.</param>
        /// <param name="secureStream">SecureStream to read the contents of.</param>
        /// <returns>MemoryStream containing the contents of the SecureStream.</returns>
        private MemoryStream ReadSecureStream(SecureStreamId streamIdentifier, ISecureStream secureStream)
        {
            MemoryStream retval = new MemoryStream();
            int bytesToRead = -1;
            string errorMsg = "";

            try
            {
                bytesToRead = (int)secureStream.Length;
            }
            catch (System.OverflowException)
            {

                if (m_streamID == SecureStreamId.Common)
                {
                    throw new IOException("Common SecureStream is corrupt, have SecureStorage hardware repaired.");
                }

                errorMsg = "SecureStream " + SecureStorage.StreamName(m_streamID) + " length field is out of range, attempting recovery." ;
                throw new ArgumentException(errorMsg);
            }

            byte[] tempbytes = new byte[1000];

            try
            {
                bool firstReadZero = false;
                while (bytesToRead > 0)
                {
                    int numberRead = secureStream.Read(tempbytes, 0, Math.Min(bytesToRead, tempbytes.Length));
                    retval.Write(tempbytes, 0, numberRead);
                    bytesToRead -= numberRead;

                    if (numberRead < 5 && bytesToRead > 0)
                    {
                        if (numberRead == 0)
                        {
                            // probably hard drive failure, may as well bail..
                            if (firstReadZero)
                                throw new IOException("Persistent failure to progress in reading from: " + SecureStorage.StreamName(streamIdentifier));

                            firstReadZero = true;
                        }
                        Thread.Sleep(50); // give it a little time to catch up
                    }
                }
            }
            catch (System.ArgumentException e)
            {
                errorMsg = "Corrupt SecureStream " + SecureStorage.StreamName(streamIdentifier) + "encountered, will attempt to recover; details:" + e.Message;
                throw new ArgumentException(errorMsg);
            }
            catch (System.IO.IOException e)
            {
                errorMsg = "Unreadable SecureStream " + SecureStorage.StreamName(streamIdentifier) + "encountered, recovery is unlikely; details:" + e.Message;
                throw new IOException("Hardware failure on SecureStream: " + errorMsg);
            }

            return retval;
        }

        private static void RecoverFromBackup(SecureStreamId streamIdentifier, ISecureStream secureStream, byte[] backupStreamData)
        {
            string errorMsg = "";
            int backupBytesCount = backupStreamData.Length;

            try
            {
                secureStream.Clear();
                secureStream.Write(backupStreamData, 0, backupBytesCount);
                secureStream.Flush();
            }
            catch (System.IO.IOException)
            {
                errorMsg = "Hardware failure when restoring licensing data: " + SecureStorage.StreamName(streamIdentifier) + ", from backup database.";
            }
            catch (System.ArgumentException)
            {
                errorMsg = "Backup copy of licensing data: " + SecureStorage.StreamName(streamIdentifier) + ", is corrupt or has been tampered with; reinstall software.";
            }

            if (errorMsg.Length > 0)
            {
                EventLogHelper.WriteEntry(errorMsg, EventLogEntryType.Error, 1);
                
                throw new IOException(errorMsg);
            }

            try
            {
                byte[] readBackBytes = new byte[backupBytesCount];
                secureStream.Position = 0;
                int readBackBytesCount = secureStream.Read(readBackBytes, 0, readBackBytes.Length);
                errorMsg = "";
                if (readBackBytesCount == backupBytesCount)
                {
                    for (int i = 0; i < readBackBytes.Length; i++)
                    {
                        if (readBackBytes[i] != backupStreamData[i])
                        {
                            errorMsg = "Hardware failure, have hardware repaired.";
                            break;
                        }
                    }
                }
                else
                    errorMsg = "Hardware failure, have hardware repaired.";

            }
            catch (System.IO.IOException)
            {
                errorMsg = "Hardware failure when restoring licensing data " + SecureStorage.StreamName(streamIdentifier) + ", from backup database, repair hardware.";
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                EventLogHelper.WriteEntry(errorMsg, EventLogEntryType.Error, 1);

                throw new IOException(errorMsg);
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type System.IO.SeekOrigin indicating the reference point used to obtain the new position.</param>
        /// <returns>The new position within the current stream.</returns>
        /// <exception cref="ArgumentException">Never thrown.</exception>
        /// <exception cref="NotSupportedException"> Always thrown.</exception>
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException("Not supported.");
        }

        /// <summary>
        /// When overridden in a derived class, sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        /// <exception cref="ArgumentException">Never thrown.</exception>
        /// <exception cref="NotSupportedException"> Always thrown.</exception>
        public override void SetLength(long value)
        {
            throw new NotSupportedException("Not supported.");
        }

        private int getSize()
        {
            if (m_issDecrypt == null)
            {
                if (m_issEncrypt == null)
                {
                    m_issEncrypt = GetApplicableSecureStream(m_streamID, true, true);
                    if (m_issEncrypt != null)
                    {
                        int size = m_issEncrypt.Size;
                        m_issEncrypt.Close();
                        m_issEncrypt = null;
                        return size;
                    }
                    throw s_noSecureStreamException;
                }
                return m_issEncrypt.Size;
            }
            return m_issDecrypt.Size;
        }

        internal int Size
        {
            get
            {
                if (m_streamID == SecureStreamId.Crypto)
                {
                    lock (s_cryptoStreamLock)
                    {
                        return getSize();
                    }
                }
                return getSize();
            }
        }

        internal int TryCompressionFit()
        {
            if (m_msEncrypt == null || m_msEncrypt.Length <= 0)
            {
                throw new InvalidOperationException("TryCompressionFit(): no data found to compress");
            }

            m_msEncrypted = new MemoryStream(CompressAndEncrypt(m_msEncrypt));
            
            int desiredLen = 0;

            desiredLen = Size - (int)m_msEncrypted.Length;

            if (desiredLen < 0)
            {
                m_msEncrypt.Close();
                m_msEncrypt = null;
                m_msEncrypted.Close();
                m_msEncrypted = null;
            }

            return desiredLen;
        }

        internal void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }


        internal void Write(byte[] buffer, int count)
        {
            Write(buffer, 0, count);
        }

        /// <summary>
        /// Writes a sequence of bytes to the current stream and advances the position within this stream by the number of bytes written.
        /// 
        /// Sequential calls to Write() can be issued, but then final stream contents not committed until Close() called. 
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        /// <exception cref="ArgumentOutOfRangeException">offset is less than 0. -or- offset is greater than the length of buffer. -or- count is less than 0. -or- count is greater than the length of buffer.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_msEncrypt == null)
                m_msEncrypt = new MemoryStream();

            if (buffer != null)
            {
                m_msEncrypt.Write(buffer, offset, count);
                if (m_msEncrypted != null)
                {
                    m_msEncrypted.Close();
                    m_msEncrypted = null;
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "method is a no-op for WindowsCE, warning is only suppressed in CE")]
        private byte[] CompressMemoryStream(MemoryStream msToEncrypt)
        {
            return msToEncrypt.ToArray();
        }

        private static MemoryStream DecompressBuffer(byte[] wholeDecryptedBuffer, int compressedByteCount)
        {
            return new MemoryStream(wholeDecryptedBuffer, 0, compressedByteCount);
        }

        internal static int ReadStreamCounter(ISecureStream fsEncrypt)
        {
            if (fsEncrypt == null)
                return 0;

            IMirrorStream mirrorStream = (IMirrorStream)fsEncrypt;
            ITallalorFlashStreamEx flashStream = (ITallalorFlashStreamEx)mirrorStream.UnderlyingStream;
            return flashStream.ReadMetaData();
        }

        internal static void WriteStreamCounter(ISecureStream fsEncrypt, int savedValue)
        {
            IMirrorStream mirrorStream = (IMirrorStream)fsEncrypt;
            int myIndex = (int)mirrorStream.ActualStreamID;

            int theirCounter = -1;
            if (m_counters[myIndex].mirrorStreamIDCounter != -1)
            {
                ISecureStream otherFsEncrypt = SecureStreamFactory.CreateSecureStream((SecureStreamId)m_counters[myIndex].mirrorStreamIDCounter,
                    SecureStreamFactory.classSwitcher.None);
                theirCounter = ReadStreamCounter(otherFsEncrypt);
                if (otherFsEncrypt != null)
                    otherFsEncrypt.Close();
            }
            int greaterCounter = Math.Max(theirCounter, savedValue);
            int newGreaterCounter = greaterCounter + 1;
            ITallalorFlashStreamEx flashStream = (ITallalorFlashStreamEx)mirrorStream.UnderlyingStream;
            flashStream.WriteMetaData(newGreaterCounter);
        }

        internal struct StreamCounter
        {
            internal int mirrorStreamIDCounter;
        }

        private static void InitCounterValue(int mainIndex, int mirrorIndex)
        {
            m_counters[mainIndex].mirrorStreamIDCounter = mirrorIndex;
        }

        internal static ISecureStream GetApplicableSecureStream(SecureStreamId streamID, bool forReading, bool primaryCopy)
        {
            if (m_counters == null)
                InitStreamCounters();
            int enumIndex = (int)streamID;

            ISecureStream iss = SecureStreamFactory.CreateSecureStream(streamID,
                SecureStreamFactory.classSwitcher.None);

            IMirrorStream mirrorStream = (IMirrorStream)iss;
            if (mirrorStream != null)
                mirrorStream.ActualStreamID = streamID;

            if (m_counters[enumIndex].mirrorStreamIDCounter == -1)
            {
                // we must not track counters on this one, return the primary
                return iss;
            }

            int otherValue = m_counters[enumIndex].mirrorStreamIDCounter;
            ISecureStream issOther = SecureStreamFactory.CreateSecureStream((SecureStreamId)otherValue, SecureStreamFactory.classSwitcher.None);
            mirrorStream = (IMirrorStream)issOther;
            if (mirrorStream != null)
                mirrorStream.ActualStreamID = (SecureStreamId)otherValue;

            int metaDataPrimary = ReadStreamCounter(iss);
            int metaDataOther = ReadStreamCounter(issOther);

            if (forReading)
            {
                if (metaDataPrimary >= metaDataOther)
                {
                    if (primaryCopy)
                    {
                        if (issOther != null)
                            issOther.Close();
                        return iss;
                    }

                    if (iss != null)
                        iss.Close();
                    return issOther;
                }
                else
                {
                    if (primaryCopy)
                    {
                        if (iss != null)
                            iss.Close();
                        return issOther;
                    }

                    if (issOther != null)
                        issOther.Close();
                    return iss;
                }
            }
            
            // for writing...
            if (metaDataPrimary > metaDataOther)
            {
                if (primaryCopy)
                {
                    if (iss != null)
                        iss.Close();
                    return issOther;
                }

                if (issOther != null)
                    issOther.Close();
                return iss;
            }
            else
            {
                if (primaryCopy)
                {
                    if (issOther != null)
                        issOther.Close();
                    return iss;
                }

                if (iss != null)
                    iss.Close();
                return issOther;
            }
        }

        private static void InitStreamCounters()
        {
            int count = OpenNETCF.Enum2.GetNames(typeof(SecureStreamId)).Length;
            m_counters = new StreamCounter[count];

            InitCounterValue((int)SecureStreamId.Ats, (int)SecureStreamId.Mirror0);
            InitCounterValue((int)SecureStreamId.Mirror0, (int)SecureStreamId.Ats);
            InitCounterValue((int)SecureStreamId.Common, -1);
            InitCounterValue((int)SecureStreamId.SelfComplianceTest, (int)SecureStreamId.Mirror1);
            InitCounterValue((int)SecureStreamId.Mirror1, (int)SecureStreamId.SelfComplianceTest);
            InitCounterValue((int)SecureStreamId.AtsTransplant, (int)SecureStreamId.Mirror2);
            InitCounterValue((int)SecureStreamId.Mirror2, (int)SecureStreamId.AtsTransplant);
            InitCounterValue((int)SecureStreamId.Expansion1, (int)SecureStreamId.Mirror3);
            InitCounterValue((int)SecureStreamId.Mirror3, (int)SecureStreamId.Expansion1);
            InitCounterValue((int)SecureStreamId.Expansion2, (int)SecureStreamId.Mirror4);
            InitCounterValue((int)SecureStreamId.Mirror4, (int)SecureStreamId.Expansion2);
        }
#endregion
    }
}
