namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// Sizes of the LXI password kept in secure storage.
    /// </summary>
    internal static class LxiPasswordConstants
    {
        /// <summary>Bytes reserved for the LXI password in the Cal stream.</summary>
        internal const int Length = 32;
    }
}
