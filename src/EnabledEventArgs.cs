using System;
using System.Text;
using System.Globalization;
using Agilent.Cdf.Api.UI;
using System.ComponentModel;

namespace Agilent.Cdf.Api
{
    /// <summary>
    /// An object that indicates whether input is processed or disabled.
    /// </summary>
    /// <remarks>
    /// Objects of this type are provided in event arguments for certain user interface events.
    /// Setting the Enabled property to false will have the effect of consuming the corresponding event.
    /// <para>The behavior of this object regarding default event handling (and other details) is the same as occurs for the <see cref="SwitchGroup"/> Enabled property.</para>
    /// </remarks>
    public class EnabledEventArgs : EventArgs
    {
        private bool m_enabled;
        private Api.StatusSystem.ResourceId m_custom;

        internal EnabledEventArgs(DisableGroup group)
        {
            // Starts with the group's state, enabled unless the group is disabled.
            m_enabled = !group.Disabled;
            m_custom = group.Custom;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnabledEventArgs"/> class, enabled by default.
        /// </summary>
        public EnabledEventArgs()
        {
            m_enabled = true;
            // No custom message by default; the resource id is built from a null enum.
            m_custom = new Api.StatusSystem.ResourceId((Enum)null);
        }

        /// <summary>
        /// Gets the custom error message.
        /// </summary>
        /// <value>The custom error message.</value>
        [Obsolete("Use GetCustomStatusMessage instead.  Obsoleted 3/23/2007.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string CustomErrorMessage
        {
            get { return GetCustomStatusMessage(CultureInfo.CurrentUICulture); }
        }

        /// <summary>
        /// Gets the custom error message with the current culture.
        /// </summary>
        [Obsolete("Use GetCustomStatusMessage instead.  Obsoleted 3/23/2007.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetCustomErrorMessage()
        {
            return GetCustomErrorMessage(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets the custom error message with the specified culture.
        /// </summary>
        /// <param name="cultureInfo">The culture.</param>
        [Obsolete("Use GetCustomStatusMessage instead.  Obsoleted 3/23/2007.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetCustomErrorMessage(CultureInfo cultureInfo)
        {
            return this.GetCustomStatusMessage(cultureInfo);
        }

        internal StatusSystem.ResourceId Custom
        {
            get { return m_custom; }
            set { m_custom = value; }
        }

        /// <summary>Gets the custom status message for language/locale.</summary>
        /// <param name="cultureInfo">The culture.</param>
        /// <returns>The custom status message.</returns>
        public string GetCustomStatusMessage(CultureInfo cultureInfo)
        {
            // The true flag is passed to ResourceId.GetString along with the culture.
            return this.m_custom.GetString(cultureInfo, true);
        }

        /// <summary>
        /// Configures whether the event will be processed normally or ignored.
        /// </summary>
        /// <value><c>true</c> if [processed]; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// Processing of this event can only be disabled, and is disabled by setting this property to 'False'.
        /// </remarks>
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {

                // Handlers set this to false to consume the event; once false it stays false.
                m_enabled = m_enabled && value;
            }
        }
    }

}
