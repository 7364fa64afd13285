using System;

namespace Agilent.Cdf.Api.UI {
    /// <summary>
    /// An attribute class for associating data with enum values.
    /// </summary>
    /// <remarks>
    /// This class is from the portable subset of the data access model and may
    /// only be used within an implementation of IInstrument,
    /// IPrivateInstrument, an indirect implementation of IInstrument or of
    /// IPrivateInstrument, or from an CA1000 macro.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public abstract class EnumNameAttribute : Attribute {
        private string m_shortForm;
        private string m_longForm;

        /// <summary>
        /// Creates an instance of the EnumNameAttribute.
        /// </summary>
        /// <param name="shortForm">SCPI short form</param>
        /// <param name="longForm">Unit string.</param>
        protected EnumNameAttribute(string shortForm, string longForm) {
            // Null is not checked, so either form may be null and readers must allow for that.
            m_shortForm = shortForm;
            m_longForm = longForm;

        }

        /// <summary>
        /// Gets the short version of a command.
        /// </summary>
        public string ShortForm {
            get { return m_shortForm; }
        }

        /// <summary>
        /// Gets the suffix text for the enum.
        /// </summary>
        public string LongForm {
            get { return m_longForm; }
        }
    }
}
