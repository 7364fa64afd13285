namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// A secure stream: one copy of a stream of secure storage on its backend, with the key
    /// material that encrypts the streams.
    /// </summary>
    internal interface ISecureStream
    {
        /// <summary>Length of the stored data.</summary>
        long Length { get; }

        /// <summary>Position within the stored data.</summary>
        long Position { get; set; }

        /// <summary>Size of the data area: the most the stream can hold.</summary>
        int Size { get; }

        /// <summary>Reads stored data from the position on.</summary>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>Writes data at the position; its end becomes the stored length.</summary>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>Commits written data.</summary>
        void Flush();

        /// <summary>Releases the stream.</summary>
        void Close();

        /// <summary>Erases the stored data.</summary>
        void Clear();

        /// <summary>Key that encrypts the stream data.</summary>
        byte[] CryptoKey { get; }

        /// <summary>IV that encrypts the stream data.</summary>
        byte[] CryptoIV { get; }

        /// <summary>Key of the stream hashes.</summary>
        byte[] HashKey { get; }

        /// <summary>IV of the stream hashes.</summary>
        byte[] HashIV { get; }
    }
}
