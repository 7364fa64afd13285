namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A setting that can be automatic: off, on, or set automatically once.
	/// </summary>
	public static class AutoParameter
	{
		/// <summary>
		/// The states of an automatic setting.
		/// </summary>
		public enum AutoValue
		{
			/// <summary>Set by hand.</summary>
			Off,
			/// <summary>Set automatically.</summary>
			On,
			/// <summary>Set automatically once, then by hand.</summary>
			Once
		}
	}
}
