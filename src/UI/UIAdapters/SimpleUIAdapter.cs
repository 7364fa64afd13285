/*
 * Base for adapters that move one DataElement's value between text and a transaction cache.
 * ReadValue parses from a CdfReader into the transaction's dictionary, keyed by the element.
 * WriteValue reads the staged value back from the transaction and writes it in the default format.
 * Format falls back to the adapter's default format and provider when given null, and uses
 * IFormattable when the value supports it. The constants name the SCPI and on-screen name styles
 * that subclasses accept as format codes.
 */
using System;
using System.Collections;
using System.IO;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Adapts user input, in various formats, to a format that can be used to update a DataElement.
    /// </summary>
    abstract class SimpleUIAdapter : UIAdapter
    {
        /// <summary>SCPI long form, upper case.</summary>
        internal const string LongFormat = "L";
        /// <summary>SCPI short form, upper case.</summary>
        internal const string ShortFormat = "S";
        /// <summary>Short name on the screen.</summary>
        internal const string GuiShortFormat = "GS";
        /// <summary>Long name on the screen, in place of a short one.</summary>
        internal const string GuiLShortFormat = "GLS";
        /// <summary>Long name on the screen.</summary>
        internal const string GuiLongFormat = "G";

        private IFormatProvider m_formatProvider;
        private string m_defaultFormat;

        internal abstract void ReadValue(CdfReader reader, IDictionary cache);
        public abstract void WriteValue(BinaryWriter writer, object cachedValue, string formatString);
        public abstract void WriteValue(BinaryWriter writer, object cachedValue);

        protected SimpleUIAdapter(DataElement dataElement, string defaultFormat, IFormatProvider formatProvider)
            : base(dataElement)
        {
            // A provider is required because Format and the subclasses use it whenever a caller
            // passes none.
            if (formatProvider == null)
            {
                throw new System.ArgumentNullException("formatProvider");
            }

            if (defaultFormat == null)
            {
                // A null format becomes "G", so DefaultFormat here is never null.
                this.m_defaultFormat = "G";
            }
            else
            {
                this.m_defaultFormat = defaultFormat;
            }
            this.m_formatProvider = formatProvider;
        }

        /// <exclude />
        public virtual string DefaultFormat { get { return this.m_defaultFormat; } }

        /// <exclude />
        public IFormatProvider FormatProvider { get { return this.m_formatProvider; } }

        public bool IsValidFirstChar(Char ch)
        {
            // Relies on the element implementing IParseable; otherwise the cast throws
            // InvalidCastException.
            return ((IParseable)this.DataElement).IsValidFirstChar(ch);
        }

        public void ReadValue(CdfReader reader, UITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            // Only the transaction's dictionary is passed on, so subclasses stage values without
            // seeing the transaction.
            this.ReadValue(reader, transaction.Dictionary);
        }

        public void WriteValue(BinaryWriter writer, UITransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            // Writes whatever the transaction currently holds for this element, using the
            // adapter's default format.
            object value = transaction.GetValue(this.DataElement);
            this.WriteValue(writer, value, this.DefaultFormat);
        }

        internal virtual string Format(string defaultFormat, object arg, IFormatProvider defaultFormatProvider)
        {
            if (defaultFormat == null)
            {
                defaultFormat = this.DefaultFormat;
            }
            if (defaultFormatProvider == null)
            {
                defaultFormatProvider = this.FormatProvider;
            }

            string result = "";

            IFormattable formattable = arg as IFormattable;
            if (formattable != null)
            {
                result = formattable.ToString(defaultFormat, defaultFormatProvider);
            }
            else
            {
                // Values that are not IFormattable ignore the format and provider; a null arg
                // reaches ToString and throws NullReferenceException.
                result = arg.ToString();
            }

            return result;
        }

        internal virtual string ConvertAndFormat(string defaultFormat, object arg, IFormatProvider defaultFormatProvider)
        {
            // Subclasses override this to convert units before formatting; here it only formats.
            return this.Format(defaultFormat, arg, defaultFormatProvider);
        }

        protected void AddToCache(IDictionary cache, object value)
        {
            // IDictionary.Add rejects a key that is already present, so each element can be staged
            // only once per cache.
            cache.Add(this.DataElement, value);
        }
    }
}
