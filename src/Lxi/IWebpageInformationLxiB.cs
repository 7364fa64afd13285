namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The instrument's description for the LXI web pages, with its precision time (IEEE 1588) support.
    /// </summary>
    public interface IWebpageInformationLxiB : IWebpageInformation
    {
        /// <summary>Whether the instrument shows Precision Time Protocol V2 information.</summary>
        bool PtpV2Enabled { get; }
    }
}
