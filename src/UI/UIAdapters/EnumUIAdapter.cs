using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Globalization;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// This adapts an EnumDataElement and makes it accessible to the instrument
	/// </summary>
	internal class EnumUIAdapter : SimpleUIAdapter, IListableUIAdapter
	{
		/// <summary>
		/// The enum type is taken from the factory default value, so every lookup below works on
		/// that concrete enum type.
		/// </summary>
		private Type m_type;
		private EnumInfo m_info;

		/// <summary>
		/// This class is constructed with the parent driver
		/// </summary>
		/// <param name="dataElement">the dataelement this ui adapter adapts</param>
		/// <param name="defaultFormat">a string representing the format of the data</param>
		/// <param name="formatProvider">the IFormatProvider that </param>
		public EnumUIAdapter(EnumDataElement dataElement, string defaultFormat, IFormatProvider formatProvider) : base(dataElement, defaultFormat, formatProvider)
		{
            // The factory default must be non-null here, since its runtime type defines the set of
            // choices.
            m_type = DataElement.FactoryDefaultValue.GetType();
            m_info = EnumInfo.GetInfo(m_type, false);
		}

        /// <summary>
        /// The adapted <see cref="EnumDataElement"/>.
        /// </summary>
        protected new EnumDataElement DataElement
        {
            get { return (EnumDataElement)base.DataElement; }
        }

        /// <summary>
        /// Describes the SCPI syntax of the enum member defined by the supplied field.
        /// </summary>
        /// <param name="fieldInfo">The field of the enum member.</param>
        /// <returns>The syntax description of the member's SCPI name.</returns>
        internal static string SyntaxDescription(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException("fieldInfo");
            }

            EnumMember member = new EnumMember(fieldInfo, false);
            ScpiName scpiName = member.ScpiName;
            return scpiName.SyntaxDescription();
        }

        /// <exception cref="InstrumentException">InstrumentException</exception> 
        /// <exception cref="ConstraintException">ConstraintException</exception> 
		internal override void ReadValue(CdfReader reader, IDictionary cache) // ReadValue
		{
            // The token is first parsed by a temporary text adapter, so the enum name goes through
            // the same lexical rules as string or identifier data before it is looked up.
            StringDataElement tempData;

            // The GUI long format allows free text of 1 to 255 characters; every other format
            // accepts only a bare identifier.
            if (DefaultFormat == SimpleUIAdapter.GuiLongFormat)
            {
                tempData = new StringDataElement("x", 1, 255);
            }
            else
            {
                tempData = new IdentifierDataElement("x");
            }

            TextUIAdapter longUIAdapter = new TextUIAdapter(tempData, SimpleUIAdapter.GuiLongFormat, FormatProvider);

            Dictionary<StringDataElement, string> tempCache = new Dictionary<StringDataElement, string>();

            try
            {
                longUIAdapter.ReadValue(reader, tempCache);
            }
            catch (ConstraintException err)
            {
                // For unit enums, an over-long token is reported as a suffix error rather than a
                // character-data error, because the text is a unit suffix.
                if (m_info.IsUnit
                    && err.StatusNumber == (int) ScpiStatusNumber.CharacterDataTooLong)
                {
                    throw new InstrumentException(ScpiStatusNumber.SuffixTooLong, err);
                }
                else
                {
                    // We failed to parse the string as an identifier or string,
                    // so we must fail.  If we did not fail, we would only
                    // be accepting strings that don't meet the standard for auxillary 
                    // program message / character data, or are unit values.

                    throw;
                }
            }

			// The temporary adapter writes its result into tempCache keyed by tempData, so this
			// lookup depends on the same instance being used here.
			string scpiOrGuiName = tempCache[tempData];

            System.Enum value = null;

            switch (DefaultFormat)
            {
                case SimpleUIAdapter.LongFormat:
                case SimpleUIAdapter.ShortFormat:
                    // Remote formats look up by SCPI name. A member with a non-zero Exponent is
                    // never accepted as a choice, even when its name matches.
                    EnumMember scpiMember = m_info.Find(scpiOrGuiName, EnumFormat.Scpi);
                    if (scpiMember != null
                        && scpiMember.Exponent == 0)
                    {
                        value = scpiMember.Value;
                    }
                    break;
                case SimpleUIAdapter.GuiShortFormat:
                case SimpleUIAdapter.GuiLShortFormat:
                case SimpleUIAdapter.GuiLongFormat:
                    // All GUI formats look up by GUI name, and the same non-zero Exponent rule
                    // applies.
                    EnumMember guiMember = m_info.Find(scpiOrGuiName, EnumFormat.Gui);
                    if (guiMember != null
                        && guiMember.Exponent == 0)
                    {
                        value = guiMember.Value;
                    }
                    break;
                default:
                    throw new ConstraintException(
                        ScpiStatusNumber.InvalidCharacterData,
                        DataAccessCustomStrings.FormatNotSupported, 
                        DefaultFormat);
            }

            // A null value means no member matched. Unit enums report an invalid suffix; other
            // enums report an illegal parameter value.
            if (value == null)
            {
                ScpiStatusNumber statusNumber;
                if (m_info.IsUnit)
                {
                    statusNumber = ScpiStatusNumber.InvalidSuffix;
                }
                else
                {
                    statusNumber = ScpiStatusNumber.IllegalParameterValue;
                }
                throw new InstrumentException(statusNumber,
                    DataAccessCustomStrings.NotAValidChoice,
                    scpiOrGuiName);
            }

            AddToCache(cache, value);
		}

        /// <summary>
        /// Retrieve a localized string for the supplied key.
        /// </summary>
        /// <param name="key">The key for the string.</param>
        /// <returns>The localized string.</returns>
        private string Localize(string key)
        {
            // The key is currently returned unchanged, so GUI names are shown exactly as they are
            // declared.
            return key;
        }

        internal override string Format(string defaultFormat, object arg, IFormatProvider defaultFormatProvider)
        {
            System.Enum cachedValue = arg as System.Enum;

            // A non-enum argument, or a format not listed below, falls through to the base
            // formatter.
            if (cachedValue != null)
            {
                EnumMember member = EnumInfo.GetEnumMember(cachedValue, false);

                switch (defaultFormat)
                {
                    case SimpleUIAdapter.ShortFormat:
                        // SCPI forms are upper-cased with the invariant culture, so the output
                        // does not change with the host locale.
                        return member.ScpiName.ShortForm.ToUpper(CultureInfo.InvariantCulture);
                    case SimpleUIAdapter.GuiShortFormat:
                        return Localize(member.GuiName.ShortForm);
                    case SimpleUIAdapter.LongFormat:
                        return member.ScpiName.LongForm.ToUpper(CultureInfo.InvariantCulture);
                    case SimpleUIAdapter.GuiLongFormat:
                    // GuiLShortFormat deliberately shares the GUI long name.
                    case SimpleUIAdapter.GuiLShortFormat:
                        return Localize(member.GuiName.LongForm);
                }
            }

            return base.Format(defaultFormat, arg, defaultFormatProvider);
        }

        /// <exception cref="ArgumentNullException">writer.</exception>
		public override void WriteValue(BinaryWriter writer, object cachedValue, string formatString)
		{
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            string result = Format(formatString, cachedValue, FormatProvider);
            // The text is written as raw characters with no length prefix.
            writer.Write(result.ToCharArray());
        }
		public override void WriteValue(BinaryWriter writer, object cachedValue)
		{
            WriteValue(writer, cachedValue, this.DefaultFormat);
		}

        /// <summary>
        /// Steps this parameter the specified number of times.
        /// </summary>
        /// <param name="count">A positive or negative number of steps.</param>
        /// <param name="sessionId">A valid <see cref="Agilent.Cdf.Api.SessionId"/> for this operation.</param>
        public void Step(int count, SessionId sessionId)
        {
            // The choices come from the current value's type, not from m_type, and are in the
            // order AgilentEnum.GetValues returns them.
            Type type = DataElement.Value.GetType();
            Array choices = Agilent.Cdf.Api.Portability.AgilentEnum.GetValues(type);

            // If the current value is not among the choices, IndexOf returns -1 and stepping
            // starts from there.
            int index = Array.IndexOf(choices, DataElement.Value);
            index += count;
            // Stepping wraps around in both directions. C# % keeps the sign of the dividend, so a
            // negative index is shifted back into range. For example, with 4 choices, index 1
            // stepped by -3 gives -2 % 4 = -2, then -2 + 4 = 2.
            index %= choices.Length;
            if (index < 0)
            {
                index += choices.Length;
            }
            DataElement.Value = (Enum)choices.GetValue(index);
        }

        /// <summary>
        /// Retrieves a value representing whether or not stepping is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if steps are supported with the <see cref="Step"/> method;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool SteppingEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Steps this parameter the specified number of steps from the rpg task.
        /// </summary>
        /// <param name="count">A positive or negative number of steps.</param>
        /// <param name="sessionId">A valid <see cref="Agilent.Cdf.Api.SessionId"/> for this operation.</param>
        public void RpgStep(int count, SessionId sessionId)
        {
            Step(count, sessionId);
        }

        /// <summary>
        /// Retrieves a value representing whether or not the rpg stepping is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if steps are supported with the <see cref="RpgStep"/> method;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool RpgSteppingEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the discrete values represented by this <see cref="IListableUIAdapter"/>.
        /// </summary>
        /// <returns>The array of discrete values.</returns>
        /// <remarks>
        /// <b>GUI Only.</b>  This method will only work in a GUI application.
        /// </remarks>
        public string[] GetValues()
        {
            string[] result = new string[m_info.Count];
            int ix = 0;
            foreach (EnumMember member in m_info)
            {
                // Entries follow the member order of m_info and use the adapter's default format,
                // so the list matches what Format produces for each value.
                result[ix++] = Format(this.DefaultFormat, member.Value, this.FormatProvider);
            }
            return result;
        }
    }
}
