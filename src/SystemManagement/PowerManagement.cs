using System;
using System.Runtime.InteropServices;

namespace Agilent.Cdf.Api.SystemManagement
{
    /// <summary>
    /// Wraps the OS SetSystemPowerState call for shutting down or rebooting the device.
    /// </summary>
    public static class PowerManagement
    {
        /// <summary>
        /// Flags   Action
        /// 0x00020000  Turn off the system.
        /// 0x00080000  The system will be rebooted as a hard/cold boot.
        /// 0x00100000  Puts the system in a low power idle state.
        /// 0x00200000  Puts the system in suspend mode.
        ///</summary>
        const int POWER_STATE_ON = 0x00010000;      // On
        const int POWER_STATE_OFF = 0x00020000;     // No power
        const int POWER_STATE_CRITICAL = 0x00040000;// Critical off
        const int POWER_STATE_BOOT = 0x00080000;    // Boot
        const int POWER_STATE_IDLE = 0x00100000;    // Idle
        const int POWER_STATE_SUSPEND = 0x00200000; // Suspend 
        const int POWER_STATE_RESET = 0x00800000;   // state is being lost
        const int POWER_FORCE = 0x00001000;         // forceful power state change

        static class NativeMethods
        {
            /// <summary>
            /// The P/Invoke targets coredll, so these calls only work on the embedded OS that
            /// provides it.
            /// </summary>
            [DllImport("coredll", SetLastError = true)]
            public extern static void SetSystemPowerState(
            [MarshalAs(UnmanagedType.LPWStr)] string psState,
            int StateFlags,
            int Options );
        }

        [Serializable]
        public enum ShutdownForceFlag : int
        {
            Normal = 0,
            Force = 0x00000001
        }

        public static void ShutdownSystem(ShutdownForceFlag force)
        {
            int poweroffFlag = POWER_STATE_OFF;
            CallExitApi(poweroffFlag, force);
        }

        public static void RebootSystem(ShutdownForceFlag force)
        {
            // Reboot asks for the reset state rather than the boot state listed in the summary
            // above.
            int rebootFlag = POWER_STATE_RESET;
            CallExitApi(rebootFlag, force);
        }

        private static void CallExitApi(int sdFlag, ShutdownForceFlag force)
        {
            // Force passes the forceful-change option; Normal passes 0 and leaves it to the
            // system.
            if (force == ShutdownForceFlag.Force)
                NativeMethods.SetSystemPowerState(null, sdFlag, POWER_FORCE);
            else
                NativeMethods.SetSystemPowerState(null, sdFlag, 0);
        }
    }
}
