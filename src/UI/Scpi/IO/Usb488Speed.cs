namespace Agilent.Cdf.Api.UI.Scpi.IO {
	/// <summary>
	/// The Usb488Speed is enumerated data type that is used to indicate the
	/// speed of the USB device that has been successfully connected.
	/// </summary>
	public enum Usb488Speed {
		/// <summary>
		/// Unknown is used to indicate the speed of the device is not known. This state
		/// can indicate the device is not operational, or that libusbio failed to determine
		/// the speed of the device.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// A device is operating in the low speed mode when the speed (data transfer rate)
		/// on the bus is less than 12 megabits per second but greater than or equal to 1.5
		/// megabits per second.
		/// </summary>
		LowSpeed,

		/// <summary>
		/// A device is operating in the full speed mode when the speed (data transfer rate)
		/// on the bus is equal to 12 megabits per second.
		/// </summary>
		FullSpeed,

		/// <summary>
		/// A device is operating in the high speed mode when the speed (data transfer rate)
		/// on the bus is less than 480 megabits per second but greater than or equal to
		/// 240 megabits per second.
		/// </summary>
		HighSpeed
	}
}
