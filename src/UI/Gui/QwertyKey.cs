namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// A key that the panel sends to the host as a HID keyboard usage: a modifier byte and a
    /// keycode.
    /// </summary>
    public class QwertyKey : AgilentFrontPanelKey {
        private int m_hidModifier;
        private int m_hidKeyCode;

        /// <summary>
        /// Makes a keyboard key with no modifier and keycode 0.
        /// </summary>
        public QwertyKey() : base(KeyType.Qwerty) {
        }

        /// <summary>
        /// The HID modifier bits (see ModifierByte).
        /// </summary>
        public int HidModifier {
            get { return m_hidModifier; }
            set { m_hidModifier = value; }
        }

        /// <summary>
        /// The HID keyboard usage code.
        /// </summary>
        public int HidKeyCode {
            get { return m_hidKeyCode; }
            set { m_hidKeyCode = value; }
        }
    }
}
