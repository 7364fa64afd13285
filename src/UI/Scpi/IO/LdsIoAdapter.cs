using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// Base for every native driver connection: owns one driver handle, closes it once on dispose
	/// or finalize, and keeps registered callback delegates alive until then.
	/// </summary>
	internal abstract class LdsIoAdapter : IDisposable
	{
		#region Agilent.Cdf.Api.Unmanaged.dll function wrappers
		/// <summary>
		/// Every P/Invoke declaration in the adapters binds to this one native library, so renaming
		/// it here moves all of them together.
		/// </summary>
		internal const string s_TallalorInstIoInterface488dll = "Agilent.Cdf.Api.Unmanaged.dll";

		private class NativeMethods
		{
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibGetChar")]
			internal static extern short GpibGetChar(int handle);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibClose")]
			internal static extern void GpibClose(int handle);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibGetBlock")]
			internal static extern int GpibGetBlock(int handle,
				byte[] buffer,
				int bufsize);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibPutChar")]
			internal static extern void GpibPutChar(int handle,
				short data);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibPutBlock")]
			internal static extern void GpibPutBlock(int handle,
				byte[] buffer,
				int length);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibPutWait")]
			internal static extern void GpibPutWait(int handle);

			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibControl")]
			internal static extern int GpibControl(int handle,
				int[] opCode);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibStatus")]
			internal unsafe static extern int GpibStatus(int handle, int *status);

			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibSpollSet")]
			internal static extern void GpibSpollSet(int handle, byte bset);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibSpollClear")]
			internal static extern void GpibSpollClear(int handle, byte bclear);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibSpollRead")]
			internal static extern byte GpibSpollRead(int handle);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibSpollEnRead")]
			internal static extern byte GpibSpollEnRead(int handle);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibSpollEnSet")]
			internal static extern void GpibSpollEnSet(int handle, byte breg);

			/// <summary>
			/// The nine registration wrappers share one native entry point and differ only in
			/// delegate type, so each callback kind gets a correctly typed marshalled function
			/// pointer.
			/// </summary>
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterDCASFunction(Int32 handle,
				char[] name,
				DCASDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterDeadlockFunction(Int32 handle,
				char[] name,
				DeadlockDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterDriverErrorFunction(Int32 handle,
				char[] name,
				DriverErrorDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterGetFunction(Int32 handle,
				char[] name,
				GETDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterInterrFunction(Int32 handle,
				char[] name,
				InterrDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterMACFunction(Int32 handle,
				char[] name,
				MACDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterRLCFunction(Int32 handle,
				char[] name,
				RLCDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterSRQCFunction(Int32 handle,
				char[] name,
				SRQCDelegate fn,
				Int32 user);
			[DllImport(s_TallalorInstIoInterface488dll, EntryPoint="GpibRegisterFunction")]
			internal static extern Int16 GpibRegisterUntermFunction(Int32 handle,
				char[] name,
				UntermDelegate fn,
				Int32 user);

			private NativeMethods()
			{}
		}
		#endregion
		
		#region Private Class NotifyStrs
		/// <summary>
		/// The native driver selects the callback kind by these names, so each string must match
		/// what the driver expects, not the C# wrapper name.
		/// </summary>
		private struct NotifyStrs
		{
			public const string DCAS = "DCASNotify";
			public const string Deadlock = "DeadlockNotify";
			public const string GET = "GETNotify";
			public const string Interr = "InterrNotify";
			public const string MAC = "MACNotify";
			public const string RLC = "RLCNotify";
			public const string SRQC = "SRQCNotify";
			public const string Unterm = "UntermNotify";
			public const string DriverError = "ErrorNotify";
		}
		#endregion

		#region Enum declarations
		/// <summary>
		/// The numbers must match the values the driver reports for the ConnectionType status
		/// query.
		/// </summary>
		internal enum ConnectionTypes {
			None = 0,
			Vxi11 = 1,
			Sockets = 2,
			Telnet = 3,
			Hpib = 4,
			Rs232 = 5,
			Usb = 6,
			Ieee1394 = 7,
			Irda = 8,
		}
		
		/// <summary>
		/// These are special characters that you use with the methods that read or write a single character.
		/// </summary>
		internal enum SpecialChars {
			/// <summary>
			/// This character marks the end of message for the character just read or just written.
			/// </summary>
			End = 256,

			/// <summary>
			/// This writes a CR+LF (note LF is ASCII 10), and with an END indicator.
			/// </summary>
			/// <remarks>
			/// For backwards compatibility with HP BASIC, prefer this.  HP BASIC terminated each message
			/// with a CR+LF so programmers who are porting code often want to duplicate the behavior.
			/// </remarks>
			NewlineEnd = 257,

			/// <summary>
			/// This generates a GPIB group execute trigger command on the GPIB bus.
			/// </summary>
			GroupExecuteTrigger = 258,

			/// <summary>
			/// This generates a GPIB device clear command on the GPIB bus.
			/// </summary>
			DeviceClear = 259,

			/// <summary>
			/// This indicates a GPIB bus is unterminated in the middle of a query.
			/// </summary>
			/// <remarks>
			/// The character just read by Get equals this value indicates that the bytes returned could be incomplete.  The
			/// instrument read GPIB bus was unterminated in the middle of a query.  Most instruments do not allow you to 
			/// leave queries unterminated.  However, some older Tek oscilloscopes allowed queries to extend over multiple 
			/// message units.  In this case, The GPIB bus is returned without an indication of a query from the peer.
			/// However, the device is in the process of a query and expects more data.
			/// </remarks>
			QueryUnterminated = 260,

			/// <summary>
			/// This indicates an instrument read query was unterminated in the middle of a query.
			/// </summary>
			/// <remarks>
			/// The character just read by Get equals this value indicates that the bytes returned could be incomplete.  The
			/// instrument read GPIB bus was unterminated in the middle of a query.  This happens if you do a write
			/// and your next IO statement is not a read.  Instruments do not allow unterminated queries.
			/// </remarks>
			QueryInterrupted = 261,

			/// <summary>
			/// This indicates all data has been read.
			/// </summary>
			/// <remarks>
			/// This is only set for read ranges.  If there are no bytes at the device, this indicates an End instead.
			/// </remarks>
			EndOfFile = 262,

			/// <summary>
			/// Written after a response: the newline that ends it, sent with END.
			/// </summary>
			SentEnd = 263,
		}

		/// <summary>
		/// Asks the status of the interface.
		/// </summary>
		internal enum StatusCodes {
			/// <summary>
			/// Values are passed straight to the driver; the gap between 12 and 29 is part of the
			/// numbering and must not be closed up.
			/// </summary>
			InputBufferCount = 0,
			InputDwell = 1,
			OutputDwell = 2,
			GpibAddress = 3,
			AddressStatus = 4,
			ConnectionType = 5,
			GetUserPointer = 6,
			DriverStatus = 7,
			Hostname = 8,
			IPAddress = 9,
			SocketsControlPortNumber = 10,
			TelnetPrompt = 11,
			TelnetEchoMode = 12,
			UsbSuspendStatus = 29,
			UsbConnect = 30,
			UsbReceivedPacketCount = 31,
			UsbTransmittedPacketCount = 32,
			UsbSpeedStatus = 33,
			UsbDmaDirection = 34,
		}
		
		/// <summary>
		/// Does an operation on the interface. For instance, it might clear its input buffer or its output
		/// buffer or configure its timeouts. Various control operations are possible.
		/// </summary>
		internal enum ControlCodes {
			/// <summary>
			/// Clears the input buffer.
			/// </summary>
			ClearInput = 0,

			/// <summary>
			/// Clears the output buffer.
			/// </summary>
			ClearOutput = 1,

			/// <summary>
			/// Return the GPIB bus role to what it was before the driver took control with REN and local lockout are set accordingly.
			/// </summary>
			ReturnToLocal = 2,

			/// <summary>
			/// Set the primary address for the instrument we are communicating with via the hpibHandle.
			/// </summary>
			SetAddress = 3,

			/// <summary>
			/// Number of milliseconds between read poll requests.
			/// This is for the VXI11 type connection only. This tells the client how long to wait between read poll requests. 
			/// Setting this value to a low number causes the client to communicate with the server faster. However, the
			/// client can also flood the server with read polls, causing performance degradation. You cannot set this
			/// value to zero.
			/// If this control is not used, the value that goes into affect is 100 ms.
			/// Input dwell factors are subtracted from the time-out value.
			/// This is different from Dwell-Fast-Write-Read, which controls how quickly the IO driver polls for read
			/// data to be available after a write. Dwell-Fast-Write-Read can be adjusted with parameters.
			/// </summary>
			SetInputDwell = 4,

			/// <summary>
			/// Number of milliseconds to delay actual write when write performed.
			/// This is for the VXI11 type connection only. This tells the client how long to wait after a write is requested
			/// before actually sending the write to the instruments. This time is subtracted from the value given to
			/// Time-out-Milliseconds.
			/// </summary>
			SetOutputDwell = 5,

			/// <summary>
			/// Takes no parameters. Clears IO error and returns GPIB bus to state it was before error occurred.
			/// This call is used primarily if you are using the Error call back.  Calling this routine will take you out of
			/// the routine that you entered because of the error call back.
			/// </summary>
			ReleaseError = 6,

			/// <summary>
			/// The GPIB driver automatically sends an END with the last character of an output, if the output operation
			/// exactly fits the PutChar or Block that began the output.
			/// This control causes the GPIB driver to generate an END the next character or block sent, regardless of
			/// size.
			/// If you use Send to send commands that insert LF characters into your instrument command stream, you
			/// should turn on this control to insure that an END message is inserted in the middle of an instrument
			/// command.
			/// </summary>
			EndOfMessageParsed = 7,

			/// <summary>
			/// Tells the driver to treat the next message as a query.
			/// This control has no effect on simple interfaces. However, to insure that Agilent has uniform computer
			/// platform independence, we recommend that you use this control because it is ignored on platforms that
			/// do not require it.
			/// Many Agilent instruments support the concatenation of multiple commands on a single program
			/// message, each program message can return multiple response messages. The IO application must know
			/// how many response messages a program message generates before starting a new command cycle.
			/// A query is defined as a program message line that generates some amount of information in the form of
			/// response messages.  You may sometimes need to determine when an instrument is no longer generating
			/// data.
			/// </summary>
			ValidQueryParsed = 8,

			/// <summary>
			/// Turns off all the parsing options, END after getting the last character or block read if PutChar or Block
			/// are used.
			/// </summary>
			MepeOff = 9,

			/// <summary>
			/// Causes all parsing to stop, and goes back to raw data mode where data is returned unparsed
			/// and END is only returned with the last character of an END terminated input.
			/// This returns things back to the beginning of the state machine, parsing everything manually. 
			/// </summary>
			TerminateParsing = 10,

			/// <summary>
			/// To store a pointer that is passed as user data with all callbacks; this must be a number, so you must cast your pointers to an integer.
			/// </summary>
			SetUserPointer = 11,

			/// <summary>
			/// Resets the driver.
			/// </summary>
			ResetDriver = 12,

			/// <summary>
			/// Modifies the prompt.
			/// </summary>
			TelnetPrompt = 13,

			/// <summary>
			/// Sets Telnet Echo Mode
			/// </summary>
			TelnetEchoMode = 14,

			/// <summary>
			/// USBTMC-only option that reinitializes USBTMC bulk-IN or bulk-OUT. 
			/// </summary>
			DeviceClear = 15,

			/// <summary>
			/// USBTMC-only option that flush USBTMC bulk-OUT. 
			/// </summary>
			FlushOutput = 16,

			/// <summary>
			/// The disconnection/connection commands reset the USB bulk pipes, and sets address status to disconnect on disconnect.
			/// </summary>
			UsbDisconnect = 30,
			/// <summary>
			/// The disconnection/connection commands reset the USB bulk pipes, and sets address status to disconnect on disconnect.
			/// </summary>
			UsbConnect = 31,
			/// <summary>
			/// Specifies USB start-up behavior.
			/// </summary>
			BusHoldOff = 32,

			/// <summary>
			/// Enables ByteIn event
			/// </summary>
			ByteInCallback = 33,
		}
		
		internal enum TelnetEchoMode {
			LocalEcho = 0,
			RemoteEcho = 1,
			PasswordEcho = 2,
		}
		#endregion
		#region Delegates
		// Delegates must match the agtinstio spec.
		internal delegate void DCASDelegate(int userData);
		internal delegate void DeadlockDelegate(int userData);
		internal delegate void InterrDelegate(int userData);
		internal delegate void UntermDelegate(int userData);
		internal delegate void GETDelegate(int userData);
		internal delegate void DriverErrorDelegate(Int32 error, Int32 errorOperation,
			string errorMessage, bool isrFlag, int userData); 
		internal delegate void SRQCDelegate(Int32 rsvValue, Int32 userData);
		internal delegate void RLCDelegate(Int32 addressStatus, Int32 userData);
		internal delegate void MACDelegate(Int32 addressStatus, Int32 userData);
	
		#endregion

		/// <summary>
		/// Zero means no open connection; Dispose closes only a non-zero handle and the open
		/// constructors reset it to zero on failure.
		/// </summary>
		protected int m_hpibHandle;
		private bool m_disposed;
		
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", 
			Justification="Can't make this switch statement any simpler to 'avoid complexity', Help says big switches are ok to exclude.")]
		internal static string OpenStatusToStringDefaults(int openStatus)
		{
			// Codes 10, 13, 14, 16, 18 to 20, 22 and 25 to 28 have no text and fall through to the
			// numeric default.
			switch (openStatus)
			{
				case 0: return "No Error";
				case 1: return "Syntax Error";
				case 2: return "Disconnected Error";
				case 3: return "Device is not accessible";
				case 4: return "Invalid Link ID";
				case 5: return "Parameter error";
				case 6: return "Channel not established";
				case 7: return "Invalid Handle";
				case 8: return "Operation not supported";
				case 9: return "Out of resources";
				case 11: return "Device locked by different link";
				case 12: return "No lock on this link";
				case 15: return "IO Timeout";
				case 17: return "IO Error";
				case 21: return "Invalid Address";
				case 23: return "Abort";
				case 24: return "End-of-File seen";
				case 29: return "Channel already established";
				case 30: return "System Error";
				case 31: return "Driver Not Found";
				case 32: return "Device Clear";
				case 33: return "Deadlocked";
				case 34: return "Query Unterminated";
				case 35: return "Query Interrupted";
				case 36: return "NOP";
				default: return "Unknown status code: " + openStatus.ToString(Scpi.CultureInfo);
			}
		}

		/// <summary>
		/// Open-routine codes differ per transport, so a subclass can override this; a throw in a
		/// subclass constructor already calls the override.
		/// </summary>
		protected virtual string OpenStatusToString(int openStatus)
		{
			return OpenStatusToStringDefaults(openStatus);
		}

		
		public LdsIoAdapter() : this(0)
		{}
		
		/// <summary>
		/// Holds a GCHandle for every registered delegate so the native driver's function pointers
		/// stay valid until Dispose frees them.
		/// </summary>
		ArrayList m_gcHandles = new ArrayList();

		public LdsIoAdapter(int handle)
		{
			m_hpibHandle = handle;
		}
		
		#region Lifetime and resource mgmt methods
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Locking makes close and handle release happen once even if Dispose and the finalizer
		/// race.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				// Handles are freed only when a driver handle was open; adapters that never opened
				// one skip the loop.
				if (!m_disposed && (m_hpibHandle != 0))
				{
					// The driver is closed before the delegate handles are freed, so no callback
					// can fire into a collected delegate.
					NativeMethods.GpibClose(m_hpibHandle);
					m_hpibHandle = 0;
					
					foreach (GCHandle handle in m_gcHandles)
					{
						handle.Free();
					}
				}
				// Set even when the handle was zero, so every I/O method afterward throws
				// ObjectDisposedException.
				m_disposed = true;
			}
		}
		
		~LdsIoAdapter()
		{
			Dispose(false);
		}
		#endregion
		
		/// <summary>
		/// The result is a short so read bytes 0 to 255 and the SpecialChars markers from 256
		/// upward fit in one value.
		/// </summary>
		public Int16 GetChar()
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			return NativeMethods.GpibGetChar(m_hpibHandle);
		}
		
		public int GetBlock(byte[] buffer, int count)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			return NativeMethods.GpibGetBlock(m_hpibHandle, buffer, count);
		}
		
		public void PutChar(short chr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");
				
			NativeMethods.GpibPutChar(m_hpibHandle, chr);
		}
		
		/// <summary>
		/// Lets markers such as End or DeviceClear go through the same path as an ordinary byte.
		/// </summary>
		public void PutChar(SpecialChars chr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");
				
			PutChar((short) chr);
		}
		
		public void PutBlock(byte[] buffer, int offset, int count)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");
				
			// The native call takes a whole array from its start, so a zero offset passes the
			// buffer as is and any other offset copies the slice first.
			if (offset == 0)
			{
				NativeMethods.GpibPutBlock(m_hpibHandle, buffer, count);
				return;
			}

			// C# doesn't let you pass in a pointer to the middle of an array...
			byte[] smallBuf = new byte[count];
			// Example: offset 4 and count 10 copies buffer[4..13] into a new 10-byte array.
			System.Array.Copy(buffer, offset, smallBuf, 0, count);

			NativeMethods.GpibPutBlock(m_hpibHandle, smallBuf, count);
		}
		
		public void PutWait()
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			NativeMethods.GpibPutWait(m_hpibHandle);
		}
		
		public int Control(ControlCodes opcode, int subopcode)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// The driver reads the operation code and one argument as a two-element int array.
			int[] opCodeAndSubCode = {(int) opcode, subopcode};
			return NativeMethods.GpibControl(m_hpibHandle, opCodeAndSubCode);
		}
		
		public int Control(int[] opcodes)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			return NativeMethods.GpibControl(m_hpibHandle, opcodes);
		}
		
		public int Control(ControlCodes opcode)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Control codes that take no argument are sent with a zero argument.
			return Control(opcode, 0);
		}

		public unsafe object Status(StatusCodes opcode)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// The driver takes a pointer to the code rather than the code itself, so it is copied
			// into a local to take its address.
			int opcodeInt = (int) opcode;

			int result = NativeMethods.GpibStatus(m_hpibHandle, &opcodeInt);
			// For these three queries the driver returns the address of a zero-terminated 8-bit
			// string instead of a number.
			if ((opcode == StatusCodes.Hostname) ||
				(opcode == StatusCodes.IPAddress) ||
				(opcode == StatusCodes.TelnetPrompt))
			{
				// Zero from the driver means no string, and an empty string is returned.
				StringBuilder stringResult = new StringBuilder(256);
				if (result != 0)
				{
					// Convert the IntPtr to a char pointer so we can read the values out of it
					//  ANSI char, 8 bits per character
					byte *rptr = (byte *) result;
					//  Construct a Managed String from these bytes (they were pointed to by the driver)
					//  Convert them to _some_ format as they are read in
					//  Max 256 chars
					for (int index=0;
						 (*rptr != 0) && (index <= 256);
						 ++rptr, ++index)
					{
						// Each byte is widened to one char with no code-page conversion; the index
						// test stops after at most 257 characters if no terminator is found.
						stringResult.Append((char) *rptr);
					}
				}
				return stringResult.ToString();
			}
			// Every other status code returns the driver's integer result boxed.
			return result;
		}
		
		public void SpollSet(byte bitPattern)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			NativeMethods.GpibSpollSet(m_hpibHandle, bitPattern);
		}
		public void SpollClear(byte bitPattern)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			NativeMethods.GpibSpollClear(m_hpibHandle, bitPattern);
		}
		public byte SpollRead()
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			return NativeMethods.GpibSpollRead(m_hpibHandle);
		}
		public void SpollEnSet(byte enableRegister)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			NativeMethods.GpibSpollEnSet(m_hpibHandle, enableRegister);
		}
		public byte SpollEnRead()
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			return NativeMethods.GpibSpollEnRead(m_hpibHandle);
		}

		// register a function that is called when DCAS (Device Clear Active State) is generated.
		public Int16 RegisterDCAS(DCASDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			// The handle is kept before registering, so the delegate cannot be collected while the
			// driver still holds its pointer.
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterDCASFunction(m_hpibHandle, NotifyStrs.DCAS.ToCharArray(), fn,
					userPtr);
		}
		// For when a deadlock situation occurs in which theinterface has been addressed to talk but does not contain
		//  valid data to send.
		public Int16 RegisterDeadlock(DeadlockDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterDeadlockFunction(m_hpibHandle, NotifyStrs.Deadlock.ToCharArray(), fn, 
					userPtr);
		}
		// This is called when an error occurs in the driver. The driver code detects this kind of thing. The error
		//  number will be defined by Agilent.
		public Int16 RegisterDriverError(DriverErrorDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterDriverErrorFunction(m_hpibHandle,
				NotifyStrs.DriverError.ToCharArray(), fn, userPtr);
		}
		// When this GET (Group Execute Trigger) message is issued by a controller.
		public Int16 RegisterGET(GETDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterGetFunction(m_hpibHandle, NotifyStrs.GET.ToCharArray(), fn,
				userPtr);
		}
		// When this interrogation message is issued by a controller.
		public Int16 RegisterInterr(InterrDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterInterrFunction(m_hpibHandle, NotifyStrs.Interr.ToCharArray(), fn,
				userPtr);
		}
		// To notify the peer when the driver has listener or talker active addresses enabled.
		public Int16 RegisterMAC(MACDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterMACFunction(m_hpibHandle, NotifyStrs.MAC.ToCharArray(), fn,
				userPtr);
		}
		// To notify the peer when interface has receiver or talker active addresses disabled.
		public Int16 RegisterRLC(RLCDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterRLCFunction(m_hpibHandle, NotifyStrs.RLC.ToCharArray(), fn,
				userPtr);
		}
		// To notify the peer when an instrument sends SRQ or responds to a serial poll.
		public Int16 RegisterSRQC(SRQCDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterSRQCFunction(m_hpibHandle, NotifyStrs.SRQC.ToCharArray(), fn,
				userPtr);
		}

		// This call is used to notify your program that an unexpected query interrupted has occurred.
		public Int16 RegisterUnterm(UntermDelegate fn, Int32 userPtr)
		{
			if (this.m_disposed)
				throw new ObjectDisposedException("LdsIoAdapter");

			// Must remember GCHandles longer than the calls to GpibRegisterXXX because the GC will clean up the pinned AllocHGLOBALs in the functions.
			GCHandle gcHandle = GCHandle.Alloc(fn);
			m_gcHandles.Add(gcHandle);

			return NativeMethods.GpibRegisterUntermFunction(m_hpibHandle,
				NotifyStrs.Unterm.ToCharArray(), fn, userPtr);
		}
	}
}
