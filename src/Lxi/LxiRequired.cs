/*
 * Supplies the data and actions behind an LXI instrument's web pages through the ILxiRequired
 * interface. Instrument facts come from LxiRequiredSupport, and live network settings come from a
 * NetworkConfiguration that is built and retrieved anew wherever they are needed. The page-data
 * methods return positional object arrays, so callers depend on element order rather than names.
 * ModifyConfigSettings and SetNetworkDefaults write settings back, and both call SaveLxiSettings
 * after the network card has been updated. CreateIdentificationAsXml builds the LXI identification
 * document with an XmlWriter over a StringBuilder, splicing raw text into the builder between
 * Flush calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// LxiRequired implements all the 488.2 required items
    /// </summary>
    internal class LxiRequired : Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired
    {
        /// <summary>
        /// LxiDioMngr is passed in by LxiIdentProGroup constructor
        /// LxiRequired uses it to check if the instrument app was running
        /// </summary>
        private LxiDioMngr m_lxiDioMngr;
        /// <summary>
        /// PasswordCheck is static; We can (an do) set it before the instance is created
        /// This works because we always set PasswordCheck with a static property
        /// </summary>
        private static bool m_passwordCheck;

        /// <summary>
        /// Gets or sets whether the LAN configuration asks for the password.
        /// </summary>
        internal static bool PasswordCheck
        {
            // Reads and writes the same static field as the explicit ILxiRequired.PasswordCheck
            // property, so a value set here before any instance exists is what the web interface
            // sees later.
            get { return m_passwordCheck; }
            set { m_passwordCheck = value; }
        }

        /// <summary>
        /// LxiRequired Constructor
        /// </summary>
        /// <param name="lxiDioMngr"></param>
        internal LxiRequired(LxiDioMngr lxiDioMngr)
        {
            m_lxiDioMngr = lxiDioMngr;
        } //Constructor

        /// <summary>
        /// Private constructor.  Needed to kill this so that default() compiles
        /// </summary>
        private LxiRequired()
        {
        } //Constructor

        /// <summary>
        /// Set the network to its default factory state
        /// </summary>
        private static void SetNetworkDefaults()
        {
            // Set the password to the default "agilent"
            LxiRequiredSupport.Password = "agilent";

            // Set Enabled to true; Set IP Address to empty
            // - which enables DHCP (= NOT AUTOIP)
            SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
            reconfig.Dhcp = true;
            // Both DNS server entries are emptied so that name-server selection is left to the
            // dynamic DNS enabled further down.
            reconfig.DnsServer1 = "";
            reconfig.DnsServer2 = "";
            // Update pushes the DHCP and DNS changes to the network card before the ICMP and
            // dynamic DNS switches are applied and everything is saved.
            reconfig.Update();

            // Enable Icmp
            LxiRequiredSupport.EnableIcmpPing();

            // Enable DYNAMIC_DNS
            LxiRequiredSupport.EnableDynamicDns();

            // Save   LxiRequiredSupport.SaveLxiSettings
            LxiRequiredSupport.SaveLxiSettings();
        }

        /// <summary>
        /// The Visa connect string
        /// </summary>
        private string VisaConnectString
        {
            get
            {
                // A new configuration object is built and retrieved on every read, so the string
                // reflects the card's current state rather than a cached copy.
                SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
                bool retrieveSuccess = reconfig.Retrieve();
                if (!retrieveSuccess)
                {
                    // On failure a readable message is returned instead of throwing, so callers
                    // that build page arrays still get a string in this slot.
                    return "Network configuration not available";
                }
                else
                {
                    if (reconfig.HostName == null ||  string.IsNullOrEmpty(reconfig.HostName))
                    {
                        return "TCPIP::" + reconfig.IPAddress + "::inst0::INSTR";
                    }
                    else
                    {
                        return "TCPIP::" + reconfig.HostName + "::inst0::INSTR";
                    }
                }
            }
        }

        /// <summary>
        /// The Socket connect string
        /// </summary>
        private string SocketConnectString
        {
            get
            {
                SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
                bool retrieveSuccess = reconfig.Retrieve();
                if (!retrieveSuccess)
                {
                    return "Network configuration not available";
                }
                else
                {
                    if (reconfig.HostName == null || string.IsNullOrEmpty(reconfig.HostName))
                    {
                        return (string.Format("TCPIP::{0}::{1}::SOCKET", reconfig.IPAddress, LxiRequiredSupport.ScpiSocketPort)); // NOXLATE
                    }
                    else
                    {
                        return (string.Format("TCPIP::{0}::{1}::SOCKET", reconfig.HostName, LxiRequiredSupport.ScpiSocketPort)); // NOXLATE
                    }
                }
            }
        }

        /// <summary>
        /// The USB connect string
        /// </summary>
        private string UsbAddress
        {
            get
            {
                SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();

                // Follows the same host-name-first, IP-fallback rule as the TCPIP strings, and on
                // a retrieval failure returns the same message text.
                bool retrieveSuccess = reconfig.Retrieve();
                if (!retrieveSuccess)
                {
                    return "Network configuration not available";
                }
                else
                {
                    // return USB0::2391::291::xxx.xxx.xxx.xxx::0::INSTR
                    if (reconfig.HostName == null ||  string.IsNullOrEmpty(reconfig.HostName))
                    {
                        return "USB0::2391::291::" + reconfig.IPAddress + "::0::INSTR";
                    }
                    else
                    {
                        return "USB0::2391::291::" + reconfig.HostName + "::0::INSTR";
                    }
                }
            }
        }

        /// <summary>
        /// convert A48520B86C8C into A4-85-20-B8-6C-8C
        /// </summary>
        /// <param name="flatMacAddress">A48520B86C8C</param>
        /// <returns>A4-85-20-B8-6C-8C</returns>
        internal static string ConvertMacAddress(string flatMacAddress)
        {
            // divider is the start index of the next two-character pair and advances by two on
            // each pass, so only the first twelve characters are read.
            int divider = 0;
            StringBuilder madAddressBuilder = new StringBuilder();

            // Six pairs are copied, with a dash after each of the first five. Input shorter than
            // twelve characters makes Substring throw ArgumentOutOfRangeException, null input
            // throws NullReferenceException, and characters past the twelfth are dropped.
            for (int i = 0; i < 6; i++)
            {
                madAddressBuilder.Append(flatMacAddress.Substring(divider, 2));
                if (i < 5)
                    madAddressBuilder.Append("-");
                divider = divider + 2;
            }
            // Upper-casing happens after joining, so lower-case input such as 001a2b3c4d5e comes
            // out as 00-1A-2B-3C-4D-5E.
            return madAddressBuilder.ToString().ToUpper(System.Globalization.CultureInfo.CurrentCulture);
        } //ConvertMacAddress

        #region ILxiRequired Members

        /// <summary>
        /// Passes straight through to LxiRequiredSupport; this class keeps no copy of the password.
        /// </summary>
        string Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.Password
        {
            get
            {
                return LxiRequiredSupport.Password;
            }
            set
            {
                LxiRequiredSupport.Password = value;
            }
        }

        /// <summary>
        /// Shares the static field with the internal static PasswordCheck property, so both views
        /// always agree.
        /// </summary>
        bool Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.PasswordCheck
        {
            get
            {
                return m_passwordCheck;
            }
            set
            {
                m_passwordCheck = value;
            }
        }

        void Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.DoFactoryDefaults()
        {
            // Factory defaults cover only the password and the network-related settings gathered
            // in SetNetworkDefaults.
            SetNetworkDefaults();
        }

        bool Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.IdentState
        {
            // Reads true only while the current LAN status is Identify; any other status reads as
            // false.
            get
            {
                #pragma warning disable 618
                // Ignore: Identify is obsolete
                if (LanStatusManager.CurrentLanStatus == LanStatus.Identify)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                #pragma warning restore 618
            }

            // The assigned value is not consulted. Each assignment toggles identification,
            // stopping it when the status is Identify and starting it otherwise, so setting true
            // while already identifying stops it.
            set
            {
                #pragma warning disable 618
                // Ignore: Identify is obsolete
                if (LanStatusManager.CurrentLanStatus == LanStatus.Identify)
                {
                    LanStatusManager.BroadcastStopIdentify();
                }
                else {
                    LanStatusManager.BroadcastStartIdentify();
                }
                #pragma warning restore 618
            }
        }

        void Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.NavigationPageData(ref object navigationTabStrip, ref object navigationJavaScript, ref object navigationButtons)
        {
            // The three ref parameters are overwritten with the navigation fragments from
            // LxiRequiredSupport, and their incoming values are ignored.
            navigationTabStrip = LxiRequiredSupport.NavigationTabStrip;
            navigationJavaScript = LxiRequiredSupport.NavigationJavaScript;
            navigationButtons = LxiRequiredSupport.NavigationButtons;
        } //Navigation

        object[] Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.HomePageData()
        {
            SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
            // A retrieval failure throws here, before any value is gathered, so callers never
            // receive a partially filled array.
            bool retrieveSuccess = reconfig.Retrieve();
            if (!retrieveSuccess)
            {
                throw new Exception("Unable to retrieve the network configuration.  One possible reason may be that the LAN card is disabled.");
            }

            // The trailing numbers give each value's position in the returned array. HostName and
            // IPAddress are declared in the other order, but the array places HostName at 5 and
            // IPAddress at 6.
            object InstrumentName = LxiRequiredSupport.InstrumentName;      //0
            object IsLXI = LxiRequiredSupport.IsLXI;                        //1
            object ShortenedInstrumentName = LxiRequiredSupport.ShortenedInstrumentName; //2
            object SerialNumber = LxiRequiredSupport.SerialNumber;          //3
            object Description = LxiRequiredSupport.Description;            //4
            object IPAddress = reconfig.IPAddress;                          //6
            // HostName is the reverse DNS lookup of the IP address, while LapHostNameSnapshot is
            // the host name stored in the network configuration; both are returned, at 5 and 25.
            object HostName = DnsQueryWrapper.DnsHostnameFromIpAddress(IPAddress.ToString()); //5
            string LapHostNameSnapshot = reconfig.HostName;                 //25

            // Reading the property retrieves the network configuration a second time,
            // independently of the retrieval above.
            object VisaConnectString = this.VisaConnectString;              //7
            object InstrumentImage = LxiRequiredSupport.InstrumentImage;    //8
            // Goes through the interface cast because IdentState is implemented explicitly and
            // cannot be reached through this directly.
            object IdentState = ((Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired)this).IdentState; //9
            object RevisionNumber = LxiRequiredSupport.RevisionNumber;      //10
            // The MAC text from the configuration is split into dashed pairs, and it must hold at
            // least twelve characters.
            object MACAddress = ConvertMacAddress(reconfig.MacAddress);     //11
            object ScpiSocketPort = LxiRequiredSupport.ScpiSocketPort;      //12
            object ScpiTelnetPort = LxiRequiredSupport.ScpiTelnetPort;      //13
            object SiclInterfaceName = LxiRequiredSupport.SiclInterfaceName; //14
            object SupportsUSB = LxiRequiredSupport.SupportsUSB;            //15
            object UsbAddress = this.UsbAddress;                            //16
            object SupportsGPIB = LxiRequiredSupport.SupportsGPIB;          //17
            object GpibAddress = LxiRequiredSupport.GpibAddress;            //18
            object LXIclass = LxiRequiredSupport.LXIclass;                  //19
            object LXIversion = LxiRequiredSupport.LXIversion;              //20
            object SupportsAutoMdix = LxiRequiredSupport.SupportsAutoMdix;  //21
            object Copyright = LxiRequiredSupport.Copyright;                //22
            object AdditionalInfo = LxiRequiredSupport.AdditionalInfo;      //23
            object SupportsSCPI = LxiRequiredSupport.SupportsSCPI;          //24

            object PtpClockInElapsedSecondsFormat = LxiRequiredSupport.PtpClockInElapsedSecondsFormat; //26
            // The two PTP values fill the last slots, 26 and 27, after the stored host name.
            object PtpV2Enabled = LxiRequiredSupport.PtpV2Enabled; //27

            // This order is the contract with the web pages: 28 elements, index 0 through 27,
            // matching the trailing numbers above.
            return new object[] {
                InstrumentName,
                IsLXI,
                ShortenedInstrumentName,
                SerialNumber,
                Description,
                HostName,
                IPAddress,
                VisaConnectString,
                InstrumentImage,
                IdentState,
                RevisionNumber,
                MACAddress,
                ScpiSocketPort,
                ScpiTelnetPort,
                SiclInterfaceName,
                SupportsUSB,
                UsbAddress,
                SupportsGPIB,
                GpibAddress,
                LXIclass,
                LXIversion,
                SupportsAutoMdix,
                Copyright,
                AdditionalInfo,
                SupportsSCPI,
                LapHostNameSnapshot,
                PtpClockInElapsedSecondsFormat,
                PtpV2Enabled
            };
        } // HomePageData

        object[] Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.ViewConfigPageData()
        {
            SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
            bool retrieveSuccess = reconfig.Retrieve();
            if (!retrieveSuccess)
            {
                throw new Exception("Unable to retrieve the network configuration.  One possible reason may be that the LAN card is disabled.");
            }

            // Computed before the numbered values but placed at index 15 of the returned array,
            // between GpibAddress and DomainName.
            object HostName = DnsQueryWrapper.DnsHostnameFromIpAddress(reconfig.IPAddress.ToString());
            // The stored host name goes last, at index 19.
            object LapHostNameSnapshot = reconfig.HostName;

            object IPAddress = reconfig.IPAddress;                          //0
            object MACAddress = LxiRequired.ConvertMacAddress(reconfig.MacAddress); //1
            object Subnet = reconfig.Subnet;                                //2
            object Gateway = reconfig.Gateway;                              //3
            object DnsServer1 = reconfig.DnsServer1;                        //4
            object DnsServer2 = reconfig.DnsServer2;                        //5
            object Dhcp = reconfig.Dhcp;                                    //6
            object Password = LxiRequiredSupport.Password;                  //7
            object PasswordCheck = ((Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired)this).PasswordCheck; //8
            object Description = LxiRequiredSupport.Description;            //9
            object InstrumentName = LxiRequiredSupport.InstrumentName;      //10
            // GpibUserString and LastWriteTime are always returned as empty strings.
            object GpibUserString = "";                                     //11
            object LastWriteTime = "";                                      //12
            object SupportsGPIB = LxiRequiredSupport.SupportsGPIB;          //13
            object GpibAddress = LxiRequiredSupport.GpibAddress;            //14
            object DomainName = reconfig.DomainName;                        //16
            object IsLXI = LxiRequiredSupport.IsLXI;                        //17
            // Index 18 is the constant true.
            object EnableEditing = true;                                    //18
            // Positions follow the order of this initializer: HostName is 15, DomainName 16, IsLXI
            // 17, EnableEditing 18 and LapHostNameSnapshot 19, giving 20 elements in all.
            return new[] {
                IPAddress,
                MACAddress,
                Subnet,
                Gateway,
                DnsServer1,
                DnsServer2,
                Dhcp,
                Password,
                PasswordCheck,
                Description,
                InstrumentName,
                GpibUserString,
                LastWriteTime,
                SupportsGPIB,
                GpibAddress,
                HostName,
                DomainName,
                IsLXI,
                EnableEditing,  //18
                LapHostNameSnapshot
            };

        } // ViewConfigPageData

        void Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.ModifyConfigSettings(ref object modifyConfigSettings)
        {
            // The incoming value must be an object array of at least 14 elements. A different type
            // makes the cast throw InvalidCastException and a shorter array throws
            // IndexOutOfRangeException; slots 9 to 11 are not read.
            object[] objectArray = (object[])modifyConfigSettings;
            object Dhcp = objectArray[0];
            object IPAddress = objectArray[1];
            object Mask = objectArray[2];
            object Gateway = objectArray[3];
            object DynamicDNS = objectArray[4];
            object DNS1 = objectArray[5];
            object DNS2 = objectArray[6];
            object HostName = objectArray[7];
            object Description = objectArray[8];

            // Slot 12 must hold a bool and slot 13 a string, because both are cast below.
            object UsePassword = objectArray[12];
            object Password = objectArray[13];

            // Description and, when requested, the password are stored before the network
            // configuration is retrieved, so a later retrieval failure leaves these two changes in
            // place.
            LxiRequiredSupport.Description = string.Copy((string)Description);
            // The password is replaced only when slot 12 is true; otherwise the existing password
            // is kept even if slot 13 holds text.
            if ((bool)UsePassword)
            {
                LxiRequiredSupport.Password = string.Copy((string)Password);
            }

            SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
            // The current settings are retrieved before anything is assigned, and a failure throws
            // before the card is changed.
            bool retrieveSuccess = reconfig.Retrieve();
            if (!retrieveSuccess)
            {
                throw new Exception("Unable to retrieve the network configuration.  One possible reason may be that the LAN card is disabled.");
            }

            //DHCP check box  -> Enabled
            //AUTOIP check box -> not supported

            if ((bool)Dhcp)
            {
                // With DHCP on, the address, mask and gateway in slots 1 to 3 are ignored.
                reconfig.Dhcp = true;
            }
            else
            {
                // For static addressing, slots 1 to 3 must be strings and are copied into the
                // configuration as given.
                reconfig.Dhcp = false;
                reconfig.IPAddress = string.Copy((string)IPAddress);
                reconfig.Subnet = string.Copy((string)Mask);
                reconfig.Gateway = string.Copy((string)Gateway);
            }

            // dynamic DNS
            if ((bool)DynamicDNS)
            {
                // Dynamic DNS clears both server entries and ignores slots 5 and 6.
                reconfig.DnsServer1 = "";
                reconfig.DnsServer2 = "";
                LxiRequiredSupport.EnableDynamicDns();
            }
            else
            {
                // Static DNS takes slots 5 and 6 and turns dynamic DNS off in LxiRequiredSupport.
                reconfig.DnsServer1 = string.Copy((string)DNS1);
                reconfig.DnsServer2 = string.Copy((string)DNS2);
                LxiRequiredSupport.DisableDynamicDns();
            }

            // The host name from slot 7 is applied in both DHCP and static modes.
            reconfig.HostName = string.Copy((string)HostName);

            // Update the network card
            reconfig.Update();

            // Runs only if Update returns without throwing, so the LXI settings are saved after
            // the card has taken the new values.
            LxiRequiredSupport.SaveLxiSettings();
        } // ModifyConfigSettings

        object[] Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.TopPageData()
        {
            // Returns a two-element array with the links at 0 and the banner name at 1.
            return new object[] { LxiRequiredSupport.Links, LxiRequiredSupport.BannerName};
        } // TopPageData

        object[] Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.IndexPageData()
        {
            // Returns a single-element array holding the instrument name.
            return new object[] { LxiRequiredSupport.InstrumentName };
        } // IndexPageData

        string Agilent.Cdf.Core.Lxi.Web.ComServer.Interop.ILxiRequired.ScriptValue(string key)
        {
            // Delegates the lookup to LxiRequiredSupport with no caching here.
            return LxiRequiredSupport.ScriptValue(key);
        } // ScriptValue

        #endregion

        //------------------------   XML -----------------------------------

        /// <summary>
        /// Get the LxiIdentification Xml file that describes the instrument.
        /// </summary>
        public string IdentificationAsXml
        {
            get
            {
                // Regenerates the whole document on every read; nothing is cached.
                return CreateIdentificationAsXml();
            }
        } // IdentificationAsXml

        /// <summary>
        /// Create the Xml Identification string
        /// </summary>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:MoreSpecificExceptions")]
        private string CreateIdentificationAsXml()
        {
            // If the app isn't running, dont write the Xml file
            if (!InstrumentApplicationRunning)
            {
                StringBuilder db = new StringBuilder();
                db.Append("No Xml file was generated\n");
                db.Append("The instrument was not responding\n");
                EventLogHelper.WriteEntry(db.ToString(), EventLogEntryType.Error, EventId.Unspecified);
                return string.Empty;
            } // if app is not running

            //Get the IP configuration
            SystemManagement.NetworkConfiguration reconfig = new SystemManagement.NetworkConfiguration();
            // A retrieval failure throws from here, outside the try block, so it is not turned
            // into the error text that the catch below returns.
            bool retrieveSuccess = reconfig.Retrieve();
            if (!retrieveSuccess)
            {
                throw new Exception("Unable to retrieve the network configuration.  One possible reason may be that the LAN card is disabled.");
            }

            // Get the device info for the Xml file
            string Manufacturer = "Agilent";
            string ShortenedModel = LxiRequiredSupport.ShortenedInstrumentName;
            string SerialNumber = LxiRequiredSupport.SerialNumber;
            string FirmwareRevision = LxiRequiredSupport.RevisionNumber;
            string ManufacturerDescription = LxiRequiredSupport.InstrumentName;
            // HomePageUrl and DriverUrl are converted with ToString, so a null value throws
            // NullReferenceException here, also outside the try block.
            string HompageURL = LxiRequiredSupport.HomePageUrl.ToString();
            string DriverURL = LxiRequiredSupport.DriverUrl.ToString();
            System.Collections.ICollection connectedDevices = LxiRequiredSupport.ConnectedDevices;
            string UserDescription = LxiRequiredSupport.Description;
            // Identification URL
            string url = string.Format("http://{0}/Lxi/Identification", reconfig.IPAddress);
            string IdentificationURL = new Uri(url).ToString();
            string Extension = LxiRequiredSupport.Extension;
            // IVI Software Module Info
            System.Collections.ICollection IviSoftwareModule = LxiRequiredSupport.IviSoftwareModuleDecriptions;
            // Interface
            string LXIclass = LxiRequiredSupport.LXIclass;
            string LXIversion = LxiRequiredSupport.LXIversion;
            int domain = -1;
            // bDomain is true for every class other than C, and the comparison ignores case, so
            // "c" also counts as class C.
            bool bDomain = !(string.Compare(LXIclass, "C", true) == 0); // NOXLATE

            // Interface 'NetworkInformation" elements
            string VisaConnectStr = VisaConnectString;
            string SocketConnectStr = SocketConnectString;
            // Instrument address elements
            string IPAddress = reconfig.IPAddress;
            // Hostname comes from a reverse DNS lookup of the address, not from the configured
            // host name.
            string Hostname = DnsQueryWrapper.DnsHostnameFromIpAddress(IPAddress.ToString());
            string SubnetMask = reconfig.Subnet;
            string MACAddress = ConvertMacAddress(reconfig.MacAddress);
            string Gateway = reconfig.Gateway;
            bool DHCPEnabled = reconfig.Dhcp;
            bool AutoIPEnabled = reconfig.AutoIpEnabled;

            // Create the Identification file using xmlwriter.  The function WriteStartElement can take an optional String
            // for the namespace.  At the 2003->2005 conversion that parameter was depricated, and is no longer supported.
            // To work around that, ane xmlwriter is used to get started, and then we switch to append the namespace info.
            // The Flush() seems to be critical to the operation of this strategy

            XmlWriter xw = null;
            // Produces indented output without an XML declaration, so the result starts directly
            // at the LXIDevice tag.
            XmlWriterSettings xs = new XmlWriterSettings();
            xs.Indent = true;
            xs.OmitXmlDeclaration = true;
            StringBuilder xsb = new StringBuilder();

            try
            {
                xw = XmlWriter.Create(xsb, xs);
                // Get started with the first element

                xw.WriteStartElement("LXIDevice");
                // After WriteStartElement the start tag is still open and waiting for attributes.
                // Flush pushes "<LXIDevice" into xsb, so raw attribute text can be appended right
                // after it, inside the open tag.
                xw.Flush();

                // Add the "default namespace"
                string defaultNamespace = @"http://www.lxistandard.org/InstrumentIdentification/1.0";
                string defaultNamespaceString = string.Format(" xmlns=\"{0}\"", defaultNamespace); // NOXLATE
                // Raw appends bypass the writer, which does not know these namespace attributes
                // exist. Each string starts with a space to separate it from the tag name or from
                // the previous attribute.
                xsb.Append(defaultNamespaceString);

                // Add the "xsi" namespace attribute
                string nsXsi = @"http://www.w3.org/2001/XMLSchema-instance";
                string nsXsiString = string.Format(" xmlns:xsi=\"{0}\"", nsXsi); // NOXLATE
                xsb.Append(nsXsiString);

                // The schema location pairs the namespace with an XSD URL served from the
                // instrument's own IP address.
                string schemaLoc = string.Format("http://www.lxistandard.org/InstrumentIdentification/1.0 http://{0}/Lxi/Identification/LxiIdentification.xsd", IPAddress); // NOXLATE
                string schemaLocString = string.Format(" xsi:schemaLocation =\"{0}\"", schemaLoc); // NOXLATE
                xsb.Append(schemaLocString);

                // This second Flush finishes the raw splice before the next writer call. That call
                // makes the writer close the start tag with ">" after the appended attributes.
                xw.Flush();

                // Add the content for every element
                xw.WriteElementString("Manufacturer", Manufacturer);
                xw.WriteElementString("Model", ShortenedModel);
                xw.WriteElementString("SerialNumber", SerialNumber);
                xw.WriteElementString("FirmwareRevision", FirmwareRevision);
                xw.WriteElementString("ManufacturerDescription", ManufacturerDescription);
                xw.WriteElementString("HomepageURL", HompageURL);
                xw.WriteElementString("DriverURL", DriverURL);
                // ConnectedDevices is written only when the collection has items. Each item must
                // be a Uri; any other type makes the foreach cast throw, and the catch below takes
                // over.
                if (connectedDevices != null && connectedDevices.Count > 0)
                {
                    xw.WriteStartElement("ConnectedDevices");
                    foreach (Uri item in connectedDevices)
                    {
                        xw.WriteElementString("DeviceURI", item.ToString());
                    }
                    xw.WriteEndElement();
                }
                xw.WriteElementString("UserDescription", UserDescription);
                xw.WriteElementString("IdentificationURL", IdentificationURL);

                // Start the Interface element
                xw.WriteStartElement("Interface");
                // Uses the same splice as for LXIDevice: flush so that the open "<Interface" tag
                // is in xsb, then append the xsi:type attribute.
                xw.Flush();

                // Add the rest of NetworkInformation
                string xsiType = "NetworkInformation"; // NOXLATE
                string xsiTypeString = string.Format(" xsi:type=\"{0}\"", xsiType); // NOXLATE
                xsb.Append(xsiTypeString);

                // These attributes are written by the writer after the appended xsi:type, still
                // inside the Interface start tag.
                xw.WriteAttributeString("InterfaceType", "LXI"); // NOXLATE
                xw.WriteAttributeString("IPType", "IPv4"); // NOXLATE

                // Writes two InstrumentAddressString elements in a row, the VISA INSTR string
                // first and then the socket string.
                xw.WriteElementString("InstrumentAddressString", VisaConnectStr);
                xw.WriteElementString("InstrumentAddressString", SocketConnectStr);
                xw.WriteElementString("Hostname", Hostname);
                xw.WriteElementString("IPAddress", IPAddress);
                xw.WriteElementString("SubnetMask", SubnetMask);
                xw.WriteElementString("MACAddress", MACAddress);
                xw.WriteElementString("Gateway", Gateway);
                // Booleans are lower-cased so that they read true or false as XML Schema expects,
                // rather than True or False.
                xw.WriteElementString("DHCPEnabled", DHCPEnabled.ToString().ToLower());
                xw.WriteElementString("AutoIPEnabled", AutoIPEnabled.ToString().ToLower());

                xw.WriteEndElement();

                // Add the elements that we havn't done yet

                if (IviSoftwareModule != null && IviSoftwareModule.Count > 0)
                {
                    // Each description becomes one IVISoftwareModuleName element whose text is the
                    // module name. The Comment attribute is added only for a non-empty comment,
                    // and a null Comment would throw on Length.
                    foreach (IviSoftwareModuleDescription moduleDescription in IviSoftwareModule)
                    {
                        xw.WriteStartElement("IVISoftwareModuleName");

                        if (moduleDescription.Comment.Length > 0)
                        {
                            xw.WriteAttributeString("Comment", moduleDescription.Comment);
                        }
                        xw.WriteString(moduleDescription.Name);

                        xw.WriteEndElement();
                    }
                }

                // here is where the extension goes
                // Add PtpV2Enable to the extensions, if needed
                string ptpV2EnabledXml = PtpV2EnabledXmlString();
                // The Extension element is written only when there is extension text or a
                // PtpV2Enabled fragment. Both are appended raw between flushes, so they go into
                // the output unescaped and must already be well-formed XML.
                if (ptpV2EnabledXml.Length > 0 || Extension.Length > 0)
                {
                    xw.Flush();
                    xsb.Append("<Extension>");
                    xsb.Append(Extension);
                    xsb.Append(ptpV2EnabledXml);
                    xsb.Append("</Extension>");
                    xw.Flush();
                }

                // LXIClass and LXIVersion are written after the extension.
                xw.WriteElementString("LXIClass", LXIclass);
                if (bDomain && domain != -1)
                {
                    xw.WriteElementString("Domain", domain.ToString());   //not required for LXI class C
                }
                xw.WriteElementString("LXIVersion", LXIversion);

                // Close the "LXIDevice" element
                xw.WriteEndElement();
                xw.Flush();
                xw.Close();

                return xsb.ToString();
            }
            catch (Exception e)
            {
                // The event log gets the message, and the caller gets the message followed by
                // whatever partial XML was gathered before the exception.
                string nothingString = "Failed to complete generation of the XML Identification Page";
                nothingString = nothingString + "The last exception was " + e.Message; // NOXLATE
                EventLogHelper.WriteEntry(nothingString.ToString(), EventLogEntryType.Error, EventId.Unspecified);
                xw.Flush();
                xw.Close();
                nothingString = nothingString + xsb.ToString();
                return nothingString;
            }
            finally
            {
                // Closes the writer on every exit path, after any Close calls that already ran
                // above.
                if (xw != null) { xw.Close(); }
            }
        }

        /// <summary>
        /// Return a simple extension key if PtpV2Enabled is true
        /// </summary>
        /// <returns></returns>
        private string PtpV2EnabledXmlString()
        {
            // The fragment is produced only when PTP v2 is enabled and the LXI class is C,
            // ignoring case; every other case gets an empty string.
            if (LxiRequiredSupport.PtpV2Enabled && (string.Compare(LxiRequiredSupport.LXIclass, "C", StringComparison.OrdinalIgnoreCase) == 0)) // NOXLATE
            {
                XmlWriter xw = null;
                try
                {
                    XmlWriterSettings xs = new XmlWriterSettings();
                    xs.Indent = true;
                    xs.OmitXmlDeclaration = true;
                    StringBuilder xsb = new StringBuilder();

                    // A separate writer and builder are used so that the fragment can be returned
                    // as text and appended raw into the identification document.
                    xw = XmlWriter.Create(xsb, xs);
                    // Get started with the first element

                    xw.WriteStartElement("PtpV2Enabled"); // NOXLATE

                    // With Indent on, the output is a PtpV2Enabled element that holds only this
                    // XML comment, spread over indented lines.
                    xw.WriteComment("This device is PtpV2Enabled.  This means that it will show Precision Time Protocol V2 information, even though it is only certified to Lxi Class C");

                    xw.WriteEndElement();
                    xw.Flush();
                    xw.Close();
                    return xsb.ToString();
                }
                finally
                {
                    // Ensures the writer is closed even if a write throws, while the exception
                    // itself still propagates to the caller.
                    if (xw != null) { xw.Close(); }
                }
            }
            else
            {
                return string.Empty;
            }
        } // PtpV2EnabledXmlString

        /// <summary>
        /// InstrumentApplicationRunning
        /// </summary>
        public bool InstrumentApplicationRunning
        {
            get
            {
                // Constant true, so CreateIdentificationAsXml always goes on to build the
                // document.
                return true;
            }
        } // InstrumentApplicationRunning
    } // LxiRequired
}
