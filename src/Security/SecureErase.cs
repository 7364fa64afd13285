using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security;
using Microsoft.Win32;
using System.Resources;

using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// This class contains the API detail to do a erase all.
    /// </summary>
    static public class SecureErase
	{
        /// <summary>
        /// API that invokes a secure erase.
        /// </summary>
        static public void EraseFlash(ProgressReporter pd)
        {
            // A native return value of 1 is turned into an InvalidOperationException; every other
            // return value is treated as success.
            int i = NativeMethods.SecureEraseWork(pd);
            if (i == 1)
            {
                throw new InvalidOperationException();
            }
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// The delegate is passed to native code, so it must stay referenced for the whole
            /// call.
            /// </summary>
            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll",EntryPoint="SecureEraseWork")]
            internal static extern int SecureEraseWork(ProgressReporter progress);
        }

        /// <summary>
        /// Define new type that will be used for my Delegate.
        /// This is a progress reporter implementation.
        /// </summary>
        public delegate void ProgressReporter(double percentDone, SecureErasePhase sePhase, SecureEraseError seError);
	}
}
