using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// Adapts text to a StringDataElement: string contents, or SCPI character data when the
	/// element is an IdentifierDataElement.
	/// </summary>
	internal class TextUIAdapter : SimpleUIAdapter
	{
		public TextUIAdapter(StringDataElement dataElement, string defaultFormat, IFormatProvider formatProvider)
			: base(dataElement, defaultFormat, formatProvider)
		{
		}

		/// <summary>
		/// The adapted <see cref="StringDataElement"/>.
		/// </summary>
		protected new StringDataElement DataElement
		{
			get { return (StringDataElement)base.DataElement; }
		}

		/// <summary>
		/// Character data is read while the characters can belong to it; any other text is read
		/// to its end (PeekChar below zero). Only PeekChar and ReadChar are used, since readers
		/// such as the SCPI string reader undouble quotes there. The text is then constrained.
		/// </summary>
		/// <exception cref="ConstraintException">The text does not fit the element.</exception>
		internal override void ReadValue(CdfReader reader, IDictionary cache)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}
			bool identifier = DataElement is IdentifierDataElement;
			StringBuilder text = new StringBuilder();
			int c;
			while ((c = reader.PeekChar()) >= 0
				&& (!identifier || IdentifierDataElement.IsIdentifierChar((char)c, text.Length == 0)))
			{
				text.Append(reader.ReadChar());
			}
			AddToCache(cache, DataElement.Constrain(text.ToString(), SessionId.DiscardSessionId));
		}

		/// <exception cref="ArgumentNullException">writer.</exception>
		public override void WriteValue(BinaryWriter writer, object cachedValue, string formatString)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			// Written as one char array, the only form a SCPI string writer takes.
			writer.Write(Format(formatString, cachedValue, FormatProvider).ToCharArray());
		}

		public override void WriteValue(BinaryWriter writer, object cachedValue)
		{
			WriteValue(writer, cachedValue, this.DefaultFormat);
		}
	}
}
