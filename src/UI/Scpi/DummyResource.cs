namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// A message catalog whose only text is its argument; the <see cref="ScpiDebugger"/> puts the
    /// marked-up command in place of a custom message with it.
    /// </summary>
    public enum DummyResource
    {
        /// <summary>
        /// {0}
        /// </summary>
        AsIs
    }
}
