using System.Windows.Forms;
using Agilent.Cdf.Api.UI.UIAdapters;

using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.Gui;





namespace Agilent.Cdf.Api.UI.Gui
{
    /// This only exists in order to narrow the compatibility break between 3.5 and 4.0 caused by switching import.
    /// The StatusSystem property will still throw exceptions if its been lost, so that people can fix their
    /// broken or unavailable GUIs, rather than our just breaking silently.
    public sealed class GuiSessionId : SessionId.Concrete
    {
        /// Creates a GUI session id that uses the status system passed in.
        public GuiSessionId(string name, StatusSystem statusSystem) : 
            base(name, SessionType.Gui, statusSystem)
        {
        }

        /// <summary>
        /// Hides the base property. It returns null when the status system is not a
        /// GuiStatusSystem.
        /// </summary>
        internal new GuiStatusSystem StatusSystem
        {
            get { return base.StatusSystem as GuiStatusSystem; }
            set { base.StatusSystem = value; }
        }
    }
}
