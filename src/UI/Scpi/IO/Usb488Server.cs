using System;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The USB-TMC/USB488 server: one device port and one session, served from the moment the
	/// constructor returns.
	/// </summary>
	public class Usb488Server : Ieee488Server
	{
		/// <summary>
		/// Opens the device port; a refused capability or driver status throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public Usb488Server(ScpiParser scpiParser, int inputBufferSize, int outputBufferSize, UsbDeviceInfo deviceInfo)
		{
			if (scpiParser == null)
			{
				throw new ArgumentNullException("scpiParser");
			}
			Usb488Stream stream = new Usb488Stream(scpiParser.Tree.StatusSystem, inputBufferSize, outputBufferSize, deviceInfo);
			CreateThreadNow(stream, "USB connection thread", scpiParser);
		}
	}
}
