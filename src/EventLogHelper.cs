using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Supplement some missing functionality in the CF 1.0 version of the EventLog class.
	/// </summary>
	public static class EventLogHelper
	{
		/// <summary>
		/// Native method declarations
		/// </summary>
		static class NativeMethods
		{
			// Calls into the unmanaged layer
			#region DLL Imports
			[DllImport( "Agilent.Cdf.Api.Unmanaged.dll", EntryPoint = "WriteEvent" )]
			internal static extern int WriteEvent( string message, string source, int type, int eventId );
            
			[DllImport("coredll.dll", SetLastError=true)]
			internal static extern int GetModuleFileName(IntPtr hModule, StringBuilder lpFilename,
															int nSize);
			#endregion
		}

		/// <summary>
		/// Write an entry into Pocket PC's event logger.
		/// </summary>
		/// <param name="message">The message to write</param>
		/// <param name="type">A report type</param>
		/// <param name="eventId">The event ID to use in logging</param>
		[SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "type", Justification = "method is a no-op for CompactFramework, warning is only suppressed in CompactFramework")]
		[SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "message", Justification = "method is a no-op for CompactFramework, warning is only suppressed in CompactFramework")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Scope="member", MessageId="System.ArgumentOutOfRangeException.#ctor(System.String,System.String)", Justification = "We don't need to localize errors which indicate mis-use of CDF.")]
		public static void WriteEntry(string message, EventLogEntryType type, int eventId)
		{
			// quick sanity check
			if ( eventId > 9 && eventId < 8000 )
			{
				throw new ArgumentOutOfRangeException( "eventId", "Undefined CDF eventId." );
			}

			// Get our calling assembly's full path.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
			// A zero handle gives the path of the host executable, and its file name becomes the
			// event source.
			NativeMethods.GetModuleFileName(IntPtr.Zero, sb, 512);
			// Extract just the calling assembly's short name.
			string sourceName = System.IO.Path.GetFileNameWithoutExtension(sb.ToString());

			// Do the P/Invoke
			NativeMethods.WriteEvent( message, sourceName, (int)type, eventId );
		}

		public static void WriteEntry(string message, EventLogEntryType type, EventId eventId)
		{
			EventLogHelper.WriteEntry(message, type, (int)eventId);
		}
	}
}
