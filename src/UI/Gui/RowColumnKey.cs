using System.Collections;

namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// A key that the panel reports over DataIO by its row and column. The host may map it to a
    /// keystroke for each application set.
    /// </summary>
    public class RowColumnKey : AgilentFrontPanelKey {
        private bool m_isMapped;
        private ArrayList m_mappings = new ArrayList();

        /// <summary>
        /// Makes a row/column key with no mappings.
        /// </summary>
        public RowColumnKey() : base(KeyType.RowColumn) {
        }

        /// <summary>
        /// Whether the host maps the key to keystrokes.
        /// </summary>
        public bool IsMapped {
            get { return m_isMapped; }
            set { m_isMapped = value; }
        }

        /// <summary>
        /// Adds the keystroke the key stands for in the programs of an application set, kept as an
        /// object[] of application set, virtual modifier, virtual keycode and scan code.
        /// </summary>
        public void AddMapping(int virtualModifier, byte virtualKeycode, byte scanCode, string applicationSet) {
            m_mappings.Add(new object[] { applicationSet, virtualModifier, virtualKeycode, scanCode });
        }
    }
}
