using System;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The state the LAN status indicator shows.
    /// </summary>
    public enum LanStatus
    {
        /// <summary>The LAN works.</summary>
        Normal,
        /// <summary>The instrument identifies itself (the LXI identify indication).</summary>
        [Obsolete("Use LanStatusManager.BroadcastStartIdentify and BroadcastStopIdentify.")]
        Identify
    }
}
