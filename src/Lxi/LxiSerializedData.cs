namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The LXI settings kept in secure storage beside the network settings: the LAN configuration
    /// password and the device description.
    /// </summary>
    public class LxiSerializedData
    {
        private string m_password;
        private string m_description;

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        public LxiSerializedData()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="password">The LAN configuration password</param>
        /// <param name="description">The device description</param>
        public LxiSerializedData(string password, string description)
        {
            m_password = password;
            m_description = description;
        }

        /// <summary>
        /// The LAN configuration password
        /// </summary>
        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        /// <summary>
        /// The device description
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
    }
}
