namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// One key of the front panel as the XML configuration describes it: its place in the key
    /// matrix, its label and form, and what it sends, given by the derived class.
    /// </summary>
    public abstract class AgilentFrontPanelKey {
        private KeyType m_keyType;
        private int m_row;
        private int m_column;
        private bool m_emitBootKeyIfBooting;
        private string m_buttonLabel;
        private string m_buttonForm;

        /// <summary>
        /// Makes a key of the given kind.
        /// </summary>
        protected AgilentFrontPanelKey(KeyType keyType) {
            m_keyType = keyType;
        }

        /// <summary>
        /// The row of the key in the key matrix.
        /// </summary>
        public int Row {
            get { return m_row; }
            set { m_row = value; }
        }

        /// <summary>
        /// The column of the key in the key matrix.
        /// </summary>
        public int Column {
            get { return m_column; }
            set { m_column = value; }
        }

        /// <summary>
        /// Whether the key sends the boot key while the host boots.
        /// </summary>
        public bool EmitBootKeyIfBooting {
            get { return m_emitBootKeyIfBooting; }
            set { m_emitBootKeyIfBooting = value; }
        }

        /// <summary>
        /// The text on the key.
        /// </summary>
        public string ButtonLabel {
            get { return m_buttonLabel; }
            set { m_buttonLabel = value; }
        }

        /// <summary>
        /// The shape of the key.
        /// </summary>
        public string ButtonForm {
            get { return m_buttonForm; }
            set { m_buttonForm = value; }
        }

        /// <summary>
        /// True for a key that sends a HID keyboard usage.
        /// </summary>
        public bool IsQwertyKey {
            get { return m_keyType == KeyType.Qwerty; }
        }

        /// <summary>
        /// True for a key that sends a row/column DataIO report.
        /// </summary>
        public bool IsRowColumnKey {
            get { return m_keyType == KeyType.RowColumn; }
        }

        /// <summary>
        /// True for a key that sends a volume code.
        /// </summary>
        public bool IsVolumeKey {
            get { return m_keyType == KeyType.Volume; }
        }

        /// <summary>
        /// True for a key that sends a unique code.
        /// </summary>
        public bool IsUniqueKey {
            get { return m_keyType == KeyType.Unique; }
        }
    }
}
