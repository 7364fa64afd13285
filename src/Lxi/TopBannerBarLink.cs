using System;
namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// Definition of a top banner bar link
    /// </summary>
    /// <remarks>
    /// Any NetworkScanForFieldInstrument on the network can be added to 
    /// a Lan instrument so that means a user does not have to know the
    /// list of instruments.
    /// </remarks>
    public sealed class TopBannerBarLink
    {
        private string m_description;
        private Uri    m_link;

        /// <summary>
        /// Construct a TopBannerLink
        /// </summary>
        /// <param name="description">Friendly name displayed for user.</param>
        /// <param name="link">Link to the web page to be accessed.</param>
        public TopBannerBarLink(string description, Uri link)
        {
            m_description = description;
            // Both values are stored as given, so a null description or link is kept.
            m_link = link;
        }

        /// <summary>
        /// Text displayed for a user
        /// </summary>
        public string Description
        {
            get
            {
                return m_description;
            }
        }

        /// <summary>
        /// The URL to the web page
        /// </summary>
        public Uri Link
        {
            get
            {
                return m_link;
            }
        }
    }
}
