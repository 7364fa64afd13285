// Stand-in for OpenNETCF's Marshal2 (served by no registry): the member src/ calls, handed on to
// System.Runtime.InteropServices.Marshal.
using System;
using System.Runtime.InteropServices;

namespace OpenNETCF.Runtime.InteropServices
{
    /// <summary>
    /// Marshalling helpers that the Compact Framework lacked.
    /// </summary>
    public static class Marshal2
    {
        /// <summary>Copies a null-terminated string of the platform's default character set.</summary>
        public static string PtrToStringAuto(IntPtr ptr)
        {
            return Marshal.PtrToStringAuto(ptr);
        }
    }
}
