using System.IO;
using System.Security.Cryptography;
using Agilent.Cdf.Api.Security;

namespace Agilent.Cdf.Api.Security
{
    internal class SecureStreamBackup
    {
        private SecureStreamId m_streamID;

        /// <summary>Called internally to initialize an instance of the class.</summary>
        /// <param name="streamIdentifier">stream id</param>
        /// <returns>True if initialization successfull.</returns>
        internal bool Init(SecureStreamId streamIdentifier)
        {
            m_streamID = streamIdentifier;
            return true;
        }

        /// <summary>Reads a stream from a backup.</summary>
        /// <param name="streamID">Identifies the stream to read.</param>
        /// <returns>The stream containing the data that was read or null</returns>
        internal MemoryStream ReadStreamFromBackup(SecureStreamId streamID)
        {
            // The common area is never backed up; reads return null and writes are ignored for it.
            if (streamID == SecureStreamId.IDCommon)
            {
                return null;
            }

            ISecureStream stream = TallalorCryptoStream.GetApplicableSecureStream(streamID, true /* open readonly */, false);
            if (stream == null)
            {
                return null;
            }
            try
            {
	        byte[] byteStream = new byte[stream.Length];
            stream.Read(byteStream, 0, byteStream.Length);
		    return new MemoryStream(byteStream);        
            }
            finally
            {
                stream.Close();
            }
        }

        internal void WriteStreamContentsToBackup(byte[] memStreamData, SecureStreamId streamID)
        {
            if (streamID != SecureStreamId.IDCommon)
            {
                ISecureStream stream = TallalorCryptoStream.GetApplicableSecureStream(streamID, false /* not readonly */, false);
                if (stream == null)
                {
                    throw new IOException("Could not find/load the backup Secure Storage stream of " + SecureStorage.StreamName(streamID) + ".");
                }
                // The stream counter is read before writing; WriteStreamCounter then stores one
                // more than the larger of it and the other copy's counter.
                try
                {
                    int streamCounter = TallalorCryptoStream.ReadStreamCounter(stream);
                    stream.Write(memStreamData, 0, memStreamData.Length);
                    TallalorCryptoStream.WriteStreamCounter(stream, streamCounter);
                }
                finally
                {
                    stream.Close();
                }
            }
        }
    }
}
