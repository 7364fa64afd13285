using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Text;
using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Adapts user input, in various formats, to a format usable by DoubleDataElement and IntDataElement.
    /// </summary>
    internal class NumericUIAdapter : SimpleUIAdapter, INumericStepProvider
    {
        /// <summary>
        /// Set only when the element is a QuantityDataElement; null turns off suffixes, unit
        /// conversion and per-unit step providers.
        /// </summary>
        private QuantityDataElement m_quantity;
        private bool m_updateUnit;
        /// <summary>
        /// Display unit, which is a fixed Enum, a live EnumDataElement, or null. On null, Unit
        /// falls back to the quantity's internal unit.
        /// </summary>
        private EnumReferenceOrValue m_unit;
        /// <summary>
        /// When non-null, this map fully replaces the constructor's format string: DefaultFormat
        /// looks up the current unit in it.
        /// </summary>
        private ListDictionary m_defaultFormats;
        private INumericStepProvider m_rpgStepProvider;

        private NumericUIAdapter(DoubleDataElement quantity, EnumReferenceOrValue unit, bool updateUnit, ListDictionary defaultFormats, string defaultFormat, IFormatProvider formatProvider)
            : base(quantity, defaultFormat, formatProvider)
        {
            // DefaultFormat is virtual, and m_defaultFormats is still null at this point, so this
            // checks the base format: the argument, or "G" when it was null. An empty string, or
            // one starting with any letter other than E, F, G or I, throws.
            if (this.DefaultFormat.Length == 0 || "EFGI".IndexOf(this.DefaultFormat[0]) < 0)
            {
                throw Utilities.CreateArgumentOutOfRangeException("defaultFormat", this.DefaultFormat, "Format must be one of E, F, G, or I.");
            }
            // FullReadValue stages the entered unit under the unit's element, so updating needs a
            // live EnumDataElement and cannot work with a constant.
            if (updateUnit && !unit.IsDynamic)
            {
                throw Utilities.CreateArgumentOutOfRangeException("updateUnit", updateUnit, "updateUnit cannot be true unless unit is an EnumDataElement reference.");
            }
            m_quantity = quantity as QuantityDataElement;
            m_unit = unit;
            m_updateUnit = updateUnit;
            m_defaultFormats = defaultFormats;
        }

        /// <summary>
        /// The fixed "E" applies only when defaultFormats is null; otherwise the map chooses the
        /// format for each unit.
        /// </summary>
        public NumericUIAdapter(QuantityDataElement quantity, EnumDataElement unit, bool updateUnit, ListDictionary defaultFormats, IFormatProvider formatProvider)
            : this(quantity, new EnumReferenceOrValue(unit), updateUnit, defaultFormats, "E", formatProvider)
        {
        }

        public NumericUIAdapter(QuantityDataElement quantity, Enum unit, string defaultFormat, IFormatProvider formatProvider)
            : this(quantity, new EnumReferenceOrValue(unit), false, null, defaultFormat, formatProvider)
        {
        }

        /// <summary>
        /// Casting null to Enum selects the Enum constructor; the unit then comes from the
        /// quantity's internal unit.
        /// </summary>
        public NumericUIAdapter(QuantityDataElement quantity, string defaultFormat, IFormatProvider formatProvider)
            : this(quantity, new EnumReferenceOrValue((Enum)null), false, null, defaultFormat, formatProvider)
        {
        }

        /// <summary>
        /// A plain DoubleDataElement leaves m_quantity null, so Unit is null and any suffix on
        /// input is rejected.
        /// </summary>
        public NumericUIAdapter(DoubleDataElement dataElement, string defaultFormat, IFormatProvider formatProvider)
            : this(dataElement, new EnumReferenceOrValue((Enum)null), false, null, defaultFormat, formatProvider)
        { }

        public Enum Unit
        {
            get
            {
                // Read on every call, so a change to a live unit element at once changes the
                // default input unit, the conversions and DefaultFormat.
                Enum unit = this.m_unit.ToEnum();
                if (unit == null && m_quantity != null)
                {
                    unit = this.m_quantity.InternalUnit;
                }
                return unit;
            }
        }

        /// <summary>
        /// Maps enumeration values (other than null) to Format strings (of the form Ennnn).
        /// </summary>
        public IDictionary DefaultFormats
        {
            get { return this.m_defaultFormats; }
        }

        private INumericStepProvider RpgStepProvider
        {
            get { return this.m_rpgStepProvider; }
            set { this.m_rpgStepProvider = value; }
        }

        protected new DoubleDataElement DataElement
        {
            get { return (DoubleDataElement)base.DataElement; }
        }

        public override string DefaultFormat
        {
            get
            {
                string result;

                if (this.DefaultFormats != null)
                {
                    // A unit missing from the map gives null here, which becomes "G" below.
                    result = (string)this.DefaultFormats[this.Unit];
                }
                else
                {
                    result = base.DefaultFormat;
                }
                if (result == null)
                {
                    result = "G";
                }
                return result;
            }
        }

        /// <summary>
        /// Strips tail from the end of suffix and returns what is left, which is the prefix. A null
        /// tail returns suffix unchanged, and a suffix not ending in tail throws InvalidSuffix.
        /// </summary>
        private string RemoveTail(string suffix, string tail)
        {
            if (tail != null)
            {
                if (suffix.EndsWith(tail))
                {
                    suffix = suffix.Remove(suffix.Length - tail.Length, tail.Length);
                }
                else
                {
                    throw new ConstraintException(ScpiStatusNumber.InvalidSuffix);
                }
            }
            return suffix;
        }

        private string RemoveTail(string suffix, UIName bestMatch)
        {
            // The long form is tried first so that a full unit name is stripped whole; otherwise
            // the short form must match or RemoveTail throws.
            if (suffix.EndsWith(bestMatch.LongForm))
            {
                return RemoveTail(suffix, bestMatch.LongForm);
            }
            else
            {
                return RemoveTail(suffix, bestMatch.ShortForm);
            }
        }

        private EnumFormat UI
        {
            get
            {
                // The invariant culture selects SCPI rules and any other provider selects GUI
                // rules. The result also indexes s_multipliers and s_prefixes.
                if (this.FormatProvider.Equals(CultureInfo.InvariantCulture))
                {
                    return EnumFormat.Scpi;
                }
                else
                {
                    return EnumFormat.Gui;
                }
            }
        }


        private bool shortCutParsing = false;
        internal bool ShortCutParsing
        {
            get
            {
                return shortCutParsing;
            }
            set
            {
                shortCutParsing = value;
            }
        }

        internal override void ReadValue(CdfReader reader, IDictionary cache)
        {
            // The shortcut path ignores suffixes, units, rounding, quantization and int checks,
            // and stages the raw double.
            if (this.shortCutParsing)
            {
                ShortCutReadValue(reader,cache);
            }
            else
            {
                FullReadValue(reader, cache);
            }
        }

        internal void ShortCutReadValue(CdfReader reader, IDictionary cache)
        {
            int intCh = (ushort)reader.PeekChar();
            char ch = (char)intCh;
            StringBuilder stringBuilder = new StringBuilder();
            // Consumes digits, signs, e/E, '.', and any whitespace or control character below '!'
            // except '\n'. For example, "  1.5e3,2" yields "  1.5e3" and stops at the comma.
            for (; ch == '+' || ch == '-' || ch == 'e' || ch == 'E' || ch == '.' || Char.IsDigit(ch) || ch < '!' && ch != '\n' && intCh != -1 ;)
            {
                ch = (char)reader.Read();
                stringBuilder.Append(ch);
                intCh = (ushort)reader.PeekChar();
                ch = (char)intCh;
            }

            bool OkToAddToCache = false;
            double result;

            try
            { 
                // double.Parse(string) uses the current culture with Float and AllowThousands
                // styles, so the collected leading and trailing whitespace is accepted.
                result = double.Parse(stringBuilder.ToString());
                OkToAddToCache = true;
            }
            catch (FormatException)
            {
                // Text such as "+-" or "e5" that collected but is not a number becomes a SCPI
                // numeric data error.
                throw new ConstraintException(ScpiStatusNumber.NumericDataError);
            }
            catch (System.OverflowException)
            {
                throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueTooLargeOrSmallForADouble);
            }
            if (OkToAddToCache)
            {
                this.AddToCache(cache, result);
            }

        
        }

        internal void FullReadValue(CdfReader reader, IDictionary cache)
        {
            // Reads the mantissa, the exponent and any trailing suffix. The styles allow a leading
            // sign, grouping separators, a decimal point, a currency symbol and an exponent; the
            // adapter's post-decimal grouping flag is passed along as well.
            DecimalString decimalString = new DecimalString(reader, (NumberStyles.Number | NumberStyles.Currency) | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign, this.FormatProvider, this.m_postDecimalDigitGrouping);
            Enum de;
            if (decimalString.Suffix.Length > 0)
            {
                if (m_quantity == null)
                {
                    throw new ConstraintException(ScpiStatusNumber.SuffixNotAllowed);
                }

                EnumMember em;
                string suffix = decimalString.Suffix;
                if (this.UI == EnumFormat.Scpi)
                {
                    // SCPI language is case insensitive.
                    // GUI language is case sensitive: "nm" = NANO_METER; "Nm" = NEWTON_METER
                    suffix = suffix.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                }
                // The suffix is matched against every member of the internal unit's enum type, not
                // only the current display unit, so any unit of the quantity can be entered.
                EnumInfo enumInfo = EnumInfo.GetInfo(m_quantity.InternalUnit.GetType(), true);

                // FindTail returns the member whose UI name ends the suffix; no match means the
                // suffix names no unit of this quantity.
                em = enumInfo.FindTail(suffix, this.UI);
                if (em == null)
                {
                    throw new ConstraintException(ScpiStatusNumber.InvalidSuffix);
                }

                // Whatever stays in front of the unit name is the prefix. For example, a GUI
                // suffix of "k" plus a unit's short form leaves "k".
                string prefix = RemoveTail(suffix, em[this.UI]);
                // A unit that allows no prefix must match the whole suffix, and its own Exponent
                // is added to the decimal exponent instead.
                if (em.PrefixNotAllowed)
                {
                    if (prefix.Length == 0)
                    {
                        decimalString.Exponent += em.Exponent;
                    }
                    else
                    {
                        throw new ConstraintException(ScpiStatusNumber.InvalidSuffix);
                    }
                }
                else if (s_multipliers[(int)this.UI].Contains(prefix))
                {
                    // Prefixes shift the decimal exponent instead of multiplying the double. For
                    // example, GUI "k" adds 3, so 2.5 with that suffix becomes 2.5E3 in the
                    // entered unit. SCPI keys are upper case: "MA" is 6 and "M" is -3.
                    decimalString.Exponent += (int)s_multipliers[(int)this.UI][prefix];
                }
                else
                {
                    throw new ConstraintException(ScpiStatusNumber.InvalidSuffix);
                }
                de = em.Value;
            }
            else
            {
                // With no suffix the number is taken to be in the current display unit.
                de = this.Unit;
            }

            double result;
            try
            {
                result = decimalString.ToDouble();
            }
            catch (OverflowException)
            {
                throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueTooLargeOrSmallForADouble);
            }

            // test for int overflow where applicable
            if (this.DataElement is IntDataElement)
            {
                try
                {
                    checked
                    {
                        int i = (int)result;
                    }
                }
                catch (OverflowException ex)
                {
                    throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueTooLargeOrSmallForAnInt, ex);
                }
            }

            try
            {
                if (m_quantity != null)
                {
                    // Converts from the entered unit (suffix or display unit) to the element's
                    // internal unit before rounding, so rounding applies to the stored
                    // representation.
                    result = this.m_quantity.ConvertFrom(result, de);
                }
                // Rounding is done before quantization, and both run on the internal-unit value.
                result = this.DataElement.Round(result);
                INumericQuantizationProvider quantizer = this.DataElement.EntryQuantizer;
                if (quantizer != null)
                {
                    result = quantizer.AdjustValue(result);
                }

            }
            catch (OverflowException ex)
            {
                throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueTooLargeOrSmallForADouble, ex);
            }

            // Stages the entered unit in the same cache, keyed by the unit element, next to the
            // value; this needs a suffix-capable quantity and a live unit element.
            if (m_updateUnit && m_quantity != null && m_unit.IsDynamic)
            {
                cache.Add(this.m_unit.DataElement, de);
            }

            // The second int check runs after conversion, rounding and quantization have changed
            // the value; an int rather than a double is then staged.
            if (this.DataElement is IntDataElement)
            {
                int i=0;
                try
                {
                    i = checked((int)result);
                }
                catch (OverflowException ex)
                {
                    throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueTooLargeOrSmallForAnInt, ex);
                }
                this.AddToCache(cache, i);
            }
            else
            {
                this.AddToCache(cache, result);
            }
        }

        public override void WriteValue(BinaryWriter writer, object cachedValue, string formatString)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // The cached value is upcast to double and converted from the internal unit to the
            // current display unit before formatting.
            double cachedStoredValue = (double)((IArgument)this.DataElement).Upcast(cachedValue);
            if (this.m_quantity != null)
            {
                cachedStoredValue = this.m_quantity.ConvertTo(cachedStoredValue, this.Unit);
            }
            string responseString = Format(formatString, cachedStoredValue, this.FormatProvider);
            // BinaryWriter.Write(char[]) writes only the encoded characters, without the length
            // prefix that Write(string) would add.
            writer.Write(responseString.ToCharArray());
        }

        internal override string ConvertAndFormat(string defaultFormat, object value, IFormatProvider defaultFormatProvider)
        {
            try
            {
                // Used for MaxValue and MinValue: the same conversion as WriteValue, but it
                // returns a string.
                double cachedStoredValue = (double)((IArgument)this.DataElement).Upcast(value);
                 if (this.m_quantity != null)
                {
                    cachedStoredValue = this.m_quantity.ConvertTo(cachedStoredValue, this.Unit);
                }
                return Format(defaultFormat, cachedStoredValue, defaultFormatProvider);

            }
            catch (OverflowException)
            {
                // A value that cannot be upcast or converted is still shown, as its plain ToString
                // text.
                return value.ToString();
            }
            catch (InvalidCastException)
            {
                return value.ToString();
            }
        }

        /// <exclude />
        public override void WriteValue(BinaryWriter writer, object cachedValue)
        {
            // DefaultFormat depends on the current Unit when a per-unit map is set.
            this.WriteValue(writer, cachedValue, this.DefaultFormat);
        }

        /// <summary>
        /// Static field initializers run in text order, so s_prefixes is built from an already
        /// filled s_multipliers.
        /// </summary>
        static IDictionary[] s_multipliers = InitializeMultipliers();
        static string[][] s_prefixes =
            InitializePrefixes(s_multipliers);

        private static IDictionary[] InitializeMultipliers()
        {
            Hashtable guiMultipliers = new Hashtable();
            guiMultipliers.Add("Y", 24);
            guiMultipliers.Add("Z", 21);
            guiMultipliers.Add("E", 18);
            guiMultipliers.Add("P", 15);
            guiMultipliers.Add("T", 12);
            guiMultipliers.Add("G", 9);
            guiMultipliers.Add("M", 6);
            guiMultipliers.Add("k", 3);
            guiMultipliers.Add("h", 2);
            guiMultipliers.Add("da", 1);
            guiMultipliers.Add("", 0);
            guiMultipliers.Add("d", -1);
            guiMultipliers.Add("c", -2);
            guiMultipliers.Add("m", -3);
            guiMultipliers.Add("µ", -6);
            guiMultipliers.Add("n", -9);
            guiMultipliers.Add("p", -12);
            guiMultipliers.Add("f", -15);
            guiMultipliers.Add("a", -18);
            guiMultipliers.Add("z", -21);
            guiMultipliers.Add("y", -24);

            Hashtable scpiMultipliers = new Hashtable();
            scpiMultipliers.Add("EX", 18);
            scpiMultipliers.Add("PA", 15);
            scpiMultipliers.Add("T", 12);
            scpiMultipliers.Add("G", 9);
            scpiMultipliers.Add("MA", 6);
            scpiMultipliers.Add("K", 3);
            scpiMultipliers.Add("", 0);
            scpiMultipliers.Add("M", -3);
            scpiMultipliers.Add("U", -6);
            scpiMultipliers.Add("N", -9);
            scpiMultipliers.Add("P", -12);
            scpiMultipliers.Add("F", -15);
            scpiMultipliers.Add("A", -18);

            // Index 0 holds SCPI and index 1 holds GUI. Callers index with (int)this.UI, so this
            // order must match the integer values of EnumFormat.Scpi and EnumFormat.Gui.
            return new IDictionary[] { scpiMultipliers, guiMultipliers };
        }

        /// <summary>
        /// Builds 17-slot tables for exponents -24 to 24 in steps of 3, where the slot is
        /// exponent/3 + 8. Prefixes whose exponent is not a multiple of 3 (h, da, d, c) are left
        /// out. The SCPI table has no entries for ±21 or ±24, so those slots stay null.
        /// </summary>
        private static string[][] InitializePrefixes(IDictionary[] multipliers)
        {
            string[][] prefixes = new string[2][];
            for (int i = 0; i < 2; i++)
            {
                IDictionary prefixExponents = multipliers[i];
                string[] prefixString = new string[17];
                foreach (DictionaryEntry de in prefixExponents)
                {
                    int exponent = (int)de.Value;
                    if (exponent % 3 == 0)
                    {
                        prefixString[(exponent / 3) + 8] = (string)de.Key;
                    }
                }
                prefixes[i] = prefixString;
            }
            return prefixes;
        }

        private static string FormatExponential(double val, Precision precision, IFormatProvider formatProvider)
        {
            // The mantissa decimals are FixedDigits plus the value's decade, capped at
            // SignificantDigits-1. For example, 12345 with 6 significant and 3 fixed digits gives
            // 3+4=7, capped to 5, which produces "1.23450E+004".
            int exponent = checked(precision.FixedDigits + NumericUIAdapter.Exponent(val));
            exponent = Math.Min(exponent, precision.SignificantDigits - 1);
            // A negative count means the fixed resolution is coarser than the leading digit. The
            // value is then rounded to the precision and the count recomputed, with a floor of
            // zero.
            if (exponent < 0)
            {
                val = DecimalString.Round(val, precision, formatProvider);
                exponent = checked(precision.FixedDigits + NumericUIAdapter.Exponent(val));
                exponent = Math.Min(exponent, precision.SignificantDigits - 1);
                exponent = Math.Max(exponent, 0);
            }

            string f = val.ToString("E" + exponent, formatProvider);
            // .NET "E" output has at least three exponent digits; a leading zero there is dropped,
            // so "E+004" becomes "E+04".
            int i = f.Length - 3;
            if (f[i] == '0')
            {
                f = f.Remove(i, 1);
            }
            return f;
        }

        private static string FormatFixed(double val, Precision precision, IFormatProvider formatProvider)
        {
            // The decimal count is the significant digits left after the integer digits, capped by
            // FixedDigits. For example, 123.456 with 6 significant and 3 fixed digits gives 6-3=3,
            // so the format is "F3".
            int precisionSignificantDigits = checked(precision.SignificantDigits - (NumericUIAdapter.Exponent(val) + 1));
            precisionSignificantDigits = Math.Min(precisionSignificantDigits, precision.FixedDigits);

            // When the integer part alone has more digits than allowed (1234567 with 6
            // significant), the value is rounded to the precision and printed with no decimals.
            if (precisionSignificantDigits < 0)
            {
                val = DecimalString.Round(val, precision, formatProvider);
                precisionSignificantDigits = 0;
            }
            string format = "F" + precisionSignificantDigits;
            string f = val.ToString(format, formatProvider);

            return f;
        }

        private static string FormatFixedWithDecimalSpaces(double val, Precision precision, IFormatProvider formatProvider)
        {
            int precisionSignificantDigits = checked(precision.SignificantDigits - (NumericUIAdapter.Exponent(val) + 1));
            precisionSignificantDigits = Math.Min(precisionSignificantDigits, precision.FixedDigits);

            if (precisionSignificantDigits < 0)
            {
                val = DecimalString.Round(val, precision, formatProvider);
                precisionSignificantDigits = 0;
            }
      
            // build up space separated format string
            StringBuilder n = new StringBuilder("0.");
            // Builds a custom pattern with a literal space after every third decimal but not after
            // the last one. For example, 5 decimals give "0.000 00".
            for (int i = 0; i < precisionSignificantDigits; i++)
            {
                n.Append("0");
                if (i % 3 == 2 && i != precisionSignificantDigits - 1)
                {
                    n.Append(" ");
                }
            }


            string f = val.ToString(n.ToString(), formatProvider);

            return f;
        }

        private static int Exponent(double val)
        {
            // Returns the decade of the value: 250 gives 2 and 0.05 gives -2.
            return (short)(Math.Floor(Math.Log10(Math.Abs(val))));
        }

        private string m_fixedPrefix = null;

        internal string FixedPrefix
        {
            get { return this.m_fixedPrefix; }
            set 
            {
                this.m_fixedPrefix = value;
                // Only keys of the GUI table, such as "k", "µ" or "da", are accepted; a missing
                // key reads as null and throws.
                if (s_multipliers[(int)EnumFormat.Gui][m_fixedPrefix] == null)
                    throw new ArgumentException("The string \"" + value + "\" is not a valid SI prefix.", "FixedPrefix");
            }
        }

        private bool m_integerStyleFormatting = false;

        internal bool IntegerStyleFormatting
        {
            get { return this.m_integerStyleFormatting; }
            set { this.m_integerStyleFormatting = value; }
        }

        private bool m_postDecimalDigitGrouping = false;

        internal bool PostDecimalDigitGrouping
        {
            get { return this.m_postDecimalDigitGrouping; }
            set { this.m_postDecimalDigitGrouping = value; }
        }


        internal override string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is double)
            {
                if (formatProvider == null)
                {
                    formatProvider = this.FormatProvider;
                }
                CultureInfo culture = formatProvider as CultureInfo;
                // A culture with an empty name is the invariant culture, which maps to the SCPI
                // number format.
                if (culture != null && culture.Name.Length == 0)
                {
                    formatProvider = DecimalString.ScpiNumberFormatInfo;
                }
                if (format == null)
                {
                    format = this.DefaultFormat;
                }

                int maxLeading = 99;
                int maxTrailing = 99;
                // The letter may be followed by "lead" or "lead,trail" limits. For example, "I6,3"
                // gives maxLeading 6, maxTrailing 3 and format "I"; without limits both stay 99.
                if (format.Length > 1)
                {
                    string[] parts = format.Remove(0, 1).Split(',');
                    maxLeading = int.Parse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture);
                    if (parts.Length > 1)
                    {
                        maxTrailing = int.Parse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                    }
                    format = format.Substring(0, 1);
                }

                Precision precision;
                // When Precision and Accuracy are the same object, the quantity supplies a
                // precision specific to the display unit.
                if (this.m_quantity != null && (object)this.DataElement.Precision == (object)this.DataElement.Accuracy)
                {
                    precision = this.m_quantity.GetAccuracy(this.Unit);
                }
                else
                {
                    precision = this.DataElement.Precision;
                }
                double val = (double)arg;
                string s;
                switch (format)
                {
                    case "I":
                        // Significant digits are capped by maxLeading and fixed digits by
                        // maxTrailing.
                        precision = new Precision(Math.Min(precision.SignificantDigits, maxLeading), Math.Min(precision.FixedDigits, maxTrailing));

                        #region I

                        EnumMember unit = 
                            Unit != null ? EnumInfo.GetEnumMember(Unit, true) : null;  
                        // NaN and infinities cannot be scaled to a prefix, so they are printed as
                        // they are, followed by the unit's short form when there is a unit.
                        if (double.IsNaN(val) || double.IsInfinity(val))
                        {
                            s = val.ToString(formatProvider);
                            if (unit != null)
                            {
                                s = s + ' ' + unit[this.UI].ShortForm;
                            }
                        }
                        else if ((m_fixedPrefix != null) && (this.UI==EnumFormat.Gui))
                        {
                            // Format argument in terms of fixed SI-prefix units
                            int exp2 = -((int)(s_multipliers[(int)EnumFormat.Gui][m_fixedPrefix]));
                            // Scales the value into the fixed prefix's units through text. For
                            // example, 0.0025 with "m" gives exp2 = 3, and
                            // "0.00250000000000000000E3" parses to 2.5.
                            string str1 = val.ToString(@"F20", formatProvider);
                            str1 = str1+ "E" + exp2.ToString();
                            double fval = double.Parse(str1, formatProvider);

                            // The allowed decimals shrink by the prefix shift. With 6 fixed digits
                            // in base units and prefix "m", 3 decimals remain.
                            int digits1 = (precision.FixedDigits - exp2);
                            Precision prec1 = new Precision(precision.SignificantDigits, Math.Min(99, digits1));
                            s = FormatFixed(fval, prec1, formatProvider);
                            // A result that uses every significant digit and has no point gets a
                            // trailing '.', unless integer-style formatting is on.
                            if ((s.Length == precision.SignificantDigits) &&
                                (s.IndexOf('.') == -1) &&
                                !m_integerStyleFormatting)
                            {
                                s = s + '.';
                            }

                            s = s + ' ' + m_fixedPrefix + unit[this.UI].ShortForm;
                            
                       }
                           else
                        {
                            // The engineering path formats exponentially first, then splits the
                            // result at "E" into mantissa and exponent.
                            s = FormatExponential(val, precision, formatProvider);
                            string[] mantissaExponent = s.Split("E".ToCharArray());
                            int exponent = int.Parse(mantissaExponent[1], NumberStyles.Integer, formatProvider);
                            string x2;
                            int intoBigUnitsExp;
                            // Units that take no prefix move the whole exponent into the mantissa
                            // and get no prefix.
                            if (unit != null && unit.PrefixNotAllowed)
                            {
                                intoBigUnitsExp = exponent;
                                x2 = string.Empty;
                            }
                            else
                            {


                                // 309 is a multiple of 3, so adding it keeps the remainder mod 3
                                // but makes % and / act as floor for exponents down to -309. For
                                // example, -4 gives 305, so intoBigUnitsExp is 2 and the index is
                                // 101-103+8=6, the -6 prefix; 1.5E-4 becomes 150 µ.
                                exponent += 309;
                                intoBigUnitsExp = exponent % 3;
                                int index = (exponent / 3 - 103) + NumericUIAdapter.s_prefixes[(int)this.UI].Length / 2;
                                exponent -= 309;
                                if (index >= 0 && index < NumericUIAdapter.s_prefixes[(int)this.UI].Length && NumericUIAdapter.s_prefixes[(int)this.UI][index] != null)
                                {
                                    x2 = NumericUIAdapter.s_prefixes[(int)this.UI][index];
                                }
                                else
                                {
                                    // When no prefix covers the decade (such as 1E30, or ±21 in
                                    // SCPI), the value is reformatted as E. maxLeading-1 is passed
                                    // because case E allows maxLeading+1 significant digits.
                                    s = Format("E" + (maxLeading - 1), arg, formatProvider);
                                    if (unit != null)
                                    {
                                        s = s + ' ' + unit[this.UI].ShortForm;
                                    }
                                    return s;
                                }
                                // Fixed digits drop by the prefix exponent (exponent -
                                // intoBigUnitsExp). For -4 that is -6, so 9 base-unit decimals
                                // become 3. Significant digits are capped at 15.
                                precision = new Precision(Math.Min(precision.SignificantDigits, 15), Math.Min(precision.FixedDigits + (exponent - intoBigUnitsExp), 99));

                            }
                                // Rebuilds the value as the mantissa times 10^intoBigUnitsExp,
                                // which is 0, 1 or 2, so the number lies in the prefix's range.
                                val = double.Parse(mantissaExponent[0] + "E" + intoBigUnitsExp.ToString(), formatProvider);
                                if (this.m_postDecimalDigitGrouping)
                                {
                                    s = FormatFixedWithDecimalSpaces(val, precision, formatProvider);
                                }
                                else
                                {
                                    s = FormatFixed(val, precision, formatProvider);
                                }
                                if (s.IndexOf('.') == -1 && !m_integerStyleFormatting)
                                {
                                    s = s + '.';
                                }
                                // Padding to at least 5, or SignificantDigits+2, characters lines
                                // values up in columns.
                                s = s.PadLeft(System.Math.Max(5, precision.SignificantDigits + 2));
                                s = s + ' ' + x2;
                                if (unit != null)
                                {
                                    s = s + unit[this.UI].ShortForm;
                                }

                            }
                        break;
                        #endregion
                    case "E":
                        precision = new Precision(Math.Min(precision.SignificantDigits, maxLeading+1), Math.Min(precision.FixedDigits, maxTrailing));
                        s = FormatExponential(val, precision, formatProvider);
                        break;

                    case "F":

                        precision = new Precision(Math.Min(precision.SignificantDigits, maxTrailing), Math.Min(precision.FixedDigits, maxLeading));
                        s = FormatFixed(val, precision, formatProvider);
                        break;


                    case "G":

                        // G uses E unless the precision is a FixedAccuracy with no fixed digits;
                        // only that case uses F.
                        if (precision.FixedDigits > 0 || !(precision is FixedAccuracy))
                        {
                            goto case "E";
                        }
                        else
                        {
                            goto case "F";
                        }

                    default:
                        // Any other letter, such as one from a DefaultFormats entry, throws
                        // FormatException.
                        throw new FormatException(format);
                }
                return s;
            }
            else
            {
                return base.Format(format, arg, this.FormatProvider);
            }
        }

        private void Step(INumericStepProvider stepper, int count, SessionId sessionId)
        {
            // The next value is constrained for the session before it is assigned.
            double value = this.GetNextValue(stepper, this.DataElement.Value, count);
            this.DataElement.Value = this.DataElement.Constrain(value, sessionId);
        }

        public void Step(int count, SessionId sessionId)
        {
            if (sessionId == null)
            {
                throw new ArgumentNullException("sessionId");
            }

            this.Step(this.GetStepProvider(), count, sessionId);
        }

        public bool SteppingEnabled
        {
            // Calls GetStepProvider, so it can throw when per-unit providers exist and Unit is
            // null.
            get { return null != this.GetStepProvider(); }
        }

        public void RpgStep(int count, SessionId sessionId)
        {
            // Without an RPG provider the step throws InvalidOperationException in GetNextValue.
            this.Step(this.RpgStepProvider, count, sessionId);
        }

        public bool RpgSteppingEnabled
        {
            get { return null != this.RpgStepProvider; }
        }

        /// <summary>
        /// Formatted in the current display unit, using the default format.
        /// </summary>
        public string MaxValue { get { return this.ConvertAndFormat(null, this.DataElement.MaxValue, this.FormatProvider); } }

        public string MinValue { get { return this.ConvertAndFormat(null, this.DataElement.MinValue, this.FormatProvider); } }

        public void SetToMaxValue()
        {
            // Assigns the limit directly, without Constrain or a session.
            this.DataElement.Value = this.DataElement.MaxValue;
        }

        public void SetToMinValue()
        {
            this.DataElement.Value = this.DataElement.MinValue;
        }

        private double GetSpan()
        {
            return this.DataElement.MaxValue - this.DataElement.MinValue;
        }

        public double Percentage
        {
            get
            {
                double span = GetSpan();
                if (span == 0.0)
                {
                    // A zero span cannot be divided, so the middle (50) is reported.
                    return 50.0;
                }
                return 100.0 * (this.DataElement.Value - this.DataElement.MinValue) / span;
            }

            set
            {
                double span = GetSpan();
                // Linear mapping: with min 10 and max 20, 25 gives 12.5. A zero span always gives
                // MinValue.
                this.DataElement.Value = span * value / 100 + this.DataElement.MinValue;
            }
        }

        private INumericStepProvider GetStepProvider()
        {


            // A quantity's per-unit providers are keyed by the display unit, so each unit can step
            // differently; otherwise the element's own provider is used.
            if (m_quantity != null && m_quantity.StepProviders != null)
            {
                if (this.Unit == null)
                {
                    throw new ArgumentNullException("Unit");
                }
                return (INumericStepProvider)this.m_quantity.StepProviders[this.Unit];
            }
            else
            {
                return this.DataElement.StepProvider;
            }
        }

        #region INumericStepProvider Members

        double INumericStepProvider.GetNextValue(double currentValue, int stepCount)
        {
            // Lets the adapter act as a step provider itself, using the same unit conversion and
            // rounding as Step.
            return this.GetNextValue(this.GetStepProvider(), currentValue, stepCount);
        }

        #endregion

        /// <summary>
        /// Typed enum wrapper used for the display unit: a constant Enum, a live EnumDataElement,
        /// or null.
        /// </summary>
        class EnumReferenceOrValue : ReferenceOrValue
        {
            private EnumReferenceOrValue(object o)
                : base(o)
            {
            }

            public EnumReferenceOrValue(EnumDataElement reference)
                : this((object)reference)
            {
            }

            public EnumReferenceOrValue(Enum value)
                : this((object)value)
            {
            }

            public override ReferenceOrValue Create(object o)
            {
                return new EnumReferenceOrValue(o);
            }

            public new Enum Value
            {
                get { return (Enum)base.Value; }
                set
                {
                    // Writes through the element, which works only when the wrapper was built from
                    // an EnumDataElement; a constant leaves DataElement null.
                    this.DataElement.Value = value;
                }
            }

            public Enum ToEnum()
            {
                return this.Value;
            }

            internal new EnumDataElement DataElement
            {
                get { return (EnumDataElement)base.DataElement; }
            }
        }

        protected virtual double GetNextValue(INumericStepProvider stepper, double currentValue, int stepCount)
        {
            if (stepper == null)
            {
                throw new InvalidOperationException("Can't perform Step operation, no StepProvider currently defined.");
            }
            double value;

            if (m_quantity == null)
            {
                value = stepper.GetNextValue(currentValue, stepCount);
            }
            else
            {
                // Steps in the display unit: the value is converted out of the internal unit,
                // stepped, then converted back.
                value = m_quantity.ConvertTo(currentValue, this.Unit);
                value = stepper.GetNextValue(value, stepCount);
                value = m_quantity.ConvertFrom(value, this.Unit);
            }
            // Rounding to Accuracy keeps repeated steps from building up floating-point drift.
            value = DecimalString.Round(value, (Precision)this.DataElement.Accuracy, this.FormatProvider);
            return value;
        }
    }
}
