namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// A flash stream with one metadata word per copy: the generation counter that tells which
    /// copy of a stream is newer.
    /// </summary>
    internal interface ITallalorFlashStreamEx
    {
        /// <summary>Reads the metadata word.</summary>
        int ReadMetaData();

        /// <summary>Writes the metadata word; returns it, or 0 if writing failed.</summary>
        int WriteMetaData(int data);
    }
}
