using System;
using System.Runtime.InteropServices;

namespace Agilent.Cdf.Api.Lxi
{
	/// <summary>
	/// One record of a Windows DNS API answer list (DNS_RECORD), with the data of a PTR record.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct DnsRecord
	{
		/// <summary>The next record of the list, or zero.</summary>
		public IntPtr pNext;
		/// <summary>The owner name of the record.</summary>
		public IntPtr pName;
		/// <summary>The record type.</summary>
		public short wType;
		/// <summary>The length of the data.</summary>
		public short wDataLength;
		/// <summary>The record flags.</summary>
		public int flags;
		/// <summary>The time to live.</summary>
		public int dwTtl;
		/// <summary>Reserved.</summary>
		public int dwReserved;
		/// <summary>The host name a PTR record points to.</summary>
		public IntPtr ptr_pNameHost;
	}
}
