using System;
using System.Text;
using System.Globalization;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// INTERNAL CLASS (for now), parses numeric text input according to SCPI rules.
    /// </summary>
    internal struct DecimalString
    {
        /// <summary>
        /// Shared by every instance and cleared under its own lock before each suffix read, so
        /// concurrent parses serialize on it.
        /// </summary>
        private static StringBuilder m_decimalStringSuffixStringBuilderBuf = new StringBuilder();

        private const int m_maxDigits = 255;
        static char[] s_zero = new char[] { '0' };

        private static NumberFormatInfo s_scpiNumberFormatInfo;

        private IFormatProvider m_formatProvider;
        private NumberFormatInfo m_numberFormatInfo;
        private bool m_postDecimalDigitGroupingAllowed;
        private bool m_isNegative;
        private int m_exponent;
        private string m_mantissa;
        private string m_suffix;
        private bool m_isSpecial;   // can be true in combination with mantissa

        /// <summary>
        /// Capacity is capped at m_maxDigits; appending past it throws ArgumentOutOfRangeException,
        /// which ReadMantissa turns into a TooManyDigits instrument error.
        /// </summary>
        private static StringBuilder m_mantissaDigits = new StringBuilder(15, m_maxDigits);
        private static StringBuilder m_ReadExponentStringBuilder = new StringBuilder();
        private static StringBuilder m_toStringBuf = new StringBuilder();

        internal static NumberFormatInfo ScpiNumberFormatInfo
        {
            get
            {
                // Built lazily once; IsScpi compares by reference, so this exact cached instance
                // must be the one stored in m_numberFormatInfo.
                if (s_scpiNumberFormatInfo == null)
                {
                    s_scpiNumberFormatInfo = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    s_scpiNumberFormatInfo.NaNSymbol = "9.91E+37";
                    s_scpiNumberFormatInfo.NegativeInfinitySymbol = "-9.9E+37";
                    s_scpiNumberFormatInfo.PositiveInfinitySymbol = "9.9E+37";
                }

                return s_scpiNumberFormatInfo;
            }
        }

        private bool IsScpi
        {
            get { return object.ReferenceEquals(m_numberFormatInfo, ScpiNumberFormatInfo); }
        }

        /// <summary>
        /// Nested DecimalString parsing constructor.
        /// </summary>
        private DecimalString(
            CdfReader reader,
            NumberStyles styles,
            IFormatProvider formatProvider,
            bool isFinal,
            bool postDecimalDigitGrouping)
        {
            m_isSpecial = false;
            m_isNegative = false;
            m_mantissa = null;
            m_exponent = 0;
            m_suffix = null;

            m_formatProvider = formatProvider;
            m_postDecimalDigitGroupingAllowed = postDecimalDigitGrouping;

            CultureInfo ci = formatProvider as CultureInfo;
            if (ci == null)
            {
                ci = CultureInfo.CurrentCulture;
            }

            // A culture with an empty name, such as the invariant culture, selects SCPI rules; any
            // named culture parses with its own symbols.
            if (ci.Name.Length == 0)
            {
                m_numberFormatInfo = ScpiNumberFormatInfo;
            }
            else
            {
                m_numberFormatInfo = NumberFormatInfo.GetInstance(formatProvider);
            }

            // Integer-only parses, such as the exponent part, never look for localized infinity or
            // NaN symbols.
            if (!IsScpi && (styles & NumberStyles.AllowDecimalPoint) != 0)
            {
                if (ReadLocalizedSpecialValue(reader))
                {
                    return;
                }
            }

            // Order matters: the sign is consumed before digits, so "-5" sets m_isNegative and the
            // mantissa holds only "5".
            ReadSign(reader);
            bool hasDigits = ReadMantissa(reader, styles);
            if (!hasDigits)
            {
                throw new InstrumentException(ScpiStatusNumber.InvalidCharacterInNumber);
            }

            if ((styles & NumberStyles.AllowExponent) != 0)
            {
                ReadExponent(reader, formatProvider);
                // Only the string-based constructor passes isFinal, so text left after the
                // exponent is rejected there but tolerated when reading from a shared stream.
                if (isFinal && reader.PeekChar() > 0)
                {
                    throw new FormatException();
                }

                if (m_suffix == null)
                {
                    lock (m_decimalStringSuffixStringBuilderBuf)
                    {
                        m_decimalStringSuffixStringBuilderBuf.Length = 0;

                        ReadSuffix(reader, m_decimalStringSuffixStringBuilderBuf);
                    }
                }
            }

            // All digits were zeros, so the mantissa is empty; zero is stored as "0" with exponent
            // 1, which ToString renders as "0".
            if (hasDigits && SignificantDigits == 0)
            {
                // Exactly zero with exponent of one
                m_mantissa = "0";
                m_exponent = 1;
                return;
            }

            // Check for special values, normalize the mantissa and exponent

            if (IsScpi && m_exponent == 38)
            {
                string mantissa = m_mantissa.TrimEnd(s_zero).TrimStart(s_zero);
                if (mantissa == "991")
                {
                    m_isSpecial = true;
                    m_mantissa = ScpiNumberFormatInfo.NaNSymbol;
                    return;
                }
                else if (mantissa == "99")
                {
                    m_isSpecial = true;
                    if (m_isNegative)
                    {
                        m_mantissa = ScpiNumberFormatInfo.NegativeInfinitySymbol;
                    }
                    else
                    {
                        m_mantissa = ScpiNumberFormatInfo.PositiveInfinitySymbol;
                    }

                    return;
                }
            }

            // Trailing zeros are dropped without touching the exponent; leading zeros shift it
            // down. For example "00123", exponent 5, becomes "123", exponent 3.
            string trimmedMantissa = m_mantissa.TrimEnd(s_zero);
            m_mantissa = trimmedMantissa;
            trimmedMantissa = m_mantissa.TrimStart(s_zero);
            m_exponent -= (m_mantissa.Length - trimmedMantissa.Length);
            m_mantissa = trimmedMantissa;
        }

        /// <summary>
        /// Constructor for initializing based on a DecimalString input
        /// </summary>
        /// <param name="reader">The CDF reader.</param>
        /// <param name="styles">One or more NumberStyles values that determine the style elements that can be present in s for the parse operation to succeed.</param>
        /// <param name="formatProvider">An IFormatProvider that supplies culture-specific formatting information about s.</param>
        public DecimalString(CdfReader reader, NumberStyles styles, IFormatProvider formatProvider)
            : this(reader, styles, formatProvider, false, false)
        {
        }

        /// <summary>
        /// Constructor for initializing based on a DecimalString input
        /// </summary>
        /// <param name="reader">The CDF reader.</param>
        /// <param name="styles">One or more NumberStyles values that determine the style elements that can be present in s for the parse operation to succeed.</param>
        /// <param name="formatProvider">An IFormatProvider that supplies culture-specific formatting information about s.</param>
        /// <param name="postDecimalDigitGrouping">if set to <c>true</c> whitespace between digits after the decimal point will be ignored.</param>
        public DecimalString(CdfReader reader, NumberStyles styles, IFormatProvider formatProvider, bool postDecimalDigitGrouping)
            : this(reader, styles, formatProvider, false, postDecimalDigitGrouping)
        {
        }

        /// <summary>
        /// Wraps the text in a Unicode stream and passes isFinal so trailing characters cause a
        /// FormatException.
        /// </summary>
        private DecimalString(string s, NumberStyles styles, IFormatProvider formatProvider)
            : this(new CdfReader(new System.IO.MemoryStream(Encoding.Unicode.GetBytes(s)), Encoding.Unicode), styles, formatProvider, true, false)
        {
        }

        /// <summary>
        /// Constructs an instance of the DecimalString structure to a specified <see cref="double"/>.
        /// </summary>
        /// <param name="d">The floating point number to convert.</param>
        /// <param name="formatProvider">An IFormatProvider that supplies culture-specific formatting information.</param>
        public DecimalString(double d, IFormatProvider formatProvider)
            : this(d.ToString("R", formatProvider), NumberStyles.Float, formatProvider)
        {
        }

        public int Exponent
        {
            get { return m_exponent; }
            set { m_exponent = value; }
        }

        public string Mantissa
        {
            get
            {
                if (m_mantissa == null)
                {
                    return string.Empty;
                }

                return m_mantissa;
            }
        }

        /// <summary>
        /// Gets the suffix.
        /// </summary>
        /// <value>The suffix.</value>
        public string Suffix
        {
            get
            {
                if (m_suffix == null)
                {
                    return string.Empty;
                }

                return m_suffix;
            }
        }


        public int SignificantDigits
        {
            get { return Mantissa.Length; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DecimalString"/> is special.
        /// </summary>
        /// <value><c>true</c> if special; otherwise, <c>false</c>.</value>
        public bool IsSpecialValue
        {
            get { return m_isSpecial; }
        }

        private static bool IsWhitespace(char ch)
        {
            // Treats every control character and space as whitespace except newline, which stays
            // as a terminator.
            return ch <= ' ' && ch != '\n';
        }

        private static void SkipWhitespace(CdfReader reader)
        {
            int ch;
            while ((ch = reader.PeekChar()) > 0 && IsWhitespace((char)ch))
            {
                reader.Read();
            }
        }

        private bool ReadSign(CdfReader reader)
        {
            switch (reader.PeekChar())
            {
                case '+':
                    m_isNegative = false;
                    reader.Read();
                    return true;

                case '-':
                    m_isNegative = true;
                    reader.Read();
                    return true;
            }

            m_isNegative = false;
            return false;
        }

        private void AppendDigit(StringBuilder digits, char ch, bool decimalPointSeen)
        {
            digits.Append(ch);
            if (!decimalPointSeen)
            {
                m_exponent++;
            }
        }

        private bool ReadLocalizedSpecialValue(CdfReader reader)
        {
            // Remembered so the stream can be rewound when no special symbol matches fully and
            // normal number parsing can start again.
            long position = reader.BaseStream.Position;
            if (m_numberFormatInfo == null)
            {
                return false;
            }

            string[] specialValues = new string[] { m_numberFormatInfo.PositiveInfinitySymbol, m_numberFormatInfo.NegativeInfinitySymbol, m_numberFormatInfo.NaNSymbol };
            bool[] matches = new bool[] { true, true, true };

            int ch;
            int index = 0;
            // All three symbols are matched in parallel, one character at a time; a symbol counts
            // once its last character matches, and reading stops at the first character no symbol
            // accepts.
            while ((ch = reader.PeekChar()) >= 0)
            {
                bool anyMatches = false;

                for (int m = 0; m < specialValues.Length; m++)
                {
                    string s = specialValues[m];
                    if (matches[m])
                    {
                        if (index < s.Length)
                        {
                            matches[m] = ((char)ch) == s[index];
                        }
                        else
                        {
                            matches[m] = false;
                        }
                    }

                    if (matches[m])
                    {
                        anyMatches = true;
                        if (index == s.Length - 1)
                        {
                            m_mantissa = s;
                            m_isSpecial = true;
                        }
                    }
                }

                if (!anyMatches)
                {
                    break;
                }

                reader.Read();
                index++;
            }

            // On no match the stream is rewound, which requires a seekable BaseStream.
            if (!m_isSpecial)
            {
                reader.BaseStream.Position = position;
            }

            return m_isSpecial;
        }

        /// <summary>
        /// Reads the mantissa digits into the shared mantissa digits buffer.
        /// </summary>
        private bool ReadMantissa(CdfReader reader, NumberStyles styles)
        {
            bool hasDigits;
            bool hasNonzeroDigits;
            bool decimalPointSeen;

            lock (m_mantissaDigits)
            {
                m_mantissaDigits.Length = 0;
                hasDigits = false;
                hasNonzeroDigits = false;
                decimalPointSeen = false;

                try
                {
                    int pc;
                    bool done = false;
                    while ((pc = reader.PeekChar()) > -1)
                    {
                        switch (pc)
                        {
                            case '1':
                            case '2':
                            case '3':
                            case '4':
                            case '5':
                            case '6':
                            case '7':
                            case '8':
                            case '9':
                                // Each integer-part digit increments the exponent, so "12.5"
                                // yields mantissa "125" with exponent 2.
                                hasNonzeroDigits = true;
                                hasDigits = true;
                                AppendDigit(m_mantissaDigits, (char)pc, decimalPointSeen);
                                break;

                            case '0':
                                hasDigits = true;
                                // Leading zeros before the point are skipped with no exponent
                                // change; after the point each one lowers the exponent, so "0.005"
                                // gives "5" with exponent -2.
                                if (hasNonzeroDigits)
                                {
                                    AppendDigit(m_mantissaDigits, (char)pc, decimalPointSeen);
                                }
                                else if (decimalPointSeen)
                                {
                                    // Skip leading zeros
                                    m_exponent--;
                                }
                                break;

                            case '.':
                                if (!decimalPointSeen &&
                                    (styles & NumberStyles.AllowDecimalPoint) != 0)
                                {
                                    decimalPointSeen = true;
                                }
                                else
                                {
                                    done = true;
                                }

                                break;

                            case ' ':
                                // A space ends the number unless digit grouping is enabled and the
                                // point has already been seen.
                                if (!(m_postDecimalDigitGroupingAllowed && decimalPointSeen))
                                {
                                    done = true;
                                }

                                break;

                            default:
                                done = true;
                                break;
                        }

                        if (done)
                        {
                            break;
                        }

                        reader.Read();
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new InstrumentException(ScpiStatusNumber.TooManyDigits, DataAccessCustomStrings.DecimalStringMaximumDigits);
                }

                m_mantissa = m_mantissaDigits.ToString();
                return hasDigits;
            }
        }

        /// <summary>
        /// Reads the exponent value into the local exponent instance variable.
        /// </summary>
        private void ReadExponent(CdfReader reader, IFormatProvider formatProvider)
        {
            SkipWhitespace(reader);

            int pc = reader.PeekChar();
            if (pc == 'e' || pc == 'E')
            {
                reader.Read();
                int next = reader.PeekChar();
                // At end of stream this becomes character 0, which IsWhitespace accepts, so "5E"
                // at end still takes the exponent path.
                char ch = (char)(next < 0 ? 0 : next);
                if (char.IsDigit(ch) || ch == '+' || ch == '-' || IsWhitespace(ch))
                {
                    // It's looking like an exponent part.
                    SkipWhitespace(reader);

                    DecimalString exponent;
                    try
                    {
                        // Parses the exponent recursively as a plain integer; a too-long exponent
                        // surfaces as TooManyDigits and is remapped to ExponentTooLarge.
                        exponent = new DecimalString(reader, NumberStyles.Integer, formatProvider);
                    }
                    catch (InstrumentException e)
                    {
                        if (e.StatusNumber == (int)ScpiStatusNumber.TooManyDigits)
                        {
                            throw new InstrumentException(ScpiStatusNumber.ExponentTooLarge, DataAccessCustomStrings.DecimalStringExponentTooLarge);
                        }
                        else
                        {
                            throw;
                        }

                    }

                    int exponentValue = 0;
                    try
                    {
                        exponentValue = (int)exponent.ToDecimal();
                    }
                    catch (OverflowException)
                    {
                        throw new InstrumentException(ScpiStatusNumber.ExponentTooLarge, DataAccessCustomStrings.ExponentTooLarge, exponent);
                    }

                    // Exponents are limited to plus or minus 32000, well inside int range, before
                    // being added.
                    if (exponentValue < -32000 || exponentValue > 32000)
                    {
                        throw new InstrumentException(ScpiStatusNumber.ExponentTooLarge, DataAccessCustomStrings.ExponentTooLarge, exponentValue);
                    }

                    m_exponent += (int)exponent.ToDecimal();
                }
                else
                {
                    // Not an exponent.
                    lock (m_ReadExponentStringBuilder)
                    {
                        m_ReadExponentStringBuilder.Length = 0;
                        m_ReadExponentStringBuilder.Append((char)pc);
                        ReadSuffix(reader, m_ReadExponentStringBuilder);
                    }
                }
            }
        }

        /// <summary>
        /// Reads and discards characters from the source until reaching the end of the numeric value.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <param name="buffer">The buffer to append the sufficx to.</param>
        private void ReadSuffix(CdfReader reader, StringBuilder buffer)
        {
            SkipWhitespace(reader);
            int ch;
            if (IsScpi)
            {
                // Under SCPI rules only suffix characters are taken; with other cultures all
                // remaining input becomes the trimmed suffix.
                while (QuantityDataElement.IsSuffixChar(ch = reader.PeekChar()))
                {
                    buffer.Append((char)ch);
                    reader.Read();
                }

                m_suffix = buffer.ToString();
            }
            else
            {
                while ((ch = reader.PeekChar()) != -1)
                {
                    buffer.Append((char)ch);
                    reader.Read();
                }

                m_suffix = buffer.ToString().Trim();
            }
        }

        /// <summary>
        /// Converts a DecimalString to a decimal.
        /// </summary>
        /// <returns>the converted value.</returns>
        public decimal ToDecimal()
        {
            // Decimal has no infinity or NaN, so special values cannot convert.
            if (IsSpecialValue)
            {
                // cannot convert NaN and infinity to decimal
                throw new InvalidCastException();
            }
            else
            {
                return decimal.Parse(ToString(), m_formatProvider);
            }
        }

        /// <summary>
        /// Converts a DecimalString to a double.
        /// </summary>
        /// <returns>The converted value.</returns>
        public double ToDouble()
        {
            if (IsSpecialValue)
            {
                if (m_mantissa.Equals(m_numberFormatInfo.PositiveInfinitySymbol))
                {
                    return double.PositiveInfinity;
                }
                else if (m_mantissa.Equals(m_numberFormatInfo.NegativeInfinitySymbol))
                {
                    return double.NegativeInfinity;
                }
                else if (m_mantissa.Equals(m_numberFormatInfo.NaNSymbol))
                {
                    return double.NaN;
                }
            }

            return double.Parse(ToString(), m_formatProvider);
        }

        /// <summary>
        /// Rounds the double to the given precision.
        /// </summary>
        /// <param name="value">The double value.</param>
        /// <param name="precision">The rounding precision.</param>
        /// <param name="formatProvider">The format provider.</param>
        static public double Round(double value, Precision precision, IFormatProvider formatProvider)
        {
            DecimalString ds = new DecimalString(value, formatProvider);
            ds.Round(precision);
            return ds.ToDouble();
        }

        /// <summary>
        /// Rounds the specified precision.
        /// </summary>
        /// <param name="precision">The precision specification.</param>
        public void Round(Precision precision)
        {
            Round(precision.SignificantDigits, precision.FixedDigits);
        }

        /// <summary>
        /// Rounds the specified significant digits.
        /// </summary>
        /// <param name="significantDigits">The number of significant digits to round to.</param>
        /// <param name="precision">The number of fractional digits to round to.</param>
        private void Round(int significantDigits, int precision)
        {
            if (IsSpecialValue)
            {
                return;
            }

            if (precision != int.MaxValue)
            {
                // The fixed-digit count is relative to the decimal point; adding the exponent
                // turns it into a count of mantissa digits. For example 123.456 (exponent 3) with
                // 2 fixed digits keeps 5 digits.
                precision += m_exponent;
            }

            // The stricter of the two limits applies; int.MaxValue on either side means no limit.
            int digits = Math.Min(significantDigits, precision);

            if (digits >= Mantissa.Length)
            {
                return;
            }

            // Maximum number of digits we will be rounding
            int end = digits - 1;

            // This value is used in the loop (and set it after it ends) to compute the length of bufArray.
            int returnLength;

            // Rounding would keep no digit position at all, so the value becomes an empty
            // mantissa, which ToString prints as "0".
            if (digits < 0)
            {
                m_mantissa = "";
                m_exponent = 0;
                return;
            }

            char[] bufArray = new char[digits];

            // Assume no trailing zeros.
            returnLength = bufArray.Length;

            // If digit after last kept digit is >= 5, we need to round up
            bool roundUp = digits < Mantissa.Length && Mantissa[digits] >= '5';

            // Carries from the last kept digit leftward; each 9 becomes 0 and is dropped from the
            // length because trailing zeros are never stored. "1995" to 3 digits gives "2".
            for (; roundUp && end >= 0; end--)
            {
                char ch = Mantissa[end];
                if (ch < '9')
                {
                    bufArray[end] = (char)(ch + 1);
                    // No further rounds
                    roundUp = false;
                }
                else
                {
                    // We need to drop this 0 since we increased it 1, without rounding.
                    returnLength--;
                }
            }

            // Copy remaining digits
            for (int i = end; i >= 0; i--)
            {
                bufArray[i] = Mantissa[i];
            }

            // If rounds is still true, we need to add 1 to the front of the string and leave the end part the
            // string as all 0.  We need to add the 1 because after the rounding collapse, we changed something like 9999
            // to 0000, so we need to add the 1 back for it to come out right

            if (roundUp)
            {
                m_mantissa = "1";
                m_exponent++;
            }
            else
            {
                m_mantissa = new string(bufArray, 0, returnLength);
            }
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>
        /// String representation in the format 0.mantissaExponent, where mantissa is the first significantDigits of mantissa.
        /// </returns>
        public override string ToString()
        {
            if (IsSpecialValue)
            {
                return m_mantissa;
            }
            else
            {
                lock (m_toStringBuf)
                {
                    int exponent = Exponent;

                    m_toStringBuf.Length = 0;
                    if (m_isNegative)
                    {
                        m_toStringBuf.Append('-');
                    }

                    // A leading "0" is written when there are no integer digits, so 0.5 prints as
                    // "0.5" instead of ".5".
                    if (Mantissa.Length == 0 || exponent <= 0)
                    {
                        m_toStringBuf.Append('0');
                    }

                    int index = 0;
                    // Writes integer digits, padding with zeros when the exponent passes the
                    // mantissa length: "12" with exponent 4 prints "1200".
                    for (; index < exponent; index++)
                    {
                        if (index < SignificantDigits)
                            m_toStringBuf.Append(Mantissa[index]);
                        else
                            m_toStringBuf.Append('0');
                    }

                    // Anything left of the string?
                    if (index < SignificantDigits)
                    {
                        m_toStringBuf.Append('.');
                        // A negative exponent means zeros between the point and the first digit:
                        // "5" with exponent -2 prints "0.005".
                        for (; exponent < 0; exponent++)
                        {
                            m_toStringBuf.Append('0');
                        }

                        while (index < SignificantDigits)
                        {
                            m_toStringBuf.Append(Mantissa[index++]);
                        }
                    }

                    return m_toStringBuf.ToString();
                }
            }
        }
    }
}
