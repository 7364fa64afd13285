using System;
namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// Holds information for one navigation bar button.
    /// It is used by the NavigationBar associated with a
    /// LxiContainer.
    /// </summary>
    public sealed class NavigationBarButton
    {
        private string m_functionality;
        private string m_normal;
        private string m_rollover;
        private string m_selected;
        private NavigationBarButtonType m_type;
        private NavigationBarButtonFunction m_function;
        private string m_alternate;
        private bool m_passwordProtected;

        /// <summary>
        /// Derives all three image names from one prefix, for example "home" gives "home.gif",
        /// "home-over.gif" and "home-down.gif".
        /// </summary>
        private void Initialize(
            string functionality, 
            string imagePrefix,
            string alternate, 
            NavigationBarButtonType type,
            NavigationBarButtonFunction function,
            bool passwordProtected)
        {
            m_functionality = functionality;
            m_normal = imagePrefix + ".gif";
            m_rollover = imagePrefix + "-over.gif";
            m_selected = imagePrefix + "-down.gif";
            m_alternate = alternate;
            m_type = type;
            m_function = function;
            m_passwordProtected = passwordProtected;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="functionality">The functionality of the button (Home, Identification, etc)</param>
        /// <param name="imagePrefix">the GIF image prefix used to create the normal, rollover, and other GIFs.</param>
        /// <param name="alternate">text description for browsers that do not support images</param>
        /// <param name="type">what type of link does the button represent (standard, code, manufacturer, custom)</param>
        /// <param name="function">internal lxi web pages, seperate lxi web pages, seperate web pages</param>
        /// <param name="passwordProtected">is the page controlled by a password</param>
        public NavigationBarButton(
            string functionality, 
            string imagePrefix,
            string alternate, 
            NavigationBarButtonType type,
            NavigationBarButtonFunction function,
            bool passwordProtected)
        {
            Initialize(functionality, imagePrefix, alternate, type, function, passwordProtected);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="functionality">The functionality of the button (Home, Identification, etc)</param>
        /// <param name="imagePrefix">the GIF image prefix used to create the normal, rollover, and other GIFs.</param>
        /// <param name="alternate">text description for browsers that do not support images</param>
        /// <param name="type">what type of link does the button represent (standard, code, manufacturer, custom)</param>
        /// <param name="function">internal lxi web pages, seperate lxi web pages, seperate web pages</param>
        public NavigationBarButton(
            string functionality, 
            string imagePrefix,
            string alternate, 
            NavigationBarButtonType type,
            NavigationBarButtonFunction function)
        {
            // Buttons built with this overload are not password protected until
            // PageIsPasswordProtected is set.
            Initialize(functionality, imagePrefix, alternate, type, function, false);
        }

        /// <summary>
        /// Is the page controlled by a password
        /// </summary>
        public bool PageIsPasswordProtected
        {
            get
            {
                return m_passwordProtected;
            }
            set
            {
                m_passwordProtected = value;
            }
        }

        /// <summary>
        /// The functionality of the button (Home, Identification, etc)
        /// </summary>
        public string Functionality
        {
            get
            {
                return m_functionality;
            }
        }
        /// <summary>
        /// Name of the normal image
        /// </summary>
        public string Normal
        {
            get
            {
                return m_normal;
            }
            // Overrides the name derived from the prefix; the rollover and selected names keep
            // their derived values.
            set
            {
                m_normal = value;
            }
        }
        /// <summary>
        /// Name of the rollover image
        /// </summary>
        public string Rollover
        {
            get
            {
                return m_rollover;
            }
            set
            {
                m_rollover = value;
            }
        }
        /// <summary>
        /// Name of the selected image
        /// </summary>
        public string Selected
        {
            get
            {
                return m_selected;
            }
            set
            {
                m_selected = value;
            }
        }
        /// <summary>
        /// The type of button.  indicates if this is a link for LAN/LXI, code, manufacturer, etc
        /// </summary>
        public NavigationBarButtonType Type
        {
            get
            {
                return m_type;
            }
        }
        /// <summary>
        /// The function of this link.  examples: internal lxi web pages, seperate lxi web pages, seperate web pages.
        /// </summary>
        public NavigationBarButtonFunction Function
        {
            get
            {
                return m_function;
            }
        }
        /// <summary>
        /// The text to be displayed in browsers that do not support images
        /// </summary>
        public string Alternate
        {
            get
            {
                return m_alternate;
            }
        }
    }
}
