using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Agilent.Cdf.Api.Security
{
	/// <summary>
	/// A server class which creates secure streams for safely
	/// interacting with an underlying storage mechanism.
	/// Use CreateSecureStream to create a specific secure stream
	/// for a specific underlying storage mechanism.
	/// Use SecureStorage for a class which can interact with those
	/// secure streams, or for anything more than very simple applications.
	/// </summary>
	abstract class SecureStreamFactory
	{
		private static string m_errMessage;
		private static string m_usePCSecureStorageConfigString = "";
		private static bool m_usePCSecureStorage = false;

		/// <summary>
		/// Internal method to return exception messages, if any.
		/// Normally this will be null.
		/// </summary>
		internal static string ErrMessage
		{
			get { return m_errMessage; }
			set { m_errMessage = value; }
		}

		internal enum classSwitcher 
		{
			None,
			UserApplication,
			Service
		};

		/// <summary>
		/// Factory helper to create a FieldFoxSecureStream.
		/// </summary>
		/// <returns>Reference to a FieldFoxSecureStream, or a null reference if a problem occurred.</returns>
		private static ISecureStream TryOpenFieldFoxStream(SecureStreamId streamID)
		{
			// A failed Init returns null right away and keeps the hardware-failure message. The
			// exception paths return null with their own message instead.
			FieldFox.FieldFoxSecureStream ss = null;
			string errMessage = "";

			try
			{
				ss = new FieldFox.FieldFoxSecureStream();
				if (!ss.Init(streamID))
				{
					ErrMessage = "Hardware or driver software has failed, reinstall the Agilent software and if this problem persists, repair the hardware.";
					ss = null;
					return null;    // the caller will throw an exception
				}
			}
			catch (FileNotFoundException fnf)
			{
				errMessage = "Could not find a file upon which SecureStorage depends: " + fnf.Message;
			}
			catch (NullReferenceException)
			{
				errMessage = "Null reference exception";
			}
			catch (DllNotFoundException dllf)
			{
				errMessage = "Cannot load a DLL file: " + dllf.Message;
			}
			catch (InvalidOperationException ioe)
			{
				errMessage = "SecureStorage hardware driver appears not to be installed or hardware is not operational; details: " + ioe.Message;
			}
			catch (System.IO.IOException)
			{
				errMessage = "SecureStorage flash appears not to be available";
			}

			// On success this sets ErrMessage back to "", so a message left over from an earlier
			// attempt does not linger.
			ErrMessage = errMessage;
			if (String.IsNullOrEmpty(errMessage))
			{
				return ss;
			}
			else
				return null;
		}

		/// <summary>
		/// Factory helper to create a StandardSecureStorageStream.
		/// </summary>
		/// <returns>Reference to a StandardSecureStorageStream, or a null reference if a problem occurred.</returns>
		private static ISecureStream TryOpenTallalorSmbIch4Stream(SecureStreamId streamID)
		{
			// This has the same contract as TryOpenFieldFoxStream: null on failure, with the
			// reason in ErrMessage.
			StandardSecureStorageStream ss = null;
			string errMessage = "";
			try
			{
				ss = new StandardSecureStorageStream();
				if (!ss.Init(streamID))
				{
					ErrMessage = "Hardware or driver software has failed, reinstall the Agilent software and if this problem persists, repair the hardware.";
					ss = null;
					return null;    // the caller will throw an exception
				}
			}
			catch (FileNotFoundException fnf)
			{
				errMessage = "Could not find a file upon which SecureStorage depends: " + fnf.Message;
			}
			catch (NullReferenceException)
			{
				errMessage = "Null reference exception; could be caused by missing TallalorSmb.dll";
			}
			catch (DllNotFoundException dllf)
			{
				errMessage = "Cannot load a DLL file: " + dllf.Message;
			}
			catch (InvalidOperationException ioe)
			{
				errMessage = "SecureStorage hardware driver appears not to be installed or hardware is not operational; details: " + ioe.Message;
			}
			catch (System.IO.IOException)
			{
				errMessage = "SecureStorage EEPROM appears not to be available";
			}

			// now we're done
			ErrMessage = errMessage;
			if (String.IsNullOrEmpty(errMessage))
			{
				return ss;
			}
			else
				return null;
		}

		/// <summary>
		/// Try to load a SecureStream assembly.
		/// </summary>
		/// <param name="streamDllName">the name of the assembly to load</param>
		/// <param name="streamTypeName">the fully qualified name of the type to load</param>
		/// <param name="validateCallerName">the fully qualified name of the type to load to perform validation of the ISecureStream</param>
		/// <param name="streamID">the stream ID to use for initialize the ISecureStream</param>
		/// <param name="applicationType">how errors are reported</param>
		/// <returns>a freshly instantiated ISecureStream, or null if failure occurs</returns>
		/// <remarks>The initialization of the secureStream has failed if this routine returns <value>null</value>.</remarks>
		internal static ISecureStream TryLoadSecureStream(string streamDllName, string streamTypeName,
									string validateCallerName, SecureStreamId streamID, classSwitcher applicationType)
		{
			ISecureStream ss = null;
			try
			{
				Assembly streamAssem = null;
				ss = TryActivateSecureStream(streamDllName,
					streamTypeName, applicationType, streamID, out streamAssem);
				// Both the instance and its assembly are needed. Without the assembly, the
				// validator type cannot be looked up.
				if (ss != null && streamAssem != null)
				{
					// try to load the validate callee class from that assembly
					Type verifyCalleeType = streamAssem.GetType(validateCallerName);
					if (verifyCalleeType == null)
					{
						ExceptionSwitcher("Could not load or validate a Secure Storage assembly.", EventLogEntryType.Error, 
							EventId.UnexpectedException, applicationType);
						return null;    // failure
					}

					// We expect it to have the methods EncryptGUIDs, DecryptGUIDs and Go.
					MethodInfo[] methodList = verifyCalleeType.GetMethods(BindingFlags.Static | BindingFlags.NonPublic);
					// The validator type is accepted only if it has all three static non-public
					// methods, EncryptGUIDs, DecryptGUIDs and Go, matched by name only. Any one
					// missing rejects the stream.
					Boolean bEncryptFunc=false, bDecryptFunc=false, bGo=false;
					foreach (MethodInfo entry in methodList)
					{
						if (entry.Name == "EncryptGUIDs")
						    bEncryptFunc=true;
						if (entry.Name == "DecryptGUIDs")
						    bDecryptFunc=true;
						if (entry.Name == "Go")
						    bGo=true;
					}
					if (!bEncryptFunc ||  !bDecryptFunc || !bGo)
					{
						ExceptionSwitcher("Could not validate a Secure Storage assembly.", EventLogEntryType.Error, 
							EventId.UnexpectedException, applicationType);
						return null;    // failure
					}
					else
					{
						// Validate the data class, to find out if anyone's tampered with it
						ValidateCallee.ValidateTheServer(verifyCalleeType, streamAssem);
						return ss;      // success!
					}
				}

				ExceptionSwitcher("Could not find a Secure Storage assembly.", EventLogEntryType.Error, 
					EventId.UnexpectedException, applicationType);
				return null; // failure
			}
			#region Exceptions caught here
			catch (DllNotFoundException dllf)
			{
				// The wording changes when an earlier failure already left a message in
				// ErrMessage.
				ss = null;
				if (String.IsNullOrEmpty(ErrMessage))
					ExceptionSwitcher("Couldn't load SecureStream: " + dllf.Message, EventLogEntryType.Error, 
						EventId.UnexpectedException, applicationType);
				else
					ExceptionSwitcher("Error loading SecureStream: " + dllf.Message, EventLogEntryType.Error, 
						EventId.UnexpectedException, applicationType);
			}
			catch (TargetInvocationException tgtIExc)
			{
				// For a user application, the inner exception is shown in a dialog. It is then
				// also reported again through the matching branch below.
				if (applicationType == classSwitcher.UserApplication )  
					MessageBox.Show("Got an unexpected exception from the constructor of a SecureStream.\nMake sure that the Agilent License Service and Agilent LXI Service are not running, and rerun this application.\nException details: " + tgtIExc.InnerException.Message,
						"Error loading SecureStream");

				// The type is compared for an exact match, so subclasses of these exceptions fall
				// through without their own message.
				if (tgtIExc.InnerException.GetType().Equals(typeof(System.Security.Cryptography.CryptographicException)) ||
					tgtIExc.InnerException.GetType().Equals(typeof(System.Security.Cryptography.CryptographicUnexpectedOperationException)))
				{
					ExceptionSwitcher("Got cryptographic exception indicating corrupt Secure Storage assemblies or tampering: " + tgtIExc.InnerException.Message,
						EventLogEntryType.Error, 
						EventId.UnexpectedException, applicationType);
				}
				if (tgtIExc.InnerException.GetType().Equals(typeof(System.ArgumentException)))
				{
					ExceptionSwitcher("Unable to validate authenticity of the Secure Storage assembly being loaded, indicating corruption or tampering: " + tgtIExc.InnerException.Message,
						EventLogEntryType.Error, 
						EventId.UnexpectedException, applicationType);
				}
				if (tgtIExc.InnerException.GetType().Equals(typeof(System.IO.IOException)))
				{
					ExceptionSwitcher("Unable to read/write data; details: " + tgtIExc.InnerException.Message,
						EventLogEntryType.Error, 
						EventId.UnexpectedException, applicationType);
				}
				if (tgtIExc.InnerException.GetType().Equals(typeof(System.Security.SecurityException)))
				{
					ExceptionSwitcher("Unable to validate signature of the Secure Storage assembly being loaded, indicating corruption or tampering: " + tgtIExc.InnerException.Message,
						EventLogEntryType.Error, 
						EventId.UnexpectedException, applicationType);
				}
				return null;
			}
			#endregion
			// This is only reached after the DllNotFoundException handler, so it returns null
			// there.
			return ss;
		}

		private static ISecureStream TryActivateSecureStream(string streamDllName,
				string streamTypeName, classSwitcher applicationType, SecureStreamId streamID, out Assembly streamAssem)
		{
			// create an instance
			Type streamType = null;
			// Load failures are swallowed and leave streamType null, which makes this method
			// return null rather than throw.
			streamAssem = null;
			try
			{
				// use the static 'Load' method on Assembly to load the verification assembly
				streamAssem = Assembly.Load(streamDllName);

				// try to load the verify callee class from that assembly
				streamType = streamAssem.GetType(streamTypeName);
			}
			catch (FileNotFoundException fnf)
			{
				string msg = fnf.Message;   // just to make it easy to see
			}
			catch (NullReferenceException nre)
			{
				string msg = nre.Message;   // just to make it easy to see
			}
			catch (DllNotFoundException dllf)
			{
				string msg = dllf.Message;   // just to make it easy to see
			}

			// call the streamImplementer's constructor, then its Init routine
			object[] parms = { streamID };
			bool success = false;
			Object streamImpl = null;
			if (streamType != null)
			{
				// The type needs a public parameterless constructor and a public
				// Init(SecureStreamId) returning bool. Exceptions from either reach the caller
				// wrapped in TargetInvocationException.
				streamImpl = Activator.CreateInstance(streamType);
				// now call its Init routine to see how it did
				MethodInfo method = streamType.GetMethod("Init");
				success = (bool) method.Invoke(streamImpl, parms);
			}
			// A stream whose Init returned false is dropped and null is returned.
			if (success == true)
				return (ISecureStream) streamImpl;

			return null;
		}

		// Allow graceful handling of this condition, for both service and user application.
		private static void ExceptionSwitcher(string eMessage, EventLogEntryType eType, EventId eventID, classSwitcher applicationType)
		{
			// An empty message is replaced, so a Service or user application never logs or shows
			// blank text.
			if (String.IsNullOrEmpty(eMessage))
				eMessage = "Couldn't load SecureStream";

			switch (applicationType)
			{
				case classSwitcher.Service:
					EventLogHelper.WriteEntry(eMessage, eType, eventID);
					break;
				case classSwitcher.UserApplication:
					MessageBox.Show(eMessage, "Failure to load SecureStream");
					break;
				// With classSwitcher.None the error is neither logged nor shown.
				default:
					break;
			}
		}

		/// <summary>
		/// Create a secure stream. 
		/// </summary>
		/// <param name="streamID">A stream identifier indicating which secure stream is wanted.</param>
		/// <returns></returns>
		internal static ISecureStream CreateSecureStream(SecureStreamId streamID)
		{
			// Keep this for application level
			return CreateSecureStream(streamID, classSwitcher.None);
		}

		/// <summary>
		/// This returns null on failure. The reason is left in ErrMessage.
		/// </summary>
		internal static ISecureStream CreateSecureStream(SecureStreamId streamID, classSwitcher applicationType)
		{
			ISecureStream ss = null;

			if (UseFieldFoxStream)
			{
				// try to open a partition on the actual hardware, or the local file stand-in
				ss = TryOpenFieldFoxStream(streamID);
			}
			else
			{
				// try to open a page on the actual hardware, or the local file stand-in
				ss = TryOpenTallalorSmbIch4Stream(streamID);
			}

			if (ss != null)
			{
				// yay!
				return ss;
			}

			// failure
			return ss;
		}

		/// <summary>
		/// Internal check to determine if the current platform is FieldFox, and if
		/// so, then use the FieldFox secure stream.
		/// </summary>
		internal static bool UseFieldFoxStream
		{
			get
			{
				RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent");
				if ( regKey == null ) 
					return false; // makes Code Analysis happy
				object regIsFieldFox = regKey.GetValue("IsFieldFox");
				if (regIsFieldFox == null) 
					return false;

				// IsFieldFox must be stored as an integer. Only 1 selects FieldFox, and a missing
				// key or value means false.
				int isFieldFox = (int)regIsFieldFox;
				if (isFieldFox == 1)
					return true;
				else return false;
			}
		}

		/// <summary>
		/// Internal check to determine if the current platform is configured to
		/// use PC secure storage files.
		/// </summary>
		internal static bool UsePCSecureStorage
		{
			get
			{
				// The config string is set to "false" before the check runs, so
				// m_usePCSecureStorage always stays false.
				if ( String.IsNullOrEmpty( m_usePCSecureStorageConfigString ) )
				{
					m_usePCSecureStorageConfigString = "false";
					if ( String.IsNullOrEmpty(m_usePCSecureStorageConfigString) )
					{
						m_usePCSecureStorageConfigString = "false";
					}

					// Accepts "true" in any case, or "1"
					if ((m_usePCSecureStorageConfigString.ToLower().IndexOf("true") >= 0) ||
						(m_usePCSecureStorageConfigString.ToLower() == "1"))
					{
						m_usePCSecureStorage = true;
					}
				}

				return m_usePCSecureStorage;
			}
		}
	}
}
