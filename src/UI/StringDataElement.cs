using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A data element holding a string whose length lies between a minimum and a maximum.
	/// </summary>
	public class StringDataElement : DataElement
	{
		private int m_minLength;
		private int m_maxLength;

		/// <summary>
		/// Creates an element that takes a string of any length.
		/// </summary>
		public StringDataElement(string defaultValue)
			: this(defaultValue, 0, int.MaxValue)
		{
		}

		/// <summary>
		/// Creates an element that takes a string of <paramref name="minLength"/> to
		/// <paramref name="maxLength"/> characters.
		/// </summary>
		public StringDataElement(string defaultValue, int minLength, int maxLength)
			: base(defaultValue)
		{
			m_minLength = minLength;
			m_maxLength = maxLength;
			Constrain(defaultValue, SessionId.FatalConstraintSessionId);
		}

		/// <summary>
		/// The element's value.
		/// </summary>
		internal new string Value
		{
			get { return (string)base.Value; }
			set { base.Value = value; }
		}

		/// <summary>
		/// The value taken after *RST.
		/// </summary>
		internal new string CurrentDefaultValue
		{
			get { return (string)base.CurrentDefaultValue; }
		}

		/// <summary>
		/// Refuses (throws) a string whose length is out of the limits.
		/// </summary>
		internal override object Constrain(object valueToConstrain, SessionId sessionId)
		{
			string value = (string)base.Constrain(valueToConstrain, sessionId);
			if (value.Length < m_minLength || value.Length > m_maxLength)
			{
				throw new ConstraintException(ScpiStatusNumber.StringDataError);
			}
			return value;
		}

		/// <summary>
		/// Constrains a string; see <see cref="Constrain(object, SessionId)"/>.
		/// </summary>
		public string Constrain(string valueToConstrain, SessionId sessionId)
		{
			return (string)Constrain((object)valueToConstrain, sessionId);
		}

		internal override object Downcast(object value)
		{
			return (string)value;
		}

		internal override object Upcast(object value)
		{
			return (string)value;
		}
	}
}
