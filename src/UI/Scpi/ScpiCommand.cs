using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// The command side of a <see cref="ScpiNode"/>: the parameters the command reads, in order,
    /// and the action that runs with their values.
    /// </summary>
    public class ScpiCommand
    {
        private const int NL = 10;
        private const int CommaChar = 44;
        private const int SemicolonChar = 59;

        private ScpiParameter[] m_parameters;
        private UIAction m_action;

        /// <summary>
        /// Creates a command with one parameter, or none when <paramref name="parameter"/> is null.
        /// </summary>
        public ScpiCommand(ScpiParameter parameter, CommandUIAction action)
            : this(parameter == null ? null : new ScpiParameter[] { parameter }, action)
        {
        }

        /// <summary>
        /// Creates a command whose parameters are parsed in the order given.
        /// </summary>
        public ScpiCommand(ScpiParameter[] parameters, UIAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            m_parameters = parameters == null ? new ScpiParameter[0] : parameters;
            m_action = action;
        }

        /// <summary>
        /// The action run with the parsed values.
        /// </summary>
        public UIAction Action
        {
            get { return m_action; }
        }

        internal void ParseParameters(ScpiReader reader, UITransaction transaction)
        {
            ParseParameters(m_parameters, reader, transaction);
        }

        /// <summary>
        /// Parses the parameters in order with ',' between them and white space allowed around it.
        /// An absent optional parameter fills in its own default; an absent required one is a
        /// missing parameter. The reader is left on the first character after the last parameter.
        /// </summary>
        internal static void ParseParameters(ScpiParameter[] parameters, ScpiReader reader, UITransaction transaction)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                ScpiParameter parameter = parameters[i];
                reader.EatWhite();
                int c = reader.PeekChar();
                bool atEnd = (c == -1 || c == NL || c == SemicolonChar);
                if (i > 0 && !atEnd)
                {
                    if (c != CommaChar)
                    {
                        throw new InstrumentException(ScpiStatusNumber.InvalidSeparator);
                    }
                    reader.Read();
                    reader.EatWhite();
                    c = reader.PeekChar();
                    atEnd = (c == -1 || c == NL || c == SemicolonChar);
                }
                if (atEnd && !parameter.IsOptional)
                {
                    throw new InstrumentException(ScpiStatusNumber.MissingParameter);
                }
                parameter.ParseParameter(reader, transaction);
            }
        }
    }
}
