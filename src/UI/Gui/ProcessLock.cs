using OpenNETCF.Threading;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Provides safe mechanisms for multiple GUI applications to access ports, devices and front panels
	/// simultaneously.  See each of the methods' documentation for an explanation on how to use them.
	/// 
	/// Please note: at this time only one GUI
	/// will successfully be able to open larger block operations to the library.  This means that one
	/// application must call the ProcessLock once before continuing and not release it until its block
	/// operations complete.  There is no way to "fairly" divide block access between multiple GUIs at
	/// this time.  Feedback on any such mechanism would be appreciated.
	/// </summary>
	internal static class ProcessLock
	{
        /// <summary>
        /// A Global\ named mutex is shared across sessions, so front-panel programs running
        /// anywhere on the machine wait on the same lock.
        /// </summary>
        static Mutex2 s_agilentMutex = Api.Portability.AgilentMutex.Create(false, @"Global\AgilentFrontPanelMutex");

        internal static void WaitOne()
		{
			try
			{
				s_agilentMutex.WaitOne();
			}
			catch (System.IO.IOException)
			{
                 // Mutex2.WaitOne() throws an IOException if it is a named mutex because of
                 // a bug in the CF WaitHandle class's WaitOne code (it should catch an IOException
                 // and throw a .NET abandoned exception, but doesn't).  One of us has to release the mutex
                 // and it may as well be the one that isn't getting doing anything anyway.
                 s_agilentMutex.ReleaseMutex();
                EventLogHelper.WriteEntry("Unexpected IOException thrown from named WaitOne() on named mutex", 
                    EventLogEntryType.Information, EventId.Diagnostic);
				throw;
			}
		}

		internal static void ReleaseMutex()
		{
			s_agilentMutex.ReleaseMutex();
		}
    }
}
