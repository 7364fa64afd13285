using System;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The stream of the instrument's GPIB device (talker/listener) on a GPIB card.
	/// </summary>
	public class Gpib488Stream : Ieee488Stream
	{
		internal Gpib488Stream(StatusSystem statusSystem, int cardNumber, short gpibBusAddress,
			short inputBufferSize, short outputBufferSize)
			: base("GPIB", statusSystem)
		{
			CommonSetup(new LdsGpibAdapter(cardNumber, gpibBusAddress, inputBufferSize, outputBufferSize));
		}

		/// <summary>
		/// Gets or sets the bus address of the device; a new address takes effect at once.
		/// </summary>
		public byte GpibBusAddress
		{
			get { return (byte)(int)Adapter.Status(LdsIoAdapter.StatusCodes.GpibAddress); }
			set { Adapter.Control(LdsIoAdapter.ControlCodes.SetAddress, value); }
		}
	}
}
