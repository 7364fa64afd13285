using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Agilent.Cdf.Api.Security
{
	/// <summary>
	/// This class is used to verify that the server is trusting a client that is
	/// actually legitimate and not a good copy of the real thing.
	///
	/// The server sends an encrypted block holding its fixed Guid, its variable Guid
	/// and the client's variable Guid.  The client verifies the fixed Guid and its own
	/// variable Guid, then encrypts the server's variable Guid together with its own
	/// variable Guid and sends the encrypted bytes back to the server.
	///
	/// This type is intentionally not sealed so that subclasses can provide a prep call
	/// to obfuscation such that their assembly validation will be needed.
	/// </summary>
	internal class ValidateCallee : MarshalByRefObject
	{
		// The key is 32 bytes and the IV 16 bytes long; both must be set to the values
		// shared with the server's version of this class:
		private static byte [] Key	= new byte[32];
		/// <summary>
		/// Decrypt and encrypt both read these shared arrays, so they must hold the server's values
		/// before any handshake.
		/// </summary>
		private static byte []	IV	= new byte[16];
		private static byte []	eraseKey = new byte[32];
		private static byte []	eraseIV  = new byte[16];

		// These guids are used by encryption and decryption functions in the calback process
		static System.Guid m_clientFixedGUID				= new System.Guid("6EACF728-672C-4479-BCDC-06E355326F2D");
		static System.Guid m_serverFixedGUID				= new System.Guid("228E1E7C-1F8F-4185-9B3B-39AF72E506CC");
		/// <summary>
		/// Regenerated each time the class loads, so it is only valid within one process lifetime.
		/// </summary>
		static System.Guid m_clientVariableGUID			= System.Guid.NewGuid();
		internal static String ClientFixedGUID
		{
			get { return m_clientFixedGUID.ToString(); }
			// Throws FormatException or ArgumentNullException from the Guid constructor when the
			// value is not a guid string.
			set { m_clientFixedGUID = new System.Guid(value); }
		}

		// This delegate returns the encrypted string bytes the client must [encrypt and] 
		// send back.  It will throw an exception if validation failed:
		internal delegate byte[] ValidateClientDelegate(byte[] EncryptedServerValidation);

		// This flag indicates whether the server has recieved the client's encrypted validation
		private static bool	serverCalledBack = false;

		//******************************
		// Constructor
		//******************************
		internal ValidateCallee()
		{
		}

		/// <summary>
		/// This method validates the caller (i.e., of this method) by checking to
		/// see that the fixed guid in the first 36 characters matches the server's
		/// fixed guid and that the third 36 characters match the client variable guid.
		/// - The second 36 characters are the server variable guid, which is
		/// encrypted together with the client variable guid and returned.
		/// </summary>
		/// <param name="serverValidation">Encyrpted guids specified above</param>
		/// <returns>The encrypted server variable guid followed by the client variable guid</returns>
		[Obfuscation(Feature="renaming",Exclude=true)]
		[Obfuscation(Feature="trigger",Exclude=false)]
		internal static byte [] ValidateClient(byte [] serverValidation)
		{
			// Transfer byte array passed into decrypted string and collect guids
			string serverFixedGUIDstring;
			string serverVariableGUIDstring;
			string clientVariableGUIDstring;
			DecryptGUIDs(serverValidation, out serverFixedGUIDstring, out serverVariableGUIDstring, out clientVariableGUIDstring);

			// Verify the server's fixed and client variable guids
			if((serverFixedGUIDstring != m_serverFixedGUID.ToString()) || (clientVariableGUIDstring != m_clientVariableGUID.ToString()))
			{
				// Any mismatch aborts before serverCalledBack is set and before anything is
				// encrypted, so a failed check returns no bytes to the server.
				throw new System.ArgumentException("Could not validate the authenticity of a SecureStream assembly.");
			}

			// the message sent back, second guid is the server's variable guid
			// followed by the client's variable guid
			serverCalledBack = true;
			// The reply holds the server variable guid first and the client variable guid second;
			// the server relies on this order.
			return EncryptGUIDs(serverVariableGUIDstring, clientVariableGUIDstring);
		}

        /// <summary>
        /// Validation of the server is a no-op on the Compact Framework.
        /// </summary>
        /// <param name="validateCallerType">this class</param>
        /// <param name="streamAssem">assembly to check</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "streamAssem", Justification = "method is a no-op for CF, warning is only suppressed in Compact Framework")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "validateCallerType", Justification = "method is a no-op for CF, warning is only suppressed in Compact Framework")]
			internal static void ValidateTheServer(System.Type validateCallerType, Assembly streamAssem)
		{
		}

		#region Encrypt & Decryption Methods
		/// <summary>
		/// This method pulls the incoming validation data and puts it into the three
		/// guid strings specified in the callerValidation parameter.  
		/// </summary>
		/// <param name="callerValidation">byte array of encrypted ASCII data</param>
		/// <param name="serverFixedGUID">server's FixedGUID</param>
		/// <param name="serverVariableGUID">server's VariableGUID as passed to us by the server</param>
		/// <param name="clientVariableGUID">this Guid is created on client to later verify that this is a real client and not a ptrty crummy imitation</param>
		internal static void DecryptGUIDs(byte [] callerValidation, out string serverFixedGUID, out string serverVariableGUID, out string clientVariableGUID	)
		{
			// The buffer holds up to 150 decrypted bytes; three 36-character guids need 108, so a
			// longer plaintext is cut off and only the first 108 characters are used.
			byte [] mybyte = new byte[150]; // plenty enough length
			MemoryStream ms	= new MemoryStream(callerValidation, 0, callerValidation.Length);
			System.Text.Encoding myEncoder = System.Text.Encoding.ASCII;
			RijndaelManaged myRijndael = new RijndaelManaged();
			myRijndael.Key = Key;
			myRijndael.IV  = IV;
			ICryptoTransform decryptor = myRijndael.CreateDecryptor();
			CryptoStream cs	= new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
			// A single Read is taken as the whole plaintext; if it returns fewer than 108 bytes
			// the Substring calls below throw ArgumentOutOfRangeException.
			System.Int32 i	= cs.Read(mybyte, 0, mybyte.Length);
			string szGuids	= myEncoder.GetString(mybyte,0,i);
			// Each guid is 36 characters in the "D" form, for example 8-4-4-4-12 hex digits plus
			// four hyphens, so they sit at offsets 0, 36 and 72.
			serverFixedGUID		= szGuids.Substring(0, 36);
			serverVariableGUID		= szGuids.Substring(36, 36);
			clientVariableGUID		= szGuids.Substring(72, 36);
			cs.Close();
		}

		/// <summary>
		/// Encrypt firstGUID and clientVarGUID
		/// </summary>
		/// <param name="firstGUID">The guid written first</param>
		/// <param name="clientVariableGUID">The client's variable guid, written second</param>
		/// <returns>The encrypted bytes of both guids</returns>
		internal static byte[] EncryptGUIDs(string firstGUID, string clientVariableGUID)
		{
			RijndaelManaged myRijndael = new RijndaelManaged();
			myRijndael.Key				= Key;
			myRijndael.IV				= IV;
			ICryptoTransform encryptor	= myRijndael.CreateEncryptor();
			ASCIIEncoding   textConvertor = new ASCIIEncoding();
			MemoryStream	ms			= new MemoryStream();
			CryptoStream	cs			= new CryptoStream(ms, encryptor, CryptoStreamMode.Write); 
			// ASCII gives one byte per character, so the string length equals the byte count
			// written.
			cs.Write(textConvertor.GetBytes(firstGUID),0,firstGUID.Length);
			cs.Write(textConvertor.GetBytes(clientVariableGUID),0,clientVariableGUID.Length);
			// Pads and writes the last block; without it ms would lack the final cipher block and
			// ToArray would return truncated data.
			cs.FlushFinalBlock();
			// The key and IV are swapped only after FlushFinalBlock, because the encryptor was
			// already created with the shared values.
			myRijndael.Key = eraseKey;
			myRijndael.IV  = eraseIV;
			byte []returnArray = ms.ToArray();
			cs.Close();
			return returnArray;
		}
		#endregion
	}
}
