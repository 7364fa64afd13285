namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The stream of one client of the SCPI socket server: raw bytes, a newline ends a message.
	/// </summary>
	public class Socket488Stream : Ieee488Stream
	{
		internal Socket488Stream(StatusSystem statusSystem, LdsIoAdapter handle, bool connecting)
			: base("Socket", statusSystem, handle, connecting)
		{
		}
	}
}
