// Test helper: the web page description a plug-in of an LXI class C instrument with PTP V2 gives.
using System;
using System.Collections;
using Agilent.Cdf.Api.Lxi;

namespace LxiWebPageData
{
    /// <summary>
    /// Every member returns a constant, so page data built from it can be checked against known
    /// strings and numbers.
    /// </summary>
    public class TestWebpageInformation : IWebpageInformationLxiB
    {
        public bool IsInstrument { get { return true; } }
        public bool SupportsAutoMdix { get { return true; } }
        public string FirmwareRevision { get { return "A.01.02"; } }
        public bool IsLxiCompliant { get { return true; } }
        public string LxiClass { get { return "C"; } }
        public string LxiVersion { get { return "1.2"; } }
        public bool SupportsScpi { get { return true; } }
        /// <summary>
        /// The Telnet and socket ports differ, 6024 and 6025, so a page showing the wrong one is
        /// caught.
        /// </summary>
        public int ScpiTelnetPort { get { return 6024; } }
        public int ScpiTcpipSocketPort { get { return 6025; } }
        public bool SupportsGpib { get { return true; } }
        public int GpibAddress { get { return 18; } }
        /// <summary>
        /// USB is off while SCPI and GPIB are on, so both supported and unsupported interfaces are
        /// covered.
        /// </summary>
        public bool SupportsUsb { get { return false; } }
        public string WelcomePageDeviceImageLocation { get { return "images/tester.png"; } }
        public string TopBannerBarText { get { return "Tester Banner"; } }
        public string WelcomePageCopyrightHtml { get { return "&copy; Tester"; } }
        public string ModelName { get { return "Tester Model 1"; } }
        public string ShortenedInstrumentName { get { return "TM1"; } }
        public string Extension { get { return ""; } }
        public bool PtpV2Enabled { get { return true; } }
        public Uri DriverUrl { get { return new Uri("http://driver.example/tm1"); } }
        /// <summary>
        /// Both collections are empty, so lists built from them have no entries.
        /// </summary>
        public ICollection ConnectedDevices() { return new ArrayList(); }
        public ICollection IviSoftwareModuleDescriptions() { return new ArrayList(); }

        public TopBannerBarLink[] GetTopBannerBarLinks()
        {
            // One link only, so the banner data holds a single Support entry.
            return new TopBannerBarLink[] { new TopBannerBarLink("Support", new Uri("http://support.example/")) };
        }

        /// <summary>
        /// A new bar with two buttons is built on each read.
        /// </summary>
        public NavigationBar WebpageNavigationBar
        {
            get
            {
                NavigationBar bar = new NavigationBar();
                // The calibrate button runs a JavaScript snippet and passes true as its last
                // argument; the help button opens its page in a new window and leaves that
                // argument at its default.
                bar.AddButton(new NavigationBarButton("alert('calibrate');", "navbar/cal", "Calibrate", NavigationBarButtonType.Custom, NavigationBarButtonFunction.JavaScript, true));
                bar.AddButton(new NavigationBarButton("help.htm", "navbar/help", "Help", NavigationBarButtonType.Help, NavigationBarButtonFunction.NewWindow));
                return bar;
            }
        }
    }
}
