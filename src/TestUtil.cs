using System;

namespace Agilent.Cdf.Api
{
    /// <summary>
    /// This class is used for providing specialized information
    /// to the test harness.
    /// </summary>
    internal static class TestUtil
    {
        /// <summary>
        /// This event is called only in a unit test test fixture.
        /// </summary>
        public static event EventHandler OnCleanGlobalState;

        /// <summary>
        /// This method is only for a unit test test fixture.
        /// </summary>
        public static void CleanGlobalState()
        {
            // The handler is copied first, so a subscriber removed concurrently cannot cause a
            // null call.
            EventHandler handler = OnCleanGlobalState;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This event is called only in a unit test test fixture.
        /// </summary>
        public static event EventHandler OnRestoreInitialState;

        /// <summary>
        /// This method is only for a unit test test fixture.
        /// </summary>
        public static void RestoreInitialState()
        {
            EventHandler handler = OnRestoreInitialState;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
