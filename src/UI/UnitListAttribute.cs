using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// This attribute is applied to enumerations to identify them as an enumeration of units.
	/// </summary>
	/// <remarks>
	/// This attribute must be applied to all enumerations meant ot be used with the <seealso cref="Agilent.Cdf.Api.UI.EnumParameter"/> class.
	/// Once an enumeration has been identified as a unit list, members of that enumeration can have their value changed using the UnitAttribute,
	/// which can also identify the enuemration type used as the base unit, as well as the conversion factor between the enumeration type and 
	/// the base unit.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple=false)]
    public sealed class UnitListAttribute : Attribute
	{
		/// <summary>
		/// Default UnitListAttribute constructor.
		/// </summary>
		public UnitListAttribute()
		{
		}
	}
}
