using System;

namespace Agilent.Cdf.Api.Lxi
{
	/// <summary>
	/// The options of a query of the Windows DNS API (DnsQuery).
	/// </summary>
	[Flags]
	internal enum QueryOptions
	{
		/// <summary>Bypasses the resolver cache.</summary>
		DNS_QUERY_BYPASS_CACHE = 0x00000008,
		/// <summary>Does not use NetBT for resolution.</summary>
		DNS_QUERY_NO_NETBT = 0x00000080,
		/// <summary>Asks the DNS servers only, not the local names.</summary>
		DNS_QUERY_WIRE_ONLY = 0x00000100
	}
}
