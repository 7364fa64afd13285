#if COMPACT_FRAMEWORK
using System.Diagnostics.CodeAnalysis;
#endif

namespace System.Threading
{
	/// <summary>
	/// This class is required in the Compact Framework.
	/// This is a shallow class that uses a Mutex in lieu of a proper ReaderWriterLock until such is available in CF.
	/// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
	public sealed class ReaderWriterLock
	{
		#region Fields
		Mutex m_mutex;
		#endregion

		#region Constructor
		public ReaderWriterLock()
		{
			m_mutex = new Mutex();
		}
		#endregion

		#region Methods
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "millisecondsTimeout", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
        public 
		    System.Threading.LockCookie UpgradeToWriterLock(int millisecondsTimeout)
		{
			return new System.Threading.LockCookie(0, false, false);
		}

		public void ReleaseWriterLock()
		{
			m_mutex.ReleaseMutex();
		}

		public void ReleaseReaderLock()
		{
			m_mutex.ReleaseMutex();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "lockCookie", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
        public
            void DowngradeFromWriterLock(ref System.Threading.LockCookie lockCookie)
		{
			// this stubbed out so that our code doesn't have to have an ifdef
			return;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "millisecondsTimeout", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
		public void AcquireWriterLock(int millisecondsTimeout)
		{
			m_mutex.WaitOne();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "millisecondsTimeout", Justification = "CF code only.  This Portability class is [going to be] internal and we just want the API to mostly match the FF version.")]
		public void AcquireReaderLock(int millisecondsTimeout)
		{
			m_mutex.WaitOne();
		}
		#endregion
	}
}
