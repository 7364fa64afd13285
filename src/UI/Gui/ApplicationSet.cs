using System.Collections;

namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// A named list of program names (such as "Instrument.exe") that share one front-panel
    /// behaviour, read from an ApplicationSet element.
    /// </summary>
    public class ApplicationSet {
        private string m_name;
        private ArrayList m_applications = new ArrayList();

        /// <summary>
        /// Makes an empty set with the given name.
        /// </summary>
        public ApplicationSet(string name) {
            m_name = name;
        }

        /// <summary>
        /// The name of the set, as the applicationSetName element gives it.
        /// </summary>
        public string Name {
            get { return m_name; }
        }

        /// <summary>
        /// The program names in the set, in the order they were added.
        /// </summary>
        public ICollection Applications {
            get { return ArrayList.ReadOnly(m_applications); }
        }

        /// <summary>
        /// Adds a program name to the set.
        /// </summary>
        public void AddApplication(string exeName) {
            m_applications.Add(exeName);
        }
    }
}
