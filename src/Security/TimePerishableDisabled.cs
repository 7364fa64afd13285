using System;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// The time-perishable-licences-disabled flag as the Crypto stream stores it. Only a stored
    /// "1" or "true" reads as disabled; empty or any other text reads as not disabled.
    /// </summary>
    internal class TimePerishableDisabled
    {
        private bool m_value;

        internal TimePerishableDisabled(string storedValue)
        {
            string text = (storedValue == null) ? "" : storedValue.Trim();
            m_value = (text == "1") || (String.Compare(text, "true", StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>True when the stored text says time-perishable licences are disabled.</summary>
        internal bool Value
        {
            get { return m_value; }
        }
    }
}
