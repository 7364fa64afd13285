using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A string data element holding SCPI character data: a letter, then letters, digits or
	/// underscores, at most 12 characters in all.
	/// </summary>
	public class IdentifierDataElement : StringDataElement
	{
		private const int MaxLength = 12;

		/// <summary>
		/// Creates an element whose value is <paramref name="defaultValue"/>.
		/// </summary>
		public IdentifierDataElement(string defaultValue)
			: base(defaultValue)
		{
		}

		/// <summary>
		/// Refuses (throws) a value that is not character data.
		/// </summary>
		internal override object Constrain(object valueToConstrain, SessionId sessionId)
		{
			string value = (string)base.Constrain(valueToConstrain, sessionId);
			if (value.Length > MaxLength)
			{
				throw new ConstraintException(ScpiStatusNumber.CharacterDataTooLong);
			}
			for (int i = 0; i < value.Length; i++)
			{
				if (!IsIdentifierChar(value[i], i == 0))
				{
					throw new ConstraintException(ScpiStatusNumber.InvalidCharacterData);
				}
			}
			if (value.Length == 0)
			{
				// Empty text is no character data either.
				throw new ConstraintException(ScpiStatusNumber.InvalidCharacterData);
			}
			return value;
		}

		/// <summary>
		/// Character data starts with a letter.
		/// </summary>
		internal override bool IsValidFirstChar(char ch)
		{
			return char.IsLetter(ch);
		}

		/// <summary>
		/// True if <paramref name="ch"/> can stand in character data, first or later.
		/// </summary>
		internal static bool IsIdentifierChar(char ch, bool first)
		{
			return char.IsLetter(ch) || (!first && (char.IsDigit(ch) || ch == '_'));
		}
	}
}
