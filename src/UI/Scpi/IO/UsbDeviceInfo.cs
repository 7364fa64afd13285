using System;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// Include the following information in the device descriptor so the device
	/// can be used as a Class 0xFE USB-TMC IEEE-488.2 device.
	/// This structure contains information regarding the significant fields of a
	/// descriptor in a USB device.
	/// </summary>
	public struct UsbDeviceInfo
	{
		private short m_usbVersionBcd;
		private short m_vendorIdentificationNumber;
		private short m_productIdentificationNumber;
		private short m_deviceReleaseNumberBcd;
		private string m_manufacturerString;
		private string m_productString;
		private string m_serialNumberString;
		private bool m_selfPowered;
		private bool m_remoteWakeup;
		private byte m_configurationValue;
		private byte m_maximumPower;
		private byte m_interfaceClass;
		private byte m_interfaceSubClass;
		private byte m_interfaceProtocol;
		private byte m_filler0;
		private byte m_filler1;
		private byte m_filler2;
		private UsbDmaDirectionHint m_dmaDirection;
		private short m_usbTmcBcd;
		private bool m_indicatorPulse;
		private bool m_isTalkOnly;
		private bool m_isListenOnly;
		private bool m_terminationCharSupported;
		private short m_usb488VersionBcd;
		private bool m_is488Dot2;
		private bool m_acceptRemoteLocalCommands;
		private bool m_acceptMessageIdTrigger;
		private bool m_isScpi;
		private bool m_is488SR1;
		private bool m_is488RL1;
		private bool m_is488DT1;


		/// <summary>
		/// The USB version is encoded in BCD (short). It should be
		/// 2.0 for Universal Serial Bus Specification Revision 2.0.
		/// </summary>
		public short UsbVersionBcd
		{
			get {return m_usbVersionBcd;}
			set {m_usbVersionBcd = value;}
		}


		/// <summary>
		/// A numeric loaned by USB-IF to the manufacturer.
		/// </summary>
		public short VendorIdentificationNumber
		{
			get {return m_vendorIdentificationNumber;}
			set {m_vendorIdentificationNumber = value;}
		}


		/// <summary>
		/// A numeric defined by the manufacturer for this specific product.
		/// </summary>
		public short ProductIdentificationNumber
		{
			get {return m_productIdentificationNumber;}
			set {m_productIdentificationNumber = value;}
		}

		
		/// <summary>
		/// The device version is encoded in BCD (short). It should be your 
		/// product's revision number.
		/// </summary>
		public short DeviceReleaseNumberBcd
		{
			get {return m_deviceReleaseNumberBcd;}
			set {m_deviceReleaseNumberBcd = value;}
		}


		/// <summary>
		/// This is a fixed 32 char wide string. Only the first 21 bytes are used
		/// to construct a string. This string would ideally be Agilent 
		/// Technologies or some 3rd party components' manufacturer name.
		/// </summary>
		[Obsolete("This is set automatically to 'Agilent Technologies'.  Obsoleted March 26, 2007.",
			false)]
		public string ManufacturerString
		{
			get {return m_manufacturerString;}
			set {m_manufacturerString = value;}
		}


		/// <summary>
		/// This is a fixed 32 char wide string. Only the first 31 bytes are used
		/// to construct a string. This string is used to store the model number
		/// of your product. It is usually saved in the ACG Map and will be  
		/// returned by the
		/// <see cref="SessionId.InstrumentSerialNumber">
		/// InstrumentSerialNumber</see> property. It will be returned in
		/// the *IDN? command. For example: MSO5000, TDS200, BOX6000.
		/// </summary>
		[Obsolete("This is set automatically to the model number stored in "+
			"secure storage.  Obsoleted March 26, 2007.",
			false)]
		public string ProductString
		{
			get {return m_productString;}
			set {m_productString = value;}
		}


		/// <summary>
		/// This is a fixed 32 char wide string. Only the first 11 bytes are used
		/// to construct a string. This string is used to store the serial 
		/// number of your product. It is usually saved in the ACG Map and will 
		/// be returned by the
		/// <see cref="SessionId.InstrumentSerialNumber">
		/// InstrumentSerialNumber</see> property. It will be returned
		/// in the *IDN? command.
		/// </summary>
		[Obsolete("This is set automatically to the serial number stored in "+
			"secure storage.  Obsoleted March 26, 2007.",
			false)]
		public string SerialNumberString
		{
			get {return m_serialNumberString;}
			set {m_serialNumberString = value;}
		}


		/// <summary>
		/// This boolean permits you to set the self powered property for the
		/// device configuration descriptor.
		/// </summary>
		public bool SelfPowered
		{
			get {return m_selfPowered;}
			set {m_selfPowered = value;}
		}


		/// <summary>
		/// This boolean permits you to have the device provide remote wake up
		/// functionality.
		/// </summary>
		public bool RemoteWakeup
		{
			get {return m_remoteWakeup;}
			set {m_remoteWakeup = value;}
		}


		/// <summary>
		/// The value for the CONFIGURATION that will be returned from a GET_DESCRIPTOR
		/// request of type CONFIGURATION when the index is 0.
		/// </summary>
		public byte ConfigurationValue
		{
			get {return m_configurationValue;}
			set {m_configurationValue = value;}
		}


		/// <summary>
		/// The maximum power for the device configuration descriptor.
		/// </summary>
		public byte MaximumPower
		{
			get {return m_maximumPower;}
			set {m_maximumPower = value;}
		}


		/// <summary>
		/// The interface class from the standard class codes to use 
		/// for the device's interface descriptor. This value should be the 
		/// value used for USB-TMC which will be 0xFE.
		/// </summary>
		public byte InterfaceClass
		{
			get {return m_interfaceClass;}
			set {m_interfaceClass = value;}
		}


		/// <summary>
		/// The interface subclass from the standard class codes to use 
		/// for the device's interface descriptor. This value should be the 
		/// value used for USB-TMC which will be 0x03.
		/// </summary>
		public byte InterfaceSubClass
		{
			get {return m_interfaceSubClass;}
			set {m_interfaceSubClass = value;}
		}


		/// <summary>
		/// The interface protocol from the standard class codes to use 
		/// for the device's interface descriptor. This value should be the 
		/// value used for USB-TMC which will be 0x01 or 0x00 depending on if
		/// you're using USB488.
		/// </summary>
		public byte InterfaceProtocol
		{
			get {return m_interfaceProtocol;}
			set {m_interfaceProtocol = value;}
		}


		/// <summary>
		/// This property is used to tell the driver how to setup the 
		/// OUT/IN endpoints. The way to think of this is, "what DMA direction do
		/// you expect to be used most frequently on the the BULK data 
		/// endpoints."
		/// </summary>
		/// <remarks>
		/// If you set the DmaDirection to in then you'll want to specify 
		/// inputBuffersize &gt;= your normal max response size and 
		/// outputBufferSize=2x your mtu. If you set the dmaDirection
		/// to out then you'll want to specify inputBuffersize &gt;= 2x your mtu and
		/// outputBufferSize=sum( your max interleved response + overhead ).

		/// You can calculate your maximum interleaved response as follows:
		/// The <c>Max bulk endpoint wMaxPacketSize</c> ( max packet size ) =512
		/// Bulk Header (BH) =12 
		/// Alignment =3 
		/// Max AE Packet= BH+AL+MPS=527 
		/// Max Interleaved Response= MAE * MP=16 * Max AE Packet=8431
		/// </remarks>
		public UsbDmaDirectionHint DmaDirection
		{
			get {return m_dmaDirection;}
			set {m_dmaDirection = value;}
		}


		/// <summary>
		/// The USB-TMC version is encoded in BCD (short). 
		/// <example>0x100 for TMC version 1.0.</example>
		/// </summary>
		public short UsbTmcBcd
		{
			get {return m_usbTmcBcd;}
			set {m_usbTmcBcd = value;}
		}


		/// <summary>
		/// Usb-Tmc attribute for device->host comms: Device pulses maintained 
		/// STB on interrupt endpoint.
		/// </summary>
		/// <remarks>
		/// [Spec table 4 pg 17 USB-TMC] If you're going to send SRQs over
		/// the interrupt endpoint, set this property to true.
		/// </remarks>
		public bool IndicatorPulse
		{
			get {return m_indicatorPulse;}
			set {m_indicatorPulse = value;}
		}


		/// <summary>
		/// A talk only device and not a listener.
		/// </summary>
		/// <remarks>
		/// USB-TMC-488 attribute for Device Capabilities [USB-TMC 3.2.2] 
		/// that permits the instrument to direct the computer to listen only.
		/// </remarks>
		public bool IsTalkOnly
		{
			get {return m_isTalkOnly;}
			set {m_isTalkOnly = value;}
		}


		/// <summary>
		/// A listen only device and not a talker.
		/// </summary>
		/// <remarks>
		/// USB-TMC-488 attribute for Device Capabilities [USB-TMC 3.2.2] 
		/// that permits the instrument to direct the computer to talk only.
		/// </remarks>
		public bool IsListenOnly
		{
			get {return m_isListenOnly;}
			set {m_isListenOnly = value;}
		}


		/// <summary>
		/// Usb-Tmc attribute for Device Capabilities [USB-TMC 3.2.2].
		/// It is <b>not</b> used by this driver or the Agilent I/OLibraries.
		/// </summary>
		/// <remarks>
		/// Setting this property to <see langword="true"/> tells the computer
		/// that you will support message termination enable.  This is not used
		/// by this driver or Agilent's I/O Libraries.  It should be <b>false</b>
		/// unless you're doing USB488v1 communications in your own code.
		/// </remarks>
		public bool TerminationCharSupported
		{
			get {return m_terminationCharSupported;}
			set {m_terminationCharSupported = value;}
		}


		/// <summary>
		/// The USB488 version to report in the Usb-Tmc-488 interface descriptor.
		/// The version is encoded in BCD (short). This value should be 
		/// 0x100 for USB488 1.0.
		/// </summary>
		public short Usb488VersionBcd
		{
			get {return m_usb488VersionBcd;}
			set {m_usb488VersionBcd = value;}
		}


		/// <summary>
		/// A device that conforms to ieee488.2 set this value to true.
		/// </summary>
		/// <remarks>
		/// See USB488v1 section 4.3.1
		/// </remarks>
		public bool Is488Dot2
		{
			get {return m_is488Dot2;}
			set {m_is488Dot2 = value;}
		}


		/// <summary>
		/// This device supports REN_CONTROL/IFC/GO_TO_LOCAL/LOCAL_LOCKOUT.
		/// Used to interface with remote/local and rwlock commands.
		/// </summary>
		/// <remarks>
		/// See USB488v1 section 4.3.1 It is required that you provide an 
		/// IRemoteLocalEx implementation if you set this value to true.
		/// </remarks>
		/// <exception cref="InstrumentException">The arguments you have set violate the rules 
		/// specified in the
		/// Ni4882 Formatting Instructions and Users Guide.</exception>
		public bool AcceptRemoteLocalCommands
		{
			get {return m_acceptRemoteLocalCommands;}
			set {m_acceptRemoteLocalCommands = value;}
		}


		/// <summary>
		/// This value should be set to true if you're going to be supporting the
		/// USB488 TRIGGER command (IEEE-488.2 Group Execute Trigger).
		/// </summary>
		/// <remarks>
		/// See USB488v1 section 4.3.1 It is required that you provide an 
		/// IDispatchTrigger implementation if you set this value to true.
		/// </remarks>
		/// <exception cref="InstrumentException">The arguments you have set violate the rules 
		/// specified in the
		/// Ni4882 Formatting Instructions and Users Guide.</exception>
		public bool AcceptMessageIdTrigger
		{
			get {return m_acceptMessageIdTrigger;}
			set {m_acceptMessageIdTrigger = value;}
		}


		/// <summary>
		/// This device supports scpi commands.
		/// </summary>
		/// <remarks>
		/// See USB488v1 section 4.3.1
		/// </remarks>
		/// <exception cref="InstrumentException">The arguments you have set violate the rules 
		/// specified in the
		/// Ni4882 Formatting Instructions and Users Guide.</exception>
		public bool IsScpi
		{
			get {return m_isScpi;}
			set {m_isScpi = value;}
		}


		/// <summary>
		/// This device supports all the ieee488.2 status reporting commands.
		/// </summary>
		/// <remarks>
		/// See USB488v1 section 4.3.1.
		/// <para>
		/// ISCPI Status Bit Summary is here (ieee488.2v41):
		/// http://standards.ieee.org/catalog/olis/busarch.html#488.2_1987
		/// return the document Std 488.2-1987 (40 pg 3.2 meg).
		/// </para></remarks>
		/// <exception cref="InstrumentException">The arguments you have set violate the rules 
		/// specified in the
		/// Ni4882 Formatting Instructions and Users Guide.</exception>
		public bool Is488SR1
		{
			get {return m_is488SR1;}
			set {m_is488SR1 = value;}
		}


		/// <summary>
		/// This device supports the REN_CONTROL/IFC/GO_TO_LOCAL/LOCAL_LOCKOUT 
		/// commands.
		/// </summary>
		/// <remarks>
		/// It is required that you provide an 
		/// IRemoteLocalEx implementation if you set this value to true.
		/// See USB488v1 section 4.3.1
		/// <para>
		/// ISCPI Remote Local Summary is here (ieee488.2v41):
		/// http://standards.ieee.org/catalog/olis/busarch.html#488.2_1987
		/// return the document Std 488.2-1987 (40 pg 3.2 meg).
		/// </para>
		/// </remarks>
		/// <exception cref="InstrumentException">The arguments you have set violate the rules 
		/// specified in the
		/// Ni4882 Formatting Instructions and Users Guide.</exception>
		public bool Is488RL1
		{
			get {return m_is488RL1;}
			set {m_is488RL1 = value;}
		}


		/// <summary>
		/// This device supports the TRIGGER command (IEEE-488.2 Group Execute Trigger).
		/// </summary>
		/// <remarks>
		/// It is required that you provide an
		/// IDispatchTrigger implementation if you set this value to true.
		/// See USB488v1 section 4.3.1
		/// <para>
		/// ISCPI Device Trigger Summary is here (ieee488.2v41): 
		/// http://standards.ieee.org/catalog/olis/busarch.html#488.2_1987
		/// return the document Std 488.2-1987 (40 pg 3.2 meg).
		/// </para>
		/// </remarks>
		/// <exception cref="InstrumentException">The arguments you have set violate the rules
		/// specified in the
		/// Ni4882 Formatting Instructions and Users Guide.</exception>
		public bool Is488DT1
		{
			get {return m_is488DT1;}
			set {m_is488DT1 = value;}
		}
	}
}
