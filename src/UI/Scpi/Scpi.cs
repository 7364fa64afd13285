using System.Globalization;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>Provides access to constants and general Scpi specified properties.</summary>
	public static class Scpi
	{
		/// <summary>The minimumerical value for Scpi error and event queue.</summary>
		public const int MinErrorValue = short.MinValue;
		/// <summary>The maximum numerical value for Scpi error and event queue.</summary>
		public const int MaxErrorValue = 32767;
		/// <summary>The invariant Scpi specified <see cref='CultureInfo'/>.</summary>
		public static CultureInfo CultureInfo = CultureInfo.InvariantCulture;
	}
}
