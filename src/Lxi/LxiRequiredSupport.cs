/*
 * Holds the instrument facts that the LXI web pages display, and starts and stops the COM server
 * that answers LXI requests. StartLxiServer reads an assembly path from the registry, loads that
 * assembly and creates an instance of every class in it. It then copies values from the object
 * implementing the web-page interfaces into static fields, turning navigation buttons and banner
 * links into ready-made HTML and JavaScript text. Next it restores the saved password from secure
 * storage, subscribes to LAN status notices and starts a background thread. That thread builds the
 * four LXI COM objects and passes them to the native registration call, recording its thread id so
 * StopLxiServer can post a quit message to it. Any value the loaded assembly does not supply keeps
 * its placeholder default.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using Microsoft.Win32;
using Agilent.Cdf.Core.Lxi.Web.ComServer.Interop;
using Agilent.Cdf.Api.UI;
using System.Reflection;
using System.Threading;
using System.Text;
using Agilent.Cdf.Api.Security;
using System.Runtime.InteropServices;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// We register a .dll so that we can get COM registered objects.  Implement static interfaces to do useful stuff for us.
    /// </summary>

    public class LxiRequiredSupport
    {
        /// <summary>
        /// Native entry points: two in the COM server library, plus the thread-message call into
        /// the platform library.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Message number that StopLxiServer posts to the thread whose id DoListenForRequests
            /// stored in comThreadID.
            /// </summary>
            internal const int Ws_QUIT = 0x012;

            /// <summary>
            /// Called once from DoListenForRequests with the four objects it builds; the caller
            /// ignores the returned int, and its console message follows only after this call
            /// returns.
            /// </summary>
            [DllImport("Agilent.Cdf.Core.Lxi.Web.ComServer.dll")]
            internal static extern int RegisterCOMObjects(ILxiRequired pILxiRequired, ILxiPrecisionTime pILxiPrecisionTime, ILxiEventLog pILxiEventLog, ILxiOffsetLog pIOffsetLog);

            /// <summary>
            /// Gives the native id of the calling thread; PostThreadMessage needs a native thread
            /// id, not a managed one.
            /// </summary>
            [DllImport("Agilent.Cdf.Core.Lxi.Web.ComServer.dll")]
            internal static extern int CurrentThreadId();

            /// <summary>
            /// Posts a message to a thread's queue and returns false on failure; StopLxiServer does
            /// not check the result.
            /// </summary>
            [DllImport("coredll.dll")]
            internal static extern bool PostThreadMessage(int idThread, int Msg, IntPtr wParam, IntPtr lParam);

        }

        internal delegate void GetObjRefBack(object obj);

        /// <summary>
        /// Initial value of s_password, kept until ReadLxiSettings finds a saved password in secure
        /// storage.
        /// </summary>
        internal const string DefaultLxiPassword = "agilent";
        /// <summary>
        /// Local-machine registry subkey that SiclInterfaceName opens on its first successful read.
        /// </summary>
        private const string SiclInterfaceKeyName = "SOFTWARE\\Agilent\\IO Libraries\\CurrentVersion\\INTF298";
        private const string SiclInterfaceValueName = "Name";
        /// <summary>
        /// Local-machine registry subkey that Description reads and writes on every access, using
        /// the value name in DescriptionValue.
        /// </summary>
        private const string IdentKey = "Ident";
        private const string DescriptionValue = "Desc";
        private const string USER32 = "coredll.dll";

        /// <summary>
        /// Capability flags stay false unless StartLxiServer finds a web-page information object
        /// and copies its answers in.
        /// </summary>
        private static bool s_isInstrument = false;
        private static bool s_supportsGPIB = false;
        private static bool s_supportsUSB = false;
        private static bool s_supportsAutoMdix = false;
        private static bool s_supportsSCPI = false;


        /// <summary>
        /// Placeholder texts the pages show while nothing has overwritten them; the instrument
        /// name's default states that the assembly failed to load.
        /// </summary>
        private static string s_LXIclass = "Not LXI";
        private static string s_LXIversion = "No LXI Version";
        private static bool s_isLXI = false;
        private static string s_bannerName = "Unconfigured Banner Name";
        private static string s_instrumentName = "Uncustomized Instrument Name.  The service started, but was unable to load the DLL.";
        private static string s_shortenedInstrumentName = "Shortened Instrument Name";
        private static string s_instrumentImage = "No Instrument Image Specified";
        private static string s_copyright = "No CopyRight";
        private static string s_additionalInfo = "";

        private static Uri s_homePageUrl = new Uri("http://www.home.example");
        private static Uri s_driverUrl = null;

        private static string s_extension = "";


        /// <summary>
        /// Both collections stay null until StartLxiServer copies them from the loaded object.
        /// </summary>
        private static ICollection s_connectedDevices = null;
        private static ICollection s_iviSoftwareModuleDecriptions = null;

        /// <summary>
        /// Default SCPI port numbers, kept as strings; replaced only when the loaded object reports
        /// SCPI support.
        /// </summary>
        private static string s_scpiSocketPort = "5025";
        private static string s_scpiTelnetPort = "5024";

        /// <summary>
        /// Replaced by setLinks when it is given a non-null array.
        /// </summary>
        private static string s_links = "No Links";

        /// <summary>
        /// These three strings are rebuilt together by setButtons and share the element ids A0, A1
        /// and so on.
        /// </summary>
        private static string s_buttons = "No Navigation Buttons";
        private static string s_navigationTabStrip = "No Tab Strip";
        private static string s_navigationJavaScript = "No Java Script";
        private static string s_gpib_address = "Gpib Address";
        private static string s_revisionNumber = "Revision Number";
        private static string s_modelNumber = "Model Number";
        /// <summary>
        /// Null means the registry has not yet given a value; SiclInterfaceName fills it and caches
        /// it.
        /// </summary>
        private static string s_siclInterfaceName = null;

        private static string s_password = DefaultLxiPassword;
        private static bool s_ptpV2Enabled = false;

        /// <summary>
        /// Written on the background thread by DoListenForRequests and read by StopLxiServer; it is
        /// zero until that thread has started.
        /// </summary>
        internal static int comThreadID;
        /// <summary>
        /// Maps a string index to the script body of a password-protected JavaScript button;
        /// setButtons fills it and ScriptValue reads it.
        /// </summary>
        private static Hashtable s_scriptValues = new Hashtable();
        /// <summary>
        /// Starts at 1 because index 0 is what setButtons writes for buttons with no stored script.
        /// It is never reset, so each further setButtons call keeps numbering from where the last
        /// one stopped.
        /// </summary>
        private static int s_nextScriptValueIndex = 1;

        /// <summary>
        /// These properties give plain read and write access to their static fields; StartLxiServer
        /// sets most of them from the loaded assembly.
        /// </summary>
        internal static bool SupportsGPIB
        {
            get { return LxiRequiredSupport.s_supportsGPIB; }
            set { LxiRequiredSupport.s_supportsGPIB = value; }
        }
        internal static bool IsLXI
        {
            get { return LxiRequiredSupport.s_isLXI; }
            set { LxiRequiredSupport.s_isLXI = value; }
        }
        internal static string Password
        {
            get { return LxiRequiredSupport.s_password; }
            set { LxiRequiredSupport.s_password = value; }
        }
        internal static bool IsInstrument
        {
            get { return LxiRequiredSupport.s_isInstrument; }
            set { LxiRequiredSupport.s_isInstrument = value; }
        }
        internal static bool SupportsUSB
        {
            get { return LxiRequiredSupport.s_supportsUSB; }
            set { LxiRequiredSupport.s_supportsUSB = value; }
        }
        internal static bool SupportsSCPI
        {
            get { return LxiRequiredSupport.s_supportsSCPI; }
            set { LxiRequiredSupport.s_supportsSCPI = value; }
        }

        internal static bool SupportsAutoMdix
        {
            get { return LxiRequiredSupport.s_supportsAutoMdix; }
            set { LxiRequiredSupport.s_supportsAutoMdix = value; }
        }

        internal static string LXIclass
        {
            get { return LxiRequiredSupport.s_LXIclass; }
            set { LxiRequiredSupport.s_LXIclass = value; }
        }

        internal static string LXIversion
        {
            get { return LxiRequiredSupport.s_LXIversion; }
            set { LxiRequiredSupport.s_LXIversion = value; }
        }
        internal static string BannerName
        {
            get { return LxiRequiredSupport.s_bannerName; }
            set { LxiRequiredSupport.s_bannerName = value; }
        }
        internal static string NavigationButtons
        {
            get { return LxiRequiredSupport.s_buttons; }
            set { LxiRequiredSupport.s_buttons = value; }
        }
        internal static string NavigationJavaScript
        {
            get { return LxiRequiredSupport.s_navigationJavaScript; }
            set { LxiRequiredSupport.s_navigationJavaScript = value; }
        }
        internal static string NavigationTabStrip
        {
            get { return LxiRequiredSupport.s_navigationTabStrip; }
            set { LxiRequiredSupport.s_navigationTabStrip = value; }
        }
        internal static string Links
        {
            get { return LxiRequiredSupport.s_links; }
            set { LxiRequiredSupport.s_links = value; }
        }

        internal static string RevisionNumber
        {
            get { return LxiRequiredSupport.s_revisionNumber; }
            set { LxiRequiredSupport.s_revisionNumber = value; }
        }

        internal static string ScpiSocketPort
        {
            get { return LxiRequiredSupport.s_scpiSocketPort; }
            set { LxiRequiredSupport.s_scpiSocketPort = value; }
        }

        internal static string ScpiTelnetPort
        {
            get { return LxiRequiredSupport.s_scpiTelnetPort; }
            set { LxiRequiredSupport.s_scpiTelnetPort = value; }
        }
        /// <summary>
        /// True only when the loaded assembly has an IWebpageInformationLxiB implementation that
        /// reports it; StartLxiServer forces it to false otherwise.
        /// </summary>
        internal static bool PtpV2Enabled
        {
            get { return LxiRequiredSupport.s_ptpV2Enabled;  }
            set { LxiRequiredSupport.s_ptpV2Enabled = value; }
        }

        /// <summary>
        /// Both a null serial number from secure storage and any exception while reading it give
        /// "0", so callers always receive a string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static string SerialNumber
        {
            get
            {
                try
                {
                    return Security.SecureStorage.SerialNumber ?? "0";
                }
                //Do not want anything to happen
                catch (Exception)
                {
                    return "0";
                }
            }
        }

        internal static string SiclInterfaceName
        {
            get
            {
                // A missing key caches "Unknown". A present key whose value is absent yields null,
                // which leaves the field null, so the next read tries the registry again.
                if (s_siclInterfaceName == null)
                {
                    RegistryKey sClKey = Registry.LocalMachine.OpenSubKey(SiclInterfaceKeyName);
                    if (sClKey == null)
                    {
                        s_siclInterfaceName = "Unknown";
                    }
                    else
                    {
                        s_siclInterfaceName = (string)sClKey.GetValue(SiclInterfaceValueName);
                    }
                }
                return LxiRequiredSupport.s_siclInterfaceName;
            }
        }

        internal static string GpibAddress
        {
            get { return LxiRequiredSupport.s_gpib_address; }
            set { LxiRequiredSupport.s_gpib_address = value; }
        }
        internal static string InstrumentName
        {
            get { return LxiRequiredSupport.s_instrumentName; }
            set { LxiRequiredSupport.s_instrumentName = value; }
        }

        internal static string ShortenedInstrumentName
        {
            get { return LxiRequiredSupport.s_shortenedInstrumentName; }
            set { LxiRequiredSupport.s_shortenedInstrumentName = value; }
        }

        internal static string InstrumentImage
        {
            get { return LxiRequiredSupport.s_instrumentImage; }
            set { LxiRequiredSupport.s_instrumentImage = value; }

        }
        internal static string Copyright
        {
            get { return LxiRequiredSupport.s_copyright; }
            set { LxiRequiredSupport.s_copyright = value; }
        }
        internal static string AdditionalInfo
        {
            get { return LxiRequiredSupport.s_additionalInfo; }
            set { LxiRequiredSupport.s_additionalInfo = value; }
        }
        /// <summary>
        /// StartLxiServer does not set this property; it fills InstrumentName from the loaded
        /// object's ModelName instead.
        /// </summary>
        internal static string modelNumber
        {
            get { return LxiRequiredSupport.s_modelNumber; }
            set { LxiRequiredSupport.s_modelNumber = value; }
        }
        /// <summary>
        /// The key is the scriptindex that setButtons wrote into a password-protected link. An
        /// unknown key gives a JavaScript alert statement rather than null or an exception, so the
        /// result is always script text.
        /// </summary>
        internal static string ScriptValue(string key)
        {
            if (!s_scriptValues.Contains(key))
            {
                return "alert('Invalid key');";
            }

            return (string)s_scriptValues[key];

        }
        /// <summary>
        /// Turns the navigation bar into three strings: a TabStrip constructor, JavaScript click
        /// functions and HTML table rows. Tab and image ids use the decimal index, as in A12, while
        /// function names spell the index in words, as in AOneTwo, via ConvertToWord.
        /// </summary>
        internal static void setButtons(NavigationBar theNavbar)
        {
            NavigationBar theNav = theNavbar;
            NavigationBarButton[] theButtons = theNav.GetButtons();

            System.Text.StringBuilder sbNavigationTabStrip = new System.Text.StringBuilder();
            System.Text.StringBuilder sbNavigationJavaScript = new System.Text.StringBuilder();
            // Each Tab gets the id A plus its index and the normal, rollover and selected image
            // paths.
            sbNavigationTabStrip.Append("var tabstrip = new TabStrip(\n");
            for (int i = 0; i < theButtons.Length; i++)
            {
                sbNavigationTabStrip.Append("new Tab(\"A" + i.ToString() + "\", \"" + theButtons[i].Normal + "\", \"");
                sbNavigationTabStrip.Append(theButtons[i].Rollover + "\", \"" + theButtons[i].Selected + "\", ");
                // Buttons with no function, and all password-protected buttons, become
                // Tab.Selectable. Only unprotected JavaScript and NewWindow buttons become
                // Tab.Doit, matching the links built below.
                if (theButtons[i].Function == NavigationBarButtonFunction.None || theButtons[i].PageIsPasswordProtected) // prevent javascript buttons
                {
                    sbNavigationTabStrip.Append("Tab.Selectable)");
                }
                else
                {
                    sbNavigationTabStrip.Append("Tab.Doit)");
                }
                // Commas go between entries only; with zero buttons the result is the constructor
                // with an empty argument list.
                if (i != (theButtons.Length - 1))
                {
                    sbNavigationTabStrip.Append(",\n");
                }
            }
            sbNavigationTabStrip.Append(");");
            s_navigationTabStrip = sbNavigationTabStrip.ToString();

            // Only unprotected JavaScript and NewWindow buttons get a function; every other button
            // is reached through a plain link in the HTML pass.
            for (int i = 0; i < theButtons.Length; i++)
            {
                if (theButtons[i].Function == NavigationBarButtonFunction.JavaScript && !theButtons[i].PageIsPasswordProtected)
                {
                    // Button 3 gives "function AThree()", whose body is the button's Functionality
                    // text copied unchanged.
                    sbNavigationJavaScript.Append("function A" + ConvertToWord(i) + "()\n");
                    sbNavigationJavaScript.Append("{\n");
                    sbNavigationJavaScript.Append(theButtons[i].Functionality+"\n");
                    sbNavigationJavaScript.Append("}\n");
                }
                else if (theButtons[i].Function == NavigationBarButtonFunction.NewWindow && !theButtons[i].PageIsPasswordProtected)
                {
                    // Button 2 gets a global ATwoWindow. The function opens the URL only if that
                    // window is unset or closed, then focuses it, so repeated clicks reuse one
                    // window.
                    string variableName = "A" + ConvertToWord(i) + "Window";
                    sbNavigationJavaScript.Append(variableName + " = null;\n");
                    sbNavigationJavaScript.Append("function A" + ConvertToWord(i) + "()\n");
                    sbNavigationJavaScript.Append("{\n");
                    // For Help buttons the function first calls the content frame's getHelp when
                    // it exists and opens the window otherwise; the extra brace appended below
                    // closes that else block.
                    if (theButtons[i].Type == NavigationBarButtonType.Help )
                    {
                        sbNavigationJavaScript.Append("if (window.parent.content.getHelp)\n{\n\twindow.parent.content.getHelp();\n} else {\n" );
                    }

                    sbNavigationJavaScript.Append("if (!" + variableName + " || " + variableName + ".closed)\n");
                    sbNavigationJavaScript.Append("\t{\n");
                    sbNavigationJavaScript.Append("\t\t" + variableName + "=window.open('" + theButtons[i].Functionality + "','');\n");
                    sbNavigationJavaScript.Append("\t}\n");

                    sbNavigationJavaScript.Append("\tif(" + variableName + ")\n");
                    sbNavigationJavaScript.Append("\t{\n");
                    sbNavigationJavaScript.Append("\t\t" + variableName + ".focus();\n");
                    sbNavigationJavaScript.Append("\t}\n");
                    sbNavigationJavaScript.Append("}\n");

                    if (theButtons[i].Type == NavigationBarButtonType.Help)
                    {
                        sbNavigationJavaScript.Append("}\n");
                    }
                }

            }
            s_navigationJavaScript = sbNavigationJavaScript.ToString();

            // One table row per button, each with an anchor around the button's normal image.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < theButtons.Length; i++)
            {
                sb.Append("<tr>\n");
                sb.Append("<td width=\"120\">\n");
                sb.Append("<a ");
                // These buttons become real links into the content frame. Password-protected ones
                // go through PasswordFront.asp carrying page, functype and scriptindex, so the
                // target is only reached after the password page.
                if (theButtons[i].Function == NavigationBarButtonFunction.None || theButtons[i].PageIsPasswordProtected)
                {
                    sb.Append("href=\"");
                    if (theButtons[i].PageIsPasswordProtected)
                    {
                        sb.Append("PasswordFront.asp?page=");
                        // A JavaScript button has no page to pass, so page is "nothing" and the
                        // script itself travels by scriptindex.
                        if (theButtons[i].Function == NavigationBarButtonFunction.JavaScript)
                        {
                            sb.Append("nothing");

                        }
                        else
                        {
                            sb.Append(theButtons[i].Functionality);
                        }
                        sb.Append("&amp;functype=");
                        // The functype code is 1 for None, 2 for NewWindow and 3 for anything
                        // else, which here means JavaScript.
                        if (theButtons[i].Function == NavigationBarButtonFunction.None)
                        {
                            sb.Append("1");
                        }
                        else if (theButtons[i].Function == NavigationBarButtonFunction.NewWindow)
                        {
                            sb.Append("2");
                        }
                        else
                        {
                            sb.Append("3");
                        }
                        sb.Append("&amp;scriptindex=");
                        // The first protected JavaScript button is stored under "1" and the next
                        // under "2". ScriptValue later returns the body for that key.
                        if (theButtons[i].Function == NavigationBarButtonFunction.JavaScript)
                        {                       
                            string tmp = s_nextScriptValueIndex.ToString();
                            s_nextScriptValueIndex++;
                            s_scriptValues[tmp] = theButtons[i].Functionality;
                            sb.Append(tmp);
                        }
                        else
                        {
                            sb.Append("0");
                        }
                    }
                    else
                    {
                        // An unprotected button with no function links straight to its
                        // Functionality text.
                        sb.Append(theButtons[i].Functionality);
                    }

                    sb.Append("\" target=\"content\"\n");
                    sb.Append("onClick=\"tabstrip.MouseClick('A" + i.ToString() + "');\"\n");
                }
                else
                {
                    // Unprotected JavaScript and NewWindow buttons use href "#" and, on click,
                    // first highlight the tab, then call the function built in the JavaScript
                    // pass.
                    sb.Append("href=\"#\"\n");
                    sb.Append("onClick=\"tabstrip.MouseClick('A" + i.ToString() + "');" +
                              "A" + ConvertToWord(i) + "()\"\n");
                }
                sb.Append("onMouseOver=\"tabstrip.MouseOver('A" + i.ToString() + "');\"\n");
                sb.Append("onMouseOut=\"tabstrip.MouseOut('A" + i.ToString() + "');\"\n");
                sb.Append(">");
                sb.Append("<img alt=\"" + theButtons[i].Alternate + "\" src=\"" + theButtons[i].Normal + "\" border=\"0\" id=\"A" + i.ToString() + "\" width=\"120\">");
                sb.Append("</a></td></tr>");

                // After the first button comes a 30-pixel separator, between later buttons a
                // 10-pixel one, and none after the last. A single button is both first and last,
                // and it still gets the tall separator.
                if (i == 0)
                {
                    sb.Append("<!-- wide bluebar -->");
                    sb.Append("<tr align=\"right\">");
                    sb.Append("<td width=\"120\" height=\"30\"><img src=\"navbar/bluebar.gif\" width=\"2\" height=\"30\" alt=\"vertical line\"></td>");
                    sb.Append("</tr>");
                }
                else if (i != theButtons.Length - 1)
                {
                    sb.Append("<!-- wide bluebar -->");
                    sb.Append("<tr align=\"right\">");
                    sb.Append("<td width=\"120\" height=\"10\"><img src=\"navbar/bluebar.gif\" width=\"2\" height=\"10\" alt=\"vertical line\"></td>");
                    sb.Append("</tr>");
                }
            }
            s_buttons = sb.ToString();
        }


        internal static Uri HomePageUrl
        {
            get { return s_homePageUrl; }
            set
            {
                // Uri's != operator compares by value, so assigning an equal Uri keeps the
                // existing instance.
                if (s_homePageUrl != value)
                {
                    s_homePageUrl = value;
                }
            }
        }


        internal static Uri DriverUrl
        {
            get { return s_driverUrl; }
            set
            {
                if (s_driverUrl != value)
                {
                    s_driverUrl = value;
                }

            }
        }

        internal static ICollection ConnectedDevices
        {
            get { return s_connectedDevices; }
            set
            {
                s_connectedDevices = value;   
            }
        }

        internal static ICollection IviSoftwareModuleDecriptions
        {
            get { return s_iviSoftwareModuleDecriptions; }
            set { s_iviSoftwareModuleDecriptions = value; }
        }


        internal static string Extension
        {
            get { return s_extension; }
            set
            {
                if (s_extension != value)
                {
                    s_extension = value;
                }

            }
        }
        /// <summary>
        /// Spells each decimal digit of i as a word: 12 gives "OneTwo" and 0 gives "Zero". A minus
        /// sign would fail Convert.ToInt32, but the only callers pass loop indices of zero or more.
        /// </summary>
        private static string ConvertToWord(int i)
        {
            string number = i.ToString();
            StringBuilder sb = new StringBuilder();

            for (int o = 0; o < number.Length; o++)
            {
                int digit = Convert.ToInt32(number.Substring(o, 1));
                switch (digit)
                {
                    case 0:
                        sb.Append("Zero");
                        break;
                    case 1:
                        sb.Append("One");
                        break;
                    case 2:
                        sb.Append("Two");
                        break;
                    case 3:
                        sb.Append("Three");
                        break;
                    case 4:
                        sb.Append("Four");
                        break;
                    case 5:
                        sb.Append("Five");
                        break;
                    case 6:
                        sb.Append("Six");
                        break;
                    case 7:
                        sb.Append("Seven");
                        break;
                    case 8:
                        sb.Append("Eight");
                        break;
                    case 9:
                        sb.Append("Nine");
                        break;

                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Kept so StopLxiServer removes the same delegate that StartLxiServer registered.
        /// </summary>
        private static LanStatusDetect s_lanStatusDetect;
        
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static void StartLxiServer()
        {
            string msg;

            try
            {
                IWebpageInformation iWebPages = null;
                IWebpageInformationLxiB iWebPagesLxiB = null;
                // A missing subkey is only logged; startup continues with the default values,
                // reads the settings and still starts the COM thread.
                RegistryKey agilentRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Agilent");
                if (null == agilentRegKey)
                {
                    msg = "The WebPageData.dll registry key was not found.  No instrument specific information is available.";
                    msg += "\nThis will result in the Lxi Web Pages not showing correctly.";
                    EventLogHelper.WriteEntry(msg, EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
                }
                else
                {
                    // This value holds the file path of the assembly that supplies the instrument
                    // data.
                    string theKey = "WebPageInformation";
                    object objKeyValue = agilentRegKey.GetValue(theKey);
                    string keyValue = (string)objKeyValue;

                    // Unlike a missing subkey, an empty or absent path returns at once: no
                    // settings are read, no LAN notices are registered and no COM thread starts.
                    if (string.IsNullOrEmpty(keyValue))
                    {
                        msg = string.Format("The registry entry value {0} for the key {1} is empty.", theKey, agilentRegKey.ToString());
                        msg += "\nThis will result in the Lxi Web Pages not showing correctly.";
                        EventLogHelper.WriteEntry(msg, EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
                        return;
                    }
                    else
                    {
                        try
                        {
                            // Failures in LoadFrom or GetTypes land in the catch below, leaving
                            // both interface references null.
                            Assembly assy = Assembly.LoadFrom(keyValue);
                            Type[] theTypes = assy.GetTypes();

                            //Instantiate the desired WebPagesDllTest
                            iWebPages = null;
                            iWebPagesLxiB = null;
                            // Every class in the assembly is instantiated. A failed cast leaves
                            // the earlier reference untouched, so the last class implementing each
                            // interface wins. Classes that cannot be created, such as ones without
                            // a public parameterless constructor, are logged and skipped.
                            foreach (Type aTyp in theTypes)
                            {
                                if (aTyp.IsClass)
                                {
                                    try
                                    {
                                        object oWPImp = Activator.CreateInstance(aTyp);

                                        try
                                        {
                                            // A direct cast throws InvalidCastException for
                                            // classes lacking the interface; the warning is logged
                                            // and the loop goes on.
                                            iWebPages = (IWebpageInformation)oWPImp;
                                        }
                                        catch (InvalidCastException ice)
                                        {
                                            msg = string.Format("Unable to cast the object of type {0} to the IWebPageInformation interface", oWPImp.GetType());
                                            msg += string.Format("\nThe actual exception was {0}.",ice.Message);
                                            EventLogHelper.WriteEntry(msg, EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
                                        }

                                        try
                                        {
                                            // The LxiB interface is optional, so a failed cast is
                                            // logged only at Information level.
                                            iWebPagesLxiB = (IWebpageInformationLxiB)oWPImp;
                                        }
                                        catch (InvalidCastException ice)
                                        {
                                            msg = string.Format("Unable to cast the object of type {0} to the IWebPageInformationLxiB interface", oWPImp.GetType());
                                            msg += "\nThis is only a problem if the instrument is supposed to be PtpV2 enabled.";
                                            msg += "\nMost instruments can ignore this warning.";
                                            msg += string.Format("\nThe actual exception was {0}.", ice.Message);
                                            EventLogHelper.WriteEntry(msg, EventLogEntryType.Information, EventLogCategory.StartupAndShutdown);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        msg = string.Format("Unable to create an instance of type {0} from assembly named {1}", aTyp.ToString(), keyValue);
                                        msg += "\nThis will result in the Lxi Web Pages not showing correctly.";
                                        msg += string.Format("\nThe actual exception was {0}.",e.Message);
                                        EventLogHelper.WriteEntry(msg, EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
                                    }
                           }
                            }
                        }
                        catch (Exception ex)
                        {
                            msg = string.Format("Unable to load the assembly {0}",keyValue);
                            msg += "\nThis will result in the Lxi Web Pages not showing correctly.";
                            msg += "\n" + string.Format("The actual exception message was {0}.", ex.Message);
                            EventLogHelper.WriteEntry(msg, EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
                        }
                    }
                }

                if (null != iWebPages)
                {
                    IsInstrument = iWebPages.IsInstrument;
                    SupportsAutoMdix = iWebPages.SupportsAutoMdix;
                    RevisionNumber = iWebPages.FirmwareRevision;
                    IsLXI = iWebPages.IsLxiCompliant;
                    LXIclass = iWebPages.LxiClass;
                    LXIversion = iWebPages.LxiVersion;
                    SupportsSCPI = iWebPages.SupportsScpi;

                    // Ports, GPIB and USB data are read only for SCPI instruments. Otherwise they
                    // keep their defaults; for example, SupportsGPIB stays false.
                    if (SupportsSCPI)
                    {
                        ScpiTelnetPort = iWebPages.ScpiTelnetPort.ToString();
                        ScpiSocketPort = iWebPages.ScpiTcpipSocketPort.ToString();

                        SupportsGPIB = iWebPages.SupportsGpib;
                        if (SupportsGPIB)
                        {
                            GpibAddress = iWebPages.GpibAddress.ToString();
                        }
                        SupportsUSB = iWebPages.SupportsUsb;
                    }

                    InstrumentImage = iWebPages.WelcomePageDeviceImageLocation;
                    BannerName = iWebPages.TopBannerBarText;
                    Copyright = iWebPages.WelcomePageCopyrightHtml;
                    InstrumentName = iWebPages.ModelName;
                    ShortenedInstrumentName = iWebPages.ShortenedInstrumentName;
                    setLinks(iWebPages.GetTopBannerBarLinks());
                    setButtons(iWebPages.WebpageNavigationBar);
                    DriverUrl = iWebPages.DriverUrl;
                    ConnectedDevices = iWebPages.ConnectedDevices();
                    IviSoftwareModuleDecriptions = iWebPages.IviSoftwareModuleDescriptions();
                    Extension = iWebPages.Extension;
                }

                // Reset explicitly, so a missing LxiB object always leaves PTP v2 off.
                if (null != iWebPagesLxiB)
                {
                    PtpV2Enabled = iWebPagesLxiB.PtpV2Enabled;
                }
                else
                {
                    PtpV2Enabled = false;
                }
                // Runs after the assembly values are copied, so a saved password replaces the
                // default.
                ReadLxiSettings();
                try
                {
                    // The field is assigned before the call, so StopLxiServer has the delegate
                    // even if registration throws; the failure is logged and startup continues.
                    LanStatusManager.AddLanStatusNotifications(s_lanStatusDetect = new LanStatusDetect(LanStatusChanged));
                }
                catch (Exception ex)
                {
                    msg = "Failed to add the Lxi Lan status notifications.\n";
                    msg += "This may be due to the Agilent Lxi Web Service not having permission to interact with the desktop.\n";
                    msg += string.Format("The actual exception message was\n'{0}'.",ex.Message); 
                    EventLogHelper.WriteEntry(msg , EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
                }

                {
                    // The instance exists only to start the request thread.
                    LxiRequiredSupport lxiHack = new LxiRequiredSupport();
                    lxiHack.ListenForRequests();
                }
            }
            catch (Exception ex)
            {
                msg = "An unanticipated exception was caught while starting the LxiWebService\n";
                msg += string.Format("The actual exception message was\n'{0}'.", ex.Message);
                EventLogHelper.WriteEntry(msg, EventLogEntryType.Warning, EventLogCategory.StartupAndShutdown);
            }
        }

        private static void LanStatusChanged()
        {
        }

        /// <summary>
        /// Posts the quit message to the recorded COM thread, then removes the LAN status handler
        /// added by StartLxiServer.
        /// </summary>
        internal static void StopLxiServer()
        {
            NativeMethods.PostThreadMessage(comThreadID, NativeMethods.Ws_QUIT, new IntPtr(), new IntPtr());
            LanStatusManager.RemoveLanStatusNotifications(s_lanStatusDetect);
        }

        internal void ListenForRequests()
        {
            Thread t =
                new Thread(new ThreadStart(DoListenForRequests));
            t.Name = "DoListenForRequests";
            // A background thread does not keep the process alive after the foreground threads
            // end.
            t.IsBackground = true;
            t.Start();
        }

        private void DoListenForRequests()
        {
            LxiDioMngr lxiDioMngr = LxiDioMngr.Instance;

            // The id is recorded before registration starts, so StopLxiServer can reach this
            // thread while RegisterCOMObjects is running.
            comThreadID = NativeMethods.CurrentThreadId();

            // All four COM objects share the single LxiDioMngr instance.
            LxiRequired lxiRequired = new LxiRequired(lxiDioMngr);
            LxiPrecisionTime lxiPrecisionTime = new LxiPrecisionTime(lxiDioMngr);
            LxiEventLog lxiEventLog = new LxiEventLog(lxiDioMngr);
            LxiOffsetLog lxiOffsetLog = new LxiOffsetLog(lxiDioMngr);
            NativeMethods.RegisterCOMObjects(lxiRequired, lxiPrecisionTime, lxiEventLog, lxiOffsetLog);
            Console.WriteLine("Done listening for requests");
        }
        /// <summary>
        /// A null array leaves s_links unchanged and an empty one gives an empty string. Every
        /// link, the last included, is followed by a white separator bar.
        /// </summary>
        internal static void setLinks(TopBannerBarLink[] theLinks)
        {
            TopBannerBarLink[] theLinksBox = theLinks;
            if (theLinksBox != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (TopBannerBarLink theLink in theLinksBox)
                {
                    sb.Append("<a href=\"");
                    sb.Append(theLink.Link.ToString());
                    sb.Append("\" class=\"weblink\" target=_blank>");
                    sb.Append(theLink.Description);
                    sb.Append("</a><font style=\"FONT-SIZE: 12px; COLOR: white; FONT-FAMILY: Arial, Helvetica, Sans-Serif;"
                        + " TEXT-DECORATION: none\">&nbsp;|&nbsp;</font>");
                }
                s_links = sb.ToString();
            }
        }

        /// <summary>
        /// Each get and set opens the registry afresh, with no caching; the setter opens the key
        /// writable.
        /// </summary>
        internal static string Description
        {
            get
            {
                RegistryKey identKey = Registry.LocalMachine.OpenSubKey(IdentKey);
                return (string)identKey.GetValue(DescriptionValue);
            }
            set
            {
                RegistryKey identKey = Registry.LocalMachine.OpenSubKey(IdentKey, true);
                identKey.SetValue(DescriptionValue, value);
            }
        }

        /// <summary>
        /// Writes what ReadLxiSettings reads: the password and description, with the network
        /// settings beside them, to the scratch stream.
        /// </summary>
        internal static void SaveLxiSettings()
        {
            // Current network settings are read fresh and stored in the same scratch stream, ahead
            // of the password and description.
            Agilent.Cdf.Api.SystemManagement.NetworkConfiguration networkConfig = new Agilent.Cdf.Api.SystemManagement.NetworkConfiguration();
            networkConfig.Retrieve();
            SecureStorage.Add(networkConfig, SecureStreamId.Scratch1Pad);
            SecureStorage.Add(new LxiSerializedData(Password, Description), SecureStreamId.Scratch1Pad);
            SecureStorage.Write(SecureStreamId.Scratch1Pad, true);
        }

        /// <summary>
        /// Applies only the password from the first saved LxiSerializedData entry. A null list
        /// leaves the password unchanged, and a MemberAccessException is swallowed. An empty list
        /// makes aList[0] throw, which escapes to StartLxiServer's outer catch.
        /// </summary>
        internal static void ReadLxiSettings()
        {
            // This read sits outside the try, so its exceptions reach the caller.
            SecureStorage.Read(SecureStreamId.Scratch1Pad, true);
            try
            {
                ArrayList aList = Agilent.Cdf.Api.Security.SecureStorage.Retrieve(typeof(Agilent.Cdf.Api.Lxi.LxiSerializedData), Agilent.Cdf.Api.Security.SecureStreamId.Scratch1Pad);
                if (aList != null)
                {
                    LxiSerializedData theData = (LxiSerializedData)aList[0];

                    LxiRequiredSupport.Password = theData.Password;

                    Agilent.Cdf.Api.Security.SecureStorage.Retrieve(typeof(Agilent.Cdf.Api.SystemManagement.NetworkConfiguration),Agilent.Cdf.Api.Security.SecureStreamId.Scratch1Pad);
                }
            }
            catch (System.MemberAccessException)
            {
                // Unable to read config file
            }           
        }

        /// <summary>
        /// These three methods return true and have no other effect.
        /// </summary>
        internal static bool EnableIcmpPing()
        {
            return true;
        }

        internal static bool EnableDynamicDns()
        {
            return true;
        }
        internal static bool DisableDynamicDns()
        {
            return true;
        }
        internal static string PtpClockInElapsedSecondsFormat
        {
            get
            {
                // A new precision-time object is created on each read; the value is the clock
                // reading as the precision-time object gives it.
                LxiPrecisionTime ptp = new LxiPrecisionTime(LxiDioMngr.Instance);
                
                return ptp.GetInstrumentPtpClockInElapsedSeconds();
            }

        }
    }   //End of class LxiRequiredSupport
}   //End of namespace
