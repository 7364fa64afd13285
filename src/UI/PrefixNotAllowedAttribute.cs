using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Marks a member of a unit enum that takes no SI prefix (such as dBm). The unit may carry its
	/// own power of ten instead, which is added to the exponent of a value entered in it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class PrefixNotAllowedAttribute : Attribute
	{
		private int m_exponent;

		/// <summary>Marks a unit that takes no prefix and scales by 1.</summary>
		public PrefixNotAllowedAttribute()
			: this(0)
		{
		}

		/// <summary>Marks a unit that takes no prefix and scales by 10^exponent.</summary>
		public PrefixNotAllowedAttribute(int exponent)
		{
			m_exponent = exponent;
		}

		/// <summary>The power of ten of the unit.</summary>
		public int Exponent
		{
			get { return m_exponent; }
		}
	}
}
