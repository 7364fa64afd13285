using System;

using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The stream used to communicate over USB-488.
	/// </summary>
	public class Usb488Stream : Ieee488Stream
	{
		/// <summary>
		/// The standard class code used for USBTMC devices.
		/// </summary>
		public static byte ClassUsbTmc
		{
			// 254 is 0xFE, the USBTMC class code.
			get {return 254;}
		}


		/// <summary>
		/// The standard subclass code used for USBTMC devices.
		/// </summary>
		public static byte SubclassUsbTmc
		{
			get {return 3;}
		}


		/// <summary>
		/// The standard protocol code used for USBTMC Over USB488 communication.
		/// Note that regular USBTMC (no listed protocol) may also be used.
		/// </summary>
		public static byte ProtocolUsbTmc488
		{
			get {return 1;}
		}


		/// <summary>
		/// Throws an exception because USBTMC Streams must be created through
		/// ScpiServer.
		/// This constructor is required by the wrapper.
		/// </summary>
		/// <param name="statusSystem">
		/// Status system for error queue
		/// </param>
		/// <param name="inputBufferSize">
		/// The size of the internal input buffer to use.  This should
		/// equal the highest possible value this transaction needs for
		/// one write().
		/// </param>
		/// <param name="outputBufferSize">
		/// The size of the internal output buffer to use. This should
		/// equal the highest possible value this transaction needs for
		/// one read().
		/// </param>
		/// <param name="deviceInfo">
		/// An information structure fully filled out structure to describe your
		/// instrument to the computer.
		/// </param>
		internal Usb488Stream(StatusSystem statusSystem, int inputBufferSize,
			int outputBufferSize, UsbDeviceInfo deviceInfo)
			:base("USB", statusSystem)
		{
			// Zero passes this check even though the message says the size must be greater than
			// zero.
			if(inputBufferSize < 0)
			{
				throw Utilities.CreateArgumentOutOfRangeException(
					"inputBufferSize",
					inputBufferSize,
					"inputBufferSize must be greater than zero");
			}

			if(outputBufferSize < 0)
			{
				throw Utilities.CreateArgumentOutOfRangeException(
					"outputBufferSize",
					outputBufferSize,
					"outputBufferSize must be greater than zero");
			}

			// Each capability below needs its partner flag: DT1 needs trigger support, RL1 needs
			// remote/local commands, and both 488.2 and SCPI need SR1.
			if(deviceInfo.Is488DT1 && !deviceInfo.AcceptMessageIdTrigger)
			{
				throw new ArgumentOutOfRangeException("deviceInfo",
					"If deviceInfo.Is488DT1 = true, then "
					+ "deviceInfo.AcceptMessageIdTrigger "
					+ "must also be true");
			}

			if(deviceInfo.Is488RL1 && !deviceInfo.AcceptRemoteLocalCommands)
			{
				throw new ArgumentOutOfRangeException("deviceInfo",
					"If deviceInfo.Is488RL1 = true, then "
					+ "deviceInfo.AcceptRemoteLocalCommands "
					+ "must also be true");
			}

			if(deviceInfo.Is488Dot2 && !deviceInfo.Is488SR1)
			{
				throw new ArgumentOutOfRangeException("deviceInfo",
					"If deviceInfo.Is488Dot2 = true, then "
					+ "deviceInfo.Is488SR1 "
					+ "must also be true");
			}

			if(deviceInfo.IsScpi && !deviceInfo.Is488SR1)
			{
				throw new ArgumentOutOfRangeException("deviceInfo",
					"If deviceInfo.IsSCPI = true, then "
					+ "deviceInfo.Is488SR1 "
					+ "must also be true");
			}

			LdsIoAdapter adapter = new LdsUsbAdapter(inputBufferSize,
				outputBufferSize, deviceInfo);
			CommonSetup(adapter);
		}


		/// <summary>
		/// Read Only.  The number of Usb packets transmitted by the instrument
		/// since the last call to clear().
		/// </summary>
		public int TransmittedPacketCount
		{
			get
			{
				return (int)Adapter.Status(
					LdsIoAdapter.StatusCodes.UsbTransmittedPacketCount);
			}
		}


		/// <summary>
		/// Read Only.  The number of Usb packets received by the instrument since
		/// the last call to clear().
		/// </summary>
		public int ReceivedPacketCount
		{
			get
			{
				return (int)Adapter.Status(
					LdsIoAdapter.StatusCodes.UsbReceivedPacketCount);
			}
		}


		/// <summary>
		/// Read Only.  True if the instrument is connected to the machine.
		/// </summary>
		/// <remarks>
		/// Isn't set to false until Srv detects the instrument has been powered
		/// off.
		/// </remarks>
		public bool IsConnected
		{
			get
			{
				return ((int)Adapter.Status(
					LdsIoAdapter.StatusCodes.UsbConnect) == 1);
			}
		}


		/// <summary>
		/// Read Only.  True if the instrument is in suspended mode (i.e. aux power
		/// present, but not powered on).
		/// </summary>
		public bool IsSuspended
		{
			get
			{
				return ((int)Adapter.Status(
					LdsIoAdapter.StatusCodes.UsbSuspendStatus) == 1);
			}
		}


		/// <summary>
		/// Read Only.  The connection speed of the instrument.
		/// </summary>
		public Usb488Speed Speed
		{
			get
			{
				// Speed is reported as unknown while the device is not connected or is suspended,
				// before the speed status is read.
				if(!IsConnected || IsSuspended)
				{
					return Usb488Speed.Unknown;
				}

				int speedStatus = (int)Adapter.
					Status(LdsIoAdapter.StatusCodes.UsbSpeedStatus);
				switch(speedStatus)
				{
					// Adapter speed status 0 means full speed and 1 means high speed; any other
					// value is reported as unknown.
					case 0: return Usb488Speed.FullSpeed;
					case 1: return Usb488Speed.HighSpeed;
					default: return Usb488Speed.Unknown;
				}
			}
		}
	}
}
