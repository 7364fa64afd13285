namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The stream of the VXI-11 device: every link of its instrument and GPIB names shares it.
	/// </summary>
	public class Lan488Stream : Ieee488Stream
	{
		internal Lan488Stream(StatusSystem statusSystem, string instrumentName, int instrumentLogicalUnit,
			string gpibName, int gpibLogicalUnit, short gpibBusAddress, short inputBufferSize,
			short outputBufferSize, short maxConnections)
			: base("VXI-11", statusSystem)
		{
			CommonSetup(new LdsVxi11Adapter(instrumentName, instrumentLogicalUnit, gpibName, gpibLogicalUnit,
				gpibBusAddress, inputBufferSize, outputBufferSize, maxConnections));
		}
	}
}
