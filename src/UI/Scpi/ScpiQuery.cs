using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// The query side of a <see cref="ScpiNode"/>: the parameters the query reads, the action that
    /// answers it and the parameters that format the answer.
    /// </summary>
    public class ScpiQuery
    {
        private ScpiParameter[] m_queryParameters;
        private ScpiParameter[] m_responseParameters;
        private UIAction m_action;

        /// <summary>
        /// Creates a query.
        /// </summary>
        /// <param name="queryParameters">The parameters read after the '?', or null for none.</param>
        /// <param name="action">The action that produces the response values.</param>
        /// <param name="responseParameters">The parameters that write the response, in order.</param>
        public ScpiQuery(ScpiParameter[] queryParameters, QueryUIAction action, params ScpiParameter[] responseParameters)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            m_queryParameters = queryParameters == null ? new ScpiParameter[0] : queryParameters;
            m_responseParameters = responseParameters == null ? new ScpiParameter[0] : responseParameters;
            m_action = action;
        }

        /// <summary>
        /// The action that answers the query.
        /// </summary>
        public UIAction Action
        {
            get { return m_action; }
        }

        /// <summary>
        /// The data element of each response parameter, in order.
        /// </summary>
        public DataElement[] ResponseDataElements
        {
            get
            {
                DataElement[] elements = new DataElement[m_responseParameters.Length];
                for (int i = 0; i < elements.Length; i++)
                {
                    elements[i] = m_responseParameters[i].DataElement;
                }
                return elements;
            }
        }

        internal void ParseParameters(ScpiReader reader, UITransaction transaction)
        {
            ScpiCommand.ParseParameters(m_queryParameters, reader, transaction);
        }

        /// <summary>
        /// Writes each response parameter with ',' between them.
        /// </summary>
        internal void FormatResponses(ScpiWriter writer, UITransaction transaction)
        {
            for (int i = 0; i < m_responseParameters.Length; i++)
            {
                if (i > 0)
                {
                    writer.Write(',');
                }
                m_responseParameters[i].FormatResponse(writer, transaction);
            }
        }
    }
}
