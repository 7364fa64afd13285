/*
 * Opens a VXI-11 LAN connection through the native LanOpen call and stores the returned handle in
 * m_hpibHandle for the base class's I/O methods. Status texts come from the base defaults, since
 * OpenStatusToString is not overridden.
 */
using System.Runtime.InteropServices;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	internal class LdsVxi11Adapter : LdsIoAdapter
	{
		private class NativeMethods
		{
			[DllImport(LdsIoAdapter.s_TallalorInstIoInterface488dll, EntryPoint="LanOpen")]
			internal unsafe static extern int LanOpen(
				char[] instrumentName,
				int instrumentLu,
				char[] hpibName,
				int hpibLu,
				short busAddress,
				short inputSize,
				short outputSize,
				short maxConnections,
				int *openStatus);

			private NativeMethods()
			{}
		}
		
		public unsafe LdsVxi11Adapter(
			string instrumentName,
			int instrumentLogicalUnit,
			string gpibName,
			int gpibLogicalUnit,
			short gpibBusAddress,
			short inputBufferSize,
			short outputBufferSize,
			short maxConnections)
		{
			int openStatus;
			// Both names are turned into char arrays, so a null name throws before the native
			// call.
			m_hpibHandle = NativeMethods.LanOpen(instrumentName.ToCharArray(), instrumentLogicalUnit, gpibName.ToCharArray(),
				gpibLogicalUnit, gpibBusAddress, inputBufferSize, outputBufferSize, maxConnections, &openStatus);
			// A nonzero status clears the handle so that Dispose won't close it. For example, 15
			// reports "IO Timeout".
			if (openStatus != 0)
			{
				m_hpibHandle = 0;
				throw Utilities.CreateArgumentOutOfRangeException("openStatus", 
					openStatus, "LAN driver open routine returned bad openStatus: " + OpenStatusToString(openStatus));
			}
		}
	}
}
