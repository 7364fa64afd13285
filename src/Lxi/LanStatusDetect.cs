namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// Called when the LAN status changes.
    /// </summary>
    public delegate void LanStatusDetect();
}
