using System;
using System.Collections;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The instrument's description for the LXI web pages. The instrument's plug-in library (named
    /// by the registry value HKLM\SOFTWARE\Agilent "WebPageInformation") holds a class with a public
    /// parameterless constructor implementing it; LxiRequiredSupport.StartLxiServer copies its values.
    /// </summary>
    public interface IWebpageInformation
    {
        /// <summary>Whether the device is an instrument.</summary>
        bool IsInstrument { get; }

        /// <summary>Whether the LAN port supports automatic MDI/MDI-X.</summary>
        bool SupportsAutoMdix { get; }

        /// <summary>The firmware revision shown on the welcome page.</summary>
        string FirmwareRevision { get; }

        /// <summary>Whether the instrument is LXI compliant.</summary>
        bool IsLxiCompliant { get; }

        /// <summary>The LXI class, such as "C".</summary>
        string LxiClass { get; }

        /// <summary>The LXI version, such as "1.1".</summary>
        string LxiVersion { get; }

        /// <summary>Whether the instrument takes SCPI commands.</summary>
        bool SupportsScpi { get; }

        /// <summary>The SCPI telnet port.</summary>
        int ScpiTelnetPort { get; }

        /// <summary>The SCPI socket port.</summary>
        int ScpiTcpipSocketPort { get; }

        /// <summary>Whether the instrument has a GPIB interface.</summary>
        bool SupportsGpib { get; }

        /// <summary>The GPIB address.</summary>
        int GpibAddress { get; }

        /// <summary>Whether the instrument has a USB interface.</summary>
        bool SupportsUsb { get; }

        /// <summary>The location of the instrument's image on the welcome page.</summary>
        string WelcomePageDeviceImageLocation { get; }

        /// <summary>The text of the top banner bar.</summary>
        string TopBannerBarText { get; }

        /// <summary>The copyright HTML of the welcome page.</summary>
        string WelcomePageCopyrightHtml { get; }

        /// <summary>The model name.</summary>
        string ModelName { get; }

        /// <summary>The shortened instrument name.</summary>
        string ShortenedInstrumentName { get; }

        /// <summary>The links of the top banner bar.</summary>
        TopBannerBarLink[] GetTopBannerBarLinks();

        /// <summary>The navigation bar of the web pages.</summary>
        NavigationBar WebpageNavigationBar { get; }

        /// <summary>Where the instrument's driver can be had.</summary>
        Uri DriverUrl { get; }

        /// <summary>The devices (Uri) connected to the instrument.</summary>
        ICollection ConnectedDevices();

        /// <summary>The instrument's IVI software modules (IviSoftwareModuleDescription).</summary>
        ICollection IviSoftwareModuleDescriptions();

        /// <summary>The XML of the identification document's Extension element.</summary>
        string Extension { get; }
    }
}
