using System;

using Agilent.Cdf.Api;
using System.Runtime.CompilerServices;

namespace Agilent.Cdf.Api.Portability
{
    internal abstract class AgilentWaitHandle : System.Threading.WaitHandle
    {
        /// <summary>
        /// Waits for a signal for the specified amount of time.
        /// </summary>
        /// <param name="handle">The handle to wait on.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds.</param>
        /// <returns><c>true</c> if the handle when signaled before the timeout expired; otherwise false.</returns>
        public static bool WaitOne(AgilentWaitHandle handle, int millisecondsTimeout)
        {
            // Negative timeouts are rejected because the uint cast would make them very long
            // waits.
            if (millisecondsTimeout < 0)
            {
                throw new ArgumentOutOfRangeException("millisecondsTimeout", "millisecondsTimeout must be positive");
            }
            // Only a normal signal counts as true; timeout, abandoned and failure all return
            // false.
            return NativeMethods.WaitForSingleObject(handle.Handle, (uint)millisecondsTimeout) == NativeMethods.Wait.Object;
        }

        /// <summary>
        /// Waits until any of the handles is signaled.
        /// </summary>
        /// <param name="waitHandles">The wait handles.</param>
        public static void WaitAny(AgilentWaitHandle[] waitHandles)
        {
            // build the parameter
            IntPtr[] handles = new IntPtr[waitHandles.Length];

            for (int i = 0; i < handles.Length; i++)
            {
                handles[i] = waitHandles[i].Handle;
            }

            // wait for any object to signal -- no timeout
            NativeMethods.WaitForMultipleObjects(handles, false, -1);
        }

        #region --- Native Methods -------------------------------------------------

        internal static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "CreateEvent", SetLastError = true)]
            private static extern IntPtr CECreateEvent(IntPtr lpEventAttributes, Int32 bManualReset, Int32 bInitialState, string lpName);

            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]
            private static extern Int32 CECloseHandle(IntPtr hObject);

            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "EventModify", SetLastError = true)]
            private static extern Int32 CEEventModify(IntPtr hEvent, UInt32 function);

            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
            private static extern UInt32 CEWaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);

            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "WaitForMultipleObjects", SetLastError = true)]
            private static extern Int32 CEWaitForMultipleObjects(UInt32 nCount, IntPtr[] lpHandles,
              [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
                                                         Boolean fWaitAll, UInt32 dwMilliseconds);

            public static IntPtr CreateEvent(bool bManualReset, bool bInitialState, String lpName)
            {
                return CECreateEvent(IntPtr.Zero, Convert.ToInt32(bManualReset),
                  Convert.ToInt32(bInitialState), lpName);
            }

            public static Int32 CloseHandle(IntPtr hObject)
            {
                return CECloseHandle(hObject);
            }

            /// <summary>
            /// Sets the specified event object state to nonsignaled.
            /// </summary>
            /// <param name="hEvent">The h event.</param>
            public static bool ResetEvent(IntPtr hEvent)
            {
                // Windows CE provides set and reset through EventModify with these function codes,
                // not separate exports.
                return Convert.ToBoolean(CEEventModify(hEvent, (UInt32)EventFlags.Reset));
            }

            /// <summary>
            /// Sets the specified event object to the signaled state.
            /// </summary>
            /// <param name="hEvent">The h event.</param>
            public static bool SetEvent(IntPtr hEvent)
            {
                return Convert.ToBoolean(CEEventModify(hEvent, (UInt32)EventFlags.Set));
            }

            /// <summary>
            /// Waits for single object.
            /// </summary>
            /// <param name="hHandle">The h handle.</param>
            /// <param name="dwMilliseconds">The dw milliseconds.</param>
            public static Wait WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds)
            {
                return (Wait)CEWaitForSingleObject(hHandle, dwMilliseconds);
            }

            /// <summary>
            /// Waits for multiple objects.
            /// </summary>
            /// <param name="Handles">The array of handles.</param>
            /// <param name="WaitForAll">if set to <c>true</c> [wait for all].</param>
            /// <param name="Timeout">The timeout.</param>
            public static Wait WaitForMultipleObjects(IntPtr[] Handles, bool WaitForAll, int Timeout)
            {
                return (Wait)(UInt32)CEWaitForMultipleObjects((UInt32)Handles.Length, Handles, WaitForAll, (UInt32)Timeout);
            }

            #region --- Enum Defintions ------------------------------------------------

            private enum EventFlags
            {
                Pulse = 1,
                Reset = 2,
                Set = 3
            }

            public enum Wait : uint
            {
                Object = 0x00000000,
                Abandoned = 0x00000080,
                Failed = 0xFFFFFFFF

            }

            #endregion
        }
        #endregion
    }

    internal static class AgilentEnum
    {
        public static Array GetValues(Type enumType)
        {
            return OpenNETCF.Enum2.GetValues(enumType);
        }

        public static object Parse(Type enumType, string value, bool ignoreCase)
        {
            return OpenNETCF.Enum2.Parse(enumType, value, ignoreCase);
        }

        public static string GetName(Type enumType, object value)
        {
            return OpenNETCF.Enum2.GetName(enumType, value);
        }
    }
}
