namespace Agilent.Cdf.Api.Lxi
{
	/// <summary>
	/// The record types of a query of the Windows DNS API (DnsQuery).
	/// </summary>
	internal enum QueryTypes
	{
		/// <summary>A domain name pointer (reverse lookup).</summary>
		DNS_TYPE_PTR = 0x000C
	}
}
