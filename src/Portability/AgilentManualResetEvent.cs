/*
 * Wraps a native Win32 event as a wait handle. The constructor creates the event and exposes it
 * through a SafeWaitHandle that does not own it. Set signals the event, Reset clears it, WaitOne
 * blocks until it is signaled, and Close releases the native handle.
 */
using System;
using System.Threading;

namespace Agilent.Cdf.Api.Portability
{
    internal class AgilentManualResetEvent : AgilentWaitHandle
    {
        private IntPtr m_win32Event;

        public AgilentManualResetEvent(bool initialState)
        {
            this.m_win32Event = NativeMethods.CreateEvent(true, initialState, null);
            // Close frees the native event; the wait handle only refers to it.
            this.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(this.m_win32Event, false);
        }

        public bool Reset()
        {
            return NativeMethods.ResetEvent(this.m_win32Event);
        }

        public bool Set()
        {
            return NativeMethods.SetEvent(this.m_win32Event);
        }

        public override bool WaitOne()
        {
            // uint.MaxValue is the Win32 INFINITE timeout, so this blocks with no time limit, and
            // only a Wait.Object result counts as success.
            NativeMethods.Wait wait = NativeMethods.WaitForSingleObject(this.m_win32Event, uint.MaxValue);
            return wait == NativeMethods.Wait.Object;
        }

        public override void Close()
        {
            NativeMethods.CloseHandle(this.m_win32Event);
            // Close has already freed the native event, so the managed handle is marked invalid.
            this.Handle = WaitHandle.InvalidHandle;
        }

    }
}
