using System;
using System.Runtime.InteropServices;
using OpenNETCF.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.Security;
using Agilent.Cdf.Api.Lxi;

namespace Agilent.Cdf.Api.SystemManagement
{
	/// <summary>
	/// This class is used to get and set networking configuration settings.
	/// To retrieve network configuration settings, simply call the 
	/// 'Retrieve' method.  The corresponding properties will then contain
	/// the relevant network settings.  To update network settings
	/// first set the corresponding fields and then call the 'Update'
	/// method.
	/// </summary>
	[Obfuscation(Feature = "renaming", Exclude = true)]
	[Obfuscation(Feature = "renaming", Exclude = true)]
	[SuppressMessage("Microsoft.Naming", "CA1708:IdentifiersShouldDifferByMoreThanCase", Justification = "IpAddress is possibly used by customers, marked Obsolete on 9 Nov 2006, keep for another revision")]
	public class NetworkConfiguration
	{
		#region DllImport functions
		/// <summary>
		/// Every P/Invoke below binds to this one kernel DLL, so the getters and setters all go
		/// through the same native settings code.
		/// </summary>
		private const string RetrieveNetworkSettingsDll = "Agilent.Cdf.Core.Unmanaged.Kernel.dll";
		private static class NativeMethods
		{
			[DllImport(RetrieveNetworkSettingsDll, EntryPoint = "GetNetworkSettings")]
			internal static extern IntPtr GetNetworkSettings();

			[DllImport(RetrieveNetworkSettingsDll, EntryPoint = "SetTargetMacAddr", CharSet = CharSet.Unicode)]
			internal static extern void SetTargetMacAddr(string parmTargetMacAddr);

			[DllImport(RetrieveNetworkSettingsDll, EntryPoint = "FindNicAddrFromAdapterDescriptionSubstring", CharSet = CharSet.Unicode)]
			internal static extern unsafe char* FindNicAddrFromAdapterDescriptionSubstring(string adapterDescripterSubstring);

			[DllImport(RetrieveNetworkSettingsDll, EntryPoint = "GetHostName")]
			internal static extern unsafe char* GetHostName();

			[DllImport(RetrieveNetworkSettingsDll, EntryPoint = "PutNetworkSettings")]
			internal static extern int PutNetworkSettings(string ipAddress, string subnet, string gateway, string dnsServer1, string dnsServer2, string winsServer1, string winsServer2, string dhcp);

			[DllImport(RetrieveNetworkSettingsDll, EntryPoint = "ChangeHostName")]
			internal static extern int ChangeHostName(string name);

		}
		#endregion

		#region Fields

		/// <summary>
		/// One named mutex guards both Retrieve and Update. Because it is named, it serializes
		/// native settings calls across every process that creates it, not just across threads in
		/// this one.
		/// </summary>
		static Mutex2 configurationMutex = AgilentMutex.Create(false, "8FCCFEA2-2EEE-425e-80E2-D233DCE8E4D2");

		private string m_ipAddress;
		private string m_macAddress;
		private string m_domainName = "";
		private string m_subnet;
		private string m_gateway;
		private string m_dnsServer1;
		private string m_dnsServer2;
		private string m_winsServer1;
		private string m_winsServer2;
		private bool m_dhcp;
		private bool m_autoIpEnabled;

		private string m_hostName;

		/// <summary>
		/// This layout has to match, field for field and in the same order, the block that
		/// GetNetworkSettings returns. Moving or adding a field here would make every pointer read
		/// from the wrong offset.
		/// </summary>
		internal struct NetworkSettings
		{
			internal unsafe char* ipAddress;
			internal unsafe char* macAddress;
			internal unsafe char* subnet;
			internal unsafe char* gateway;
			internal unsafe char* dnsServer1;
			internal unsafe char* dnsServer2;
			internal unsafe char* winsServer1;
			internal unsafe char* winsServer2;
			internal unsafe char* dhcp;
			internal unsafe char* domainName;
		}

		#endregion

		#region Properties

		/// <summary>
		/// This old spelling only forwards to IPAddress, so the two properties always read and
		/// write the same field.
		/// </summary>
		[CLSCompliant(false)]
		[Obsolete("This property has been deprecated.  Please use the IPAddress property instead.  Obsoleted in Beta on 9 Nov 2006.")]
		public string IpAddress
		{
			get { return this.IPAddress; }
			set { this.IPAddress = value; }
		}

		[CLSCompliant(false)]
		public string IPAddress
		{
			get { return this.m_ipAddress; }
			set { this.m_ipAddress = value; }
		}

		public string MacAddress
		{
			get { return this.m_macAddress; }
		}

		public string DomainName
		{
			get { return this.m_domainName; }
		}

		public string Subnet
		{
			get { return this.m_subnet; }
			set { this.m_subnet = value; }
		}

		public string Gateway
		{
			get { return this.m_gateway; }
			set { this.m_gateway = value; }
		}

		public string DnsServer1
		{
			get { return this.m_dnsServer1; }
			set { this.m_dnsServer1 = value; }
		}

		public string DnsServer2
		{
			get { return this.m_dnsServer2; }
			set { this.m_dnsServer2 = value; }
		}

		public string WinsServer1
		{
			get { return this.m_winsServer1; }
			set { this.m_winsServer1 = value; }
		}

		public string WinsServer2
		{
			get { return this.m_winsServer2; }
			set { this.m_winsServer2 = value; }
		}

		public bool Dhcp
		{
			get { return this.m_dhcp; }
			set { this.m_dhcp = value; }
		}

		public bool AutoIpEnabled
		{
			get { return this.m_autoIpEnabled; }
		}

		public string HostName
		{
			get { return this.m_hostName; }
			set { this.m_hostName = value; }
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Release the pointer allocated by the kernel.
		/// </summary>
		/// <param name="settings">A pointer to a kernel allocated NetworkSettings</param>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This would do not damage and besides they could call COM directly without this hassle")]
		private static unsafe void ReleaseNetworkSettings(NetworkSettings* settings)
		{
			// A member can be null when the kernel leaves it unset, so each one is freed only if
			// it is non-null. The block itself is freed separately in Retrieve's finally.
			if (settings->ipAddress != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->ipAddress));

			if (settings->macAddress != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->macAddress));

			if (settings->subnet != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->subnet));

			if (settings->gateway != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->gateway));

			if (settings->dnsServer1 != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->dnsServer1));

			if (settings->dnsServer2 != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->dnsServer2));

			if (settings->winsServer1 != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->winsServer1));

			if (settings->winsServer2 != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->winsServer2));

			if (settings->dhcp != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->dhcp));

			if (settings->domainName != null)
				Marshal.FreeCoTaskMem(new IntPtr(settings->domainName));
		}

		/// <summary>
		/// Takes a pointer to a string and returns "" if it's null or a .NET string. 
		/// </summary>
		/// <param name="source">A pointer to a character string</param>
		/// <returns></returns>
		private static unsafe string SettingsValue(char* source)
		{
			// A null pointer becomes "" rather than null, so every property filled by Retrieve is
			// non-null after a successful call.
			if (source != null)
				return new string(source);
			else
				return "";
		}

		/// <summary>
		/// Static, so the native call is made at most once per process. If the MAC lookup returns
		/// empty, the flag stays false and the next constructor tries again.
		/// </summary>
		static bool TargetMacAddrSet = false; // Once set it never changes

		private static void SetTargetMacAddr()
		{
			if (TargetMacAddrSet == true) return;   // only need to do once 
			// An empty result skips the native call, which leaves the kernel without a target
			// until a later attempt finds a NIC.
			string sMac = GetMacAddressForFirstPublicNic();
			if (sMac.Length > 0)
			{
				NativeMethods.SetTargetMacAddr(sMac);
				TargetMacAddrSet = true;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Default Constructor
		/// </summary>
		public NetworkConfiguration()
		{
			// Default to DHCP = true
			this.Dhcp = true;

			//make sure target mac addr has been set in kernel DLL
			SetTargetMacAddr();
		}

		/// <summary>
		/// Overloaded Constructor 
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="subnet"></param>
		/// <param name="gateway"></param>
		/// <param name="dnsServer1"></param>
		/// <param name="dnsServer2"></param>
		/// <param name="winsServer1"></param>
		/// <param name="winsServer2"></param>
		/// <param name="hostName"></param>
		/// <param name="dhcp"></param>
		public NetworkConfiguration(string ipAddress, string subnet, string gateway,
			string dnsServer1, string dnsServer2, string winsServer1, string winsServer2,
			string hostName, bool dhcp)
		{
			this.IPAddress = ipAddress;
			this.Subnet = subnet;
			this.Gateway = gateway;
			this.DnsServer1 = dnsServer1;
			this.DnsServer2 = dnsServer2;
			this.WinsServer1 = winsServer1;
			this.WinsServer2 = winsServer2;
			this.Dhcp = dhcp;
			this.m_hostName = hostName;

			//make sure target mac addr has been set in kernel DLL
			SetTargetMacAddr();
		}

		/// <summary>
		/// Retrieve the network settings from the operating system and initialize
		/// the object's properties to reflect those settings.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This would do not damage and besides they could call COM directly without this hassle")]
		public unsafe bool Retrieve()
		{
			// This starts as Zero so that the finally block frees the block only when
			// GetNetworkSettings actually returned one.
			IntPtr settingsIntPtr = IntPtr.Zero;
			try
			{
				// wrap the operating system call since it tampers with network
				// settings
				configurationMutex.WaitOne();
				// The whole native read and copy happen while the mutex is held, so a concurrent
				// Update cannot change the settings halfway through.
				settingsIntPtr = NativeMethods.GetNetworkSettings();
				if (settingsIntPtr == IntPtr.Zero)
				{
					// A Zero result returns false and leaves every property as it was. The finally
					// block still releases the mutex.
					return false;
				}
				// get the system settings from the retrieved settings
				NetworkSettings* settings = (NetworkSettings*)settingsIntPtr;

				// Each value is copied into a managed string before ReleaseNetworkSettings runs.
				// Reading these pointers after the release would touch freed memory.
				this.IPAddress = NetworkConfiguration.SettingsValue(settings->ipAddress);

				m_macAddress = NetworkConfiguration.SettingsValue(settings->macAddress);

				m_domainName = NetworkConfiguration.SettingsValue(settings->domainName);

				m_autoIpEnabled = GetAutoIpEnabled(m_macAddress);

				this.Subnet = NetworkConfiguration.SettingsValue(settings->subnet);

				this.Gateway = NetworkConfiguration.SettingsValue(settings->gateway);

				this.DnsServer1 = NetworkConfiguration.SettingsValue(settings->dnsServer1);

				this.DnsServer2 = NetworkConfiguration.SettingsValue(settings->dnsServer2);

				this.WinsServer1 = NetworkConfiguration.SettingsValue(settings->winsServer1);

				this.WinsServer2 = NetworkConfiguration.SettingsValue(settings->winsServer2);

				// Only the text "ENABLED", ignoring case and surrounding spaces, turns Dhcp on.
				// Any other value, including "", turns it off.
				this.Dhcp = NetworkConfiguration.SettingsValue(settings->dhcp).Trim().ToUpper() == "ENABLED";

				// release the pointers allocated by the kernel
				NetworkConfiguration.ReleaseNetworkSettings(settings);

				// get the host name
				char* hostName = NativeMethods.GetHostName();
				// The host name comes from a separate native allocation, so it is copied here and
				// then freed on its own.
				this.m_hostName = NetworkConfiguration.SettingsValue(hostName);
				if (hostName != null)
				{
					Marshal.FreeCoTaskMem(new IntPtr(hostName));
				}

				return true;
			}
			finally
			{
				// This runs on both the success path and the false-return path. It frees the outer
				// block after its string members were released above.
				if (settingsIntPtr != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(settingsIntPtr);
				}
				configurationMutex.ReleaseMutex();
			}

		}


		/// <summary>
		/// Return the mac address of the first public NIC (Network Interface Card) 
		/// This is used for SetAdapterParams to identify the NIC
		/// with which to establish a connection.
		/// </summary>
		/// <returns></returns>
		internal static unsafe string GetMacAddressForFirstPublicNic()
		{
			string mAddr = null;

			// The Adapter Description Substring to identify the NIC
			// is fetched from the registry using the key "NetworkDriverName".
			// The following code does that.
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent");
			// The key and the "NetworkDriverName" value have to exist, because nothing here checks
			// either one for null.
			string networkDriverName = (string)key.GetValue("NetworkDriverName");

			char* unmanagedString = NativeMethods.FindNicAddrFromAdapterDescriptionSubstring(networkDriverName);

			// The native string is copied before it is freed on the next line.
			mAddr = new string(unmanagedString);//attempt to convert to .NET string

			Marshal.FreeCoTaskMem(new IntPtr(unmanagedString));//free the unmanaged memory

			return mAddr;
		}

		/// <summary>
		/// Change the network settings on the machine.
		/// Warning: This can potentially cause the target machine to have its network settings messed up!
		/// Use this method with caution
		/// </summary>
		public void Update()
		{
			// Static addressing needs IP, subnet and gateway up front. DNS and WINS may stay null
			// either way.
			if (!this.Dhcp)
			{
				if (Subnet == null || Gateway == null || IPAddress == null)
				{
					throw new InvalidOperationException("The ip address, Subnet, and Gateway must be specified for static ip addresses");
				}
			}
			try
			{
				configurationMutex.WaitOne();

				//wrap the operating system call since it tampers with network
				//settings
				NativeMethods.PutNetworkSettings(IPAddress,
					Subnet, Gateway, DnsServer1, DnsServer2, WinsServer1, WinsServer2,
					Dhcp ? "ENABLED" : "DISABLED");

				// the kernel DLL does not update the gateway on the first try (it does on the 2nd!)
				// A nonzero status of the second try or of the host-name change means the settings
				// were not applied, so nothing is serialized.
				if (NativeMethods.PutNetworkSettings(IPAddress,
					Subnet, Gateway, DnsServer1, DnsServer2, WinsServer1, WinsServer2,
					Dhcp ? "ENABLED" : "DISABLED") != 0)
				{
					throw new InvalidOperationException("The network settings were not applied");
				}
				// A null host name leaves the current name unchanged.
				if (m_hostName != null && NativeMethods.ChangeHostName(m_hostName) != 0)
				{
					throw new InvalidOperationException("The host name was not changed");
				}
				// This is called inside the mutex, so the stored copy reflects the settings just
				// applied.
				this.SerializeNetworkRelatedSettings();
			}
			finally
			{
				configurationMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Serialize those network settings which might have changed this session.
		/// </summary>
		public void SerializeNetworkRelatedSettings()
		{
			RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent");
			// This is a hard cast, so IsEmulator must exist as a DWORD. On the emulator nothing is
			// written to secure storage.
			int isEmulator = (int)regKey.GetValue("IsEmulator");
			if (isEmulator != 0) //eliminate security issues for emulator
			{
				return;
			}

			// Get a fresh network configuration
			NetworkConfiguration networkConfig = new NetworkConfiguration();
			// A fresh Retrieve stores what the system actually reports, not the values this object
			// requested.
			networkConfig.Retrieve();

			// Add it to the "to-write" list
			SecureStorage.Add(networkConfig, SecureStreamId.Scratch1Pad);

			// The LXI block is queued only when "CdfLxiImplementation" is present. Both entries go
			// to the same scratch stream and are written together in one Write call.
			string compClassInfo = (string)regKey.GetValue("CdfLxiImplementation");
			if (compClassInfo != null)
			{
				// There was class info

				// Get a serialized block ready
				LxiSerializedData serializedBlock = new LxiSerializedData(LxiLanUtilities.Password, LxiRequiredSupport.Description);

				// Add it to the "to-write" list
				SecureStorage.Add(serializedBlock, SecureStreamId.Scratch1Pad);
			}

			// Write this out
			SecureStorage.Write(SecureStreamId.Scratch1Pad, true);
		}


		private bool GetAutoIpEnabled(string macAddress)
		{
			return true;
		}

		#endregion
	}
}
