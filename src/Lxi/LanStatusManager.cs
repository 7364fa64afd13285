namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// Keeps the LAN status of the instrument, turns the LXI identify indication on and off, and
    /// tells the registered handlers when the status changes.
    /// </summary>
    public static class LanStatusManager
    {
        private static readonly object s_lock = new object();
        private static LanStatus s_currentLanStatus = LanStatus.Normal;
        private static LanStatusDetect s_lanStatusNotifications;

        /// <summary>
        /// The status the LAN status indicator shows
        /// </summary>
        public static LanStatus CurrentLanStatus
        {
            get { lock (s_lock) { return s_currentLanStatus; } }
        }

        /// <summary>
        /// Adds a handler called on each change of the LAN status.
        /// </summary>
        public static void AddLanStatusNotifications(LanStatusDetect handler)
        {
            lock (s_lock) { s_lanStatusNotifications += handler; }
        }

        /// <summary>
        /// Removes a handler added by AddLanStatusNotifications.
        /// </summary>
        public static void RemoveLanStatusNotifications(LanStatusDetect handler)
        {
            lock (s_lock) { s_lanStatusNotifications -= handler; }
        }

        /// <summary>
        /// Turns the identify indication on and tells the handlers.
        /// </summary>
        public static void BroadcastStartIdentify()
        {
            #pragma warning disable 618
            // Ignore: Identify is obsolete
            Broadcast(LanStatus.Identify);
            #pragma warning restore 618
        }

        /// <summary>
        /// Turns the identify indication off and tells the handlers.
        /// </summary>
        public static void BroadcastStopIdentify()
        {
            Broadcast(LanStatus.Normal);
        }

        private static void Broadcast(LanStatus status)
        {
            LanStatusDetect handlers;
            lock (s_lock)
            {
                s_currentLanStatus = status;
                handlers = s_lanStatusNotifications;
            }
            if (handlers != null)
            {
                handlers();
            }
        }
    }
}
