using System;
using Microsoft.Win32;

namespace Agilent.Cdf.Api.Portability
{
    /// <summary>
    /// Helpers that stand between the framework and what differs from one .NET platform to another.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// Creates the exception for an argument out of its range, with its actual value.
        /// </summary>
        public static Exception CreateArgumentOutOfRangeException(string paramName, object actualValue, string message)
        {
            return new ArgumentOutOfRangeException(paramName, actualValue, message);
        }

        /// <summary>
        /// True when the program runs on the emulator rather than on the instrument: the DWORD IsEmulator
        /// under HKLM\SOFTWARE\Agilent is not 0.
        /// </summary>
        public static bool IsEmulator()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Agilent"))
            {
                return (int)key.GetValue("IsEmulator") != 0;
            }
        }
    }
}
