/*
 * Resolves an IPv4 address string to a host name through a reverse DNS lookup on Windows.
 * DnsHostnameFromIpAddress turns the dotted address into an IN-ADDR.ARPA name and hands it to
 * GetRecords. GetRecords passes the name to the native DnsQuery_W, walks the returned record list,
 * collects PTR host names and frees the list. The first name found is returned, or the input
 * itself when there is none.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using OpenNETCF.Runtime.InteropServices;

namespace Agilent.Cdf.Api.Lxi
{
	internal class DnsQueryWrapper
	{
		#region P/Invoke declaration

		private static class NativeMethods
		{
			[DllImport("Dnsapi", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode, SetLastError = true)]
			internal static extern int DnsQuery([MarshalAs(UnmanagedType.VBByRefStr)] ref string sName, QueryTypes wType, QueryOptions options, uint aipServers, ref IntPtr ppQueryResults, uint pReserved);

			[DllImport("Dnsapi", EntryPoint = "DnsRecordListFree", CharSet = CharSet.Auto, SetLastError = true)]
			internal static extern void DnsRecordListFree(IntPtr pRecordList, int FreeType);
		}

		#endregion

		#region ReverseDNS Lookup

		/// <summary>
		/// Falls back to the input unchanged when the query fails or finds no PTR record; on
		/// platforms other than Windows NT or CE, GetRecords throws NotSupportedException instead.
		/// </summary>
		internal static string DnsHostnameFromIpAddress(string ipaddress)
		{
			string addressToQuery = ReverseIpAddress(ipaddress);
			// These options make the lookup skip the local resolver cache and NetBIOS, and go to
			// the DNS servers on the wire.
			string[] arr = GetRecords(addressToQuery, QueryTypes.DNS_TYPE_PTR,
				QueryOptions.DNS_QUERY_BYPASS_CACHE | QueryOptions.DNS_QUERY_NO_NETBT | QueryOptions.DNS_QUERY_WIRE_ONLY);

			if (arr.Length == 0)
			{
				return ipaddress;
			}
			return arr[0];
		}

		private static string[] GetRecords(string address, QueryTypes qtype, QueryOptions queryOption)
		{
			IntPtr QueryResultsSet = IntPtr.Zero;
			IntPtr dnsRecordPtr = IntPtr.Zero;
			if (!(Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.WinCE))
			{
				throw new NotSupportedException();
			}
			ArrayList resultList = new ArrayList();

			int res = NativeMethods.DnsQuery(ref address, qtype, queryOption, 0, ref QueryResultsSet, 0);
			// A nonzero status is treated as no answer: an empty array is returned, and the list
			// is neither walked nor freed.
			if (res != 0)
			{
				return (string[])resultList.ToArray(typeof(string));
			}
			dnsRecordPtr = QueryResultsSet;

			// The records form a linked list through pNext; records whose wType differs from the
			// requested type are stepped over without being read.
			while (!dnsRecordPtr.Equals(IntPtr.Zero))
			{
                DnsRecord dnsRecord = (DnsRecord)  Marshal.PtrToStructure(dnsRecordPtr, typeof(DnsRecord));

				if (dnsRecord.wType == (short)qtype)
				{
					string stringVal = string.Empty;
					switch (qtype)
					{
						case QueryTypes.DNS_TYPE_PTR:
                            stringVal = Marshal2.PtrToStringAuto(dnsRecord.ptr_pNameHost);
							resultList.Add(stringVal);
							break;
					}
				}
				dnsRecordPtr = (IntPtr) dnsRecord.pNext;
			}

			NativeMethods.DnsRecordListFree(QueryResultsSet, 0);

			return (string[])resultList.ToArray(typeof(string));
		}

		private static string ReverseIpAddress(string addressInNormalOrder)
		{
			string[] ipBytes = new string[] { "0", "0", "0", "0" };
			string[] values = addressInNormalOrder.Split(".".ToCharArray());
			int length, counter;
			length = Math.Min(4, values.Length);

			for (counter = 0; counter < length; counter++)
			{
				ipBytes[counter] = values[counter];
			}

			string concatenatedAddress = string.Format("{0}.{1}.{2}.{3}.IN-ADDR.ARPA", ipBytes[3], ipBytes[2], ipBytes[1], ipBytes[0]);
			return concatenatedAddress;
		}
		#endregion

	}
}
