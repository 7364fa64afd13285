namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// Stores the description for a single IVI 3.14 Section 10.9 - SoftwareModuleDescription node.
    /// </summary>
    public class IviSoftwareModuleDescription
    {
        private string m_name;
        private string m_comment;

        /// <summary>
        /// Constructor for an IviSoftwareModuleDescription with only the name set.
        /// </summary>
        /// <param name="name">The name of the software module</param>
        public IviSoftwareModuleDescription(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Constructor for an IviSoftwareModuleDescription with both the name and comment set.
        /// </summary>
        /// <param name="name">The name of the software module</param>
        /// <param name="comment">The specific comment to be associated with this software module.</param>
        public IviSoftwareModuleDescription(string name, string comment)
        {
            this.Name = name;
            this.Comment = comment;
        }

        /// <summary>
        /// The name of the software module
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }

            // Assigning an equal value leaves the field unchanged; null is accepted.
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                }
            }
        }

        /// <summary>
        /// The specific comment to be associated with this software module.
        /// </summary>
        public string Comment
        {
            get
            {
                return m_comment;
            }

            set
            {
                if (m_comment != value) 
                {
                    m_comment = value;
                }
            }
        }
    }
}
