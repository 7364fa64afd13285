using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A data element holding a bool. It stores an OFF/ON enum value, so it parses and formats as
	/// SCPI character data, and it gives and takes a bool outside.
	/// </summary>
	public class BooleanDataElement : EnumDataElement
	{
		/// <summary>
		/// The stored form of the value.
		/// </summary>
		internal enum OnOff
		{
			[ScpiName("OFF")]
			Off,
			[ScpiName("ON")]
			On
		}

		/// <summary>
		/// Creates an element whose value is <paramref name="defaultValue"/>.
		/// </summary>
		public BooleanDataElement(bool defaultValue)
			: base(defaultValue ? OnOff.On : OnOff.Off)
		{
		}

		/// <summary>
		/// The value taken after *RST.
		/// </summary>
		internal new bool CurrentDefaultValue
		{
			get { return (bool)Downcast(base.CurrentDefaultValue); }
		}

		/// <summary>
		/// Takes a bool or an OFF/ON value and gives the bool.
		/// </summary>
		internal override object Constrain(object valueToConstrain, SessionId sessionId)
		{
			if (valueToConstrain is bool)
			{
				valueToConstrain = Upcast(valueToConstrain);
			}
			return Downcast(base.Constrain(valueToConstrain, sessionId));
		}

		/// <summary>
		/// Either form gives the bool.
		/// </summary>
		internal override object Downcast(object value)
		{
			if (value is bool)
			{
				return value;
			}
			return (OnOff)value == OnOff.On;
		}

		/// <summary>
		/// Either form gives the OFF/ON value.
		/// </summary>
		internal override object Upcast(object value)
		{
			if (value is OnOff)
			{
				return value;
			}
			return (bool)value ? OnOff.On : OnOff.Off;
		}
	}
}
