namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// A secure stream that is one of a pair of copies (primary and mirror).
    /// </summary>
    internal interface IMirrorStream
    {
        /// <summary>The stream id this copy was opened as.</summary>
        SecureStreamId ActualStreamID { get; set; }

        /// <summary>The stream that stores the copy; it carries the copy's metadata.</summary>
        System.IO.Stream UnderlyingStream { get; }
    }
}
