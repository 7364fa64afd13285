namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// The session of one SCPI connection; it leads back to the stream of that connection.
    /// </summary>
    public class ScpiSessionId : SessionId.Concrete, IInternalScpiSessionId
    {
        private ScpiStream m_scpiStream;

        internal ScpiSessionId(string name, StatusSystem statusSystem, ScpiStream stream)
            : base(name, SessionType.Scpi, statusSystem)
        {
            m_scpiStream = stream;
        }

        /// <summary>
        /// The stream of this session.
        /// </summary>
        public ScpiStream ScpiStream
        {
            get { return m_scpiStream; }
        }

        ScpiStream IInternalScpiSessionId.ScpiStream
        {
            get { return m_scpiStream; }
            set { m_scpiStream = value; }
        }
    }
}
