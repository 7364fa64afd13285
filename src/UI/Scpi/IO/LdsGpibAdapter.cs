/*
 * Opens a GPIB connection through the native GpibOpen call and stores the handle in the inherited
 * m_hpibHandle, which the base class's I/O, control and disposal methods then use. Failed opens
 * are reported with this class's own status texts.
 */
using System;
using System.Runtime.InteropServices;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	internal class LdsGpibAdapter : LdsIoAdapter
	{
		protected override string OpenStatusToString(int openStatus)
		{
			switch (openStatus)
			{
				case 0: return "No Error";
				case -1: return "Out of Resources";
				case -2: return "Bad Card";
				case -3: return "Card Not Found";
				case -4: return "Xilinx Busy-bit timeout";
				case -5: return "Xilinx Done-bit timeout";
				// Any status not listed here, positive ones included, ends up here, because this
				// override never falls back to the base class's texts.
				default: return "Unknown status code: " + openStatus.ToString(Scpi.CultureInfo);
			}
		}

		private class NativeMethods
		{
			[DllImport(LdsIoAdapter.s_TallalorInstIoInterface488dll, EntryPoint="GpibOpen")]
			internal unsafe static extern int GpibOpen(
				int card_num,
				short bus_address,
				short input_size,
				short output_size,
				int *status);

			private NativeMethods()
			{}
		}
		
		public unsafe LdsGpibAdapter(int cardNum,
			Int16 gpibBusAddress,
			Int16 inputBufferSize,
			Int16 outputBufferSize)
		{
			int openStatus;
			m_hpibHandle = NativeMethods.GpibOpen(cardNum,
				gpibBusAddress,
				inputBufferSize,
				outputBufferSize,
				&openStatus);
			// Any nonzero status zeroes the handle before throwing, so the finalizer's Dispose
			// skips GpibClose. For example, -3 reports "Card Not Found".
			if (openStatus != 0)
			{
				m_hpibHandle = 0;
				throw Utilities.CreateArgumentOutOfRangeException("openStatus", 
					openStatus, "GPIB driver open routine returned bad openStatus: " + OpenStatusToString(openStatus));
			}
		}
	}
}
