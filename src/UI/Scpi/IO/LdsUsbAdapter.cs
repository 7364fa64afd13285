using System.Runtime.InteropServices;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// USB device connection; it describes this instrument to the host through the parameters
	/// passed to UsbOpen.
	/// </summary>
	internal class LdsUsbAdapter : LdsIoAdapter
	{
		/// <summary>
		/// The bool arguments use two marshalling sizes: SelfPowered and RemoteWakeup as 4-byte
		/// BOOL, the rest as one byte; each must match the native prototype or later arguments
		/// shift.
		/// </summary>
		private class NativeMethods
		{
			/// <summary>
			/// Opens a USB device connection.
			/// </summary>
			/// <param name="inputSize">Size of input buffer allocated byinstrument driver; in bytes</param>
			/// <param name="outputSize">
			/// Size of output buffer allocated by instrument driver; in bytes</param>
			/// <param name="UsbVersionBcd">Standard USB version; typically set to 0x110; 
			/// in binary-coded-decimal format.</param>
			/// <param name="VendorIdentificationNumber">Device vendor identification number.</param>
			/// <param name="ProductIdentificationNumber">Product identification number.</param>
			/// <param name="DeviceReleaseNumberBcd">Product release number in binary-coded-decimal format.</param>
			/// <param name="ManufacturerString">Manufacturer string; maximum length of 31 characters.</param>
			/// <param name="ProductString">Product string; maximum length of 31 characters.</param>
			/// <param name="SerialNumberString">Serial number string; maximum length of 31 characters.</param>
			/// <param name="SelfPowered">True if device is self powered; false if bus powered.</param>
			/// <param name="RemoteWakeup">True if remote wake-up is supported; otherwise false.</param>
			/// <param name="ConfigurationValue">Maximum capacity of USB device.</param>
			/// <param name="MaximumPower">Maximum power draw from bus power; in milliamperes.</param>
			/// <param name="InterfaceClass">USB interface class; maximum capacity is 0xFF.</param>
			/// <param name="InterfaceSubClass">USB interface subclass; maximum capacity is 0xFF.</param>
			/// <param name="InterfaceProtocol">USB interface protocol; maximum capacity is 0xFF.</param>
			/// <param name="DmaDirection">
			/// USBTMC-specific word containing Bit-Packed Attributes of the device.
			/// </param>
			/// <param name="UsbTmcBcd">Revision of implemented USBTMC specification.</param>
			/// <param name="IndicatorPulse">USBTMC-specific support indicator.</param>
			/// <param name="IsTalkOnly">USBTMC-specific attribute that sets the device to talk only.</param>
			/// <param name="IsListenOnly">USBTMC-specific attribute that sets the device to listen only.</param>
			/// <param name="TerminationCharSupported">USBTMC-specific attribute.</param>
			/// <param name="Usb488VersionBcd">
			/// USBTMC-specific revision of the Universal Serial Bus Subclass Specification for Test and
			/// Measurement Devices Specification.
			/// </param>
			/// <param name="Is488Dot2">SCPI-specific attribute, instrument supports the SCPI Standard.</param>
			/// <param name="AcceptRemoteLocalCommands">SCPI-specific attribute, instrument accepts ::UsbRtlSetRemote and
			/// ::UsbRtlSetLocal bulk commands.</param>
			/// <param name="AcceptMessageIdTrigger">SCPI-specific attribute, instrument accepts ::UsbmsgidTrigger USBTMC command.</param>
			/// <param name="IsScpi">SCPI-specific attribute; instrument send only complete SCPI command messages from device.</param>
			/// <param name="Is488SR1">488 attribute, instrument supports subset of USB 488 Service Request Value Support.</param>
			/// <param name="Is488RL1">488 attribute, instrument supports subset of USB 488 Remote and Local Capabilities.</param>
			/// <param name="Is488DT1">488 attribute, instrument supports subset of USB 488 Device Trigger Capabilities.</param>
			/// <param name="openStatus">Pointer to an integer returning driver status. 0 for success; negative value for failure.</param>
			/// <returns>Hpib driver value.</returns>
			[DllImport(LdsIoAdapter.s_TallalorInstIoInterface488dll, EntryPoint="UsbOpen")]
			internal unsafe static extern int UsbOpen(
				int inputSize, int outputSize, short UsbVersionBcd, 
				short VendorIdentificationNumber, short ProductIdentificationNumber,
				short DeviceReleaseNumberBcd, string ManufacturerString, 
				string ProductString, string SerialNumberString, 
				[MarshalAs(UnmanagedType.Bool)]bool SelfPowered, 
				[MarshalAs(UnmanagedType.Bool)]bool RemoteWakeup, byte ConfigurationValue, 
				byte MaximumPower, byte InterfaceClass, 
				byte InterfaceSubClass, byte InterfaceProtocol,int DmaDirection, 
				short UsbTmcBcd, [MarshalAs(UnmanagedType.U1)]bool IndicatorPulse, 
				[MarshalAs(UnmanagedType.U1)]bool IsTalkOnly, 
				[MarshalAs(UnmanagedType.U1)]bool IsListenOnly, 
				[MarshalAs(UnmanagedType.U1)]bool TerminationCharSupported, 
				short Usb488VersionBcd, [MarshalAs(UnmanagedType.U1)]bool Is488Dot2, 
				[MarshalAs(UnmanagedType.U1)]bool AcceptRemoteLocalCommands,
				[MarshalAs(UnmanagedType.U1)]bool AcceptMessageIdTrigger, 
				[MarshalAs(UnmanagedType.U1)]bool IsScpi,
				[MarshalAs(UnmanagedType.U1)]bool Is488SR1, 
				[MarshalAs(UnmanagedType.U1)]bool Is488RL1,[MarshalAs(UnmanagedType.U1)]bool Is488DT1, 
				int *openStatus);

			private NativeMethods()
			{}
		}
		
		public unsafe LdsUsbAdapter(int inputBufferSize, int outputBufferSize, UsbDeviceInfo deviceInfo)
		{
			int openStatus;
			// Manufacturer, model and serial strings come from fixed text and secure storage, not
			// from deviceInfo; the native side documents a 31-character limit for each.
			m_hpibHandle = NativeMethods.UsbOpen(
				inputBufferSize, outputBufferSize, deviceInfo.UsbVersionBcd, 
				deviceInfo.VendorIdentificationNumber, deviceInfo.ProductIdentificationNumber,
				deviceInfo.DeviceReleaseNumberBcd, "Agilent Technologies",
				Security.SecureStorage.ModelNumber, Security.SecureStorage.SerialNumber, 
				deviceInfo.SelfPowered,	deviceInfo.RemoteWakeup, deviceInfo.ConfigurationValue,
				deviceInfo.MaximumPower, deviceInfo.InterfaceClass, deviceInfo.InterfaceSubClass,
				deviceInfo.InterfaceProtocol, (int)deviceInfo.DmaDirection, 
				deviceInfo.UsbTmcBcd, deviceInfo.IndicatorPulse, deviceInfo.IsTalkOnly, 
				deviceInfo.IsListenOnly, deviceInfo.TerminationCharSupported, 
				deviceInfo.Usb488VersionBcd, deviceInfo.Is488Dot2, deviceInfo.AcceptRemoteLocalCommands,
				deviceInfo.AcceptMessageIdTrigger, deviceInfo.IsScpi,	
				deviceInfo.Is488SR1, deviceInfo.Is488RL1, deviceInfo.Is488DT1, 
				&openStatus);
			// Any non-zero status means failure; the handle is zeroed so the finalizer and Dispose
			// do not close a handle that was never opened.
			if (openStatus != 0)
			{
				m_hpibHandle = 0;
				throw Utilities.CreateArgumentOutOfRangeException("openStatus",
					openStatus, "USB driver open routine returned bad openStatus: " + OpenStatusToString(openStatus));
			}
		}
	}
}
