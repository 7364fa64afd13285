/*
 * Builds the standard SCPI command subtrees on top of the GPIB commands from the base class:
 * SYSTem:ERRor[:NEXT]?, SYSTem:VERSion?, and the QUEStionable and OPERation branches under STATus,
 * each wired through a UI action to a handler delegate. SYSTem:ERRor? dequeues the calling
 * session's next status item and renders it in English, with a verbose switch and an optional
 * leading plus sign for non-negative error numbers. ScpiStatusRegisterCommands adapts one SCPI
 * status register to those handlers and clips transition-filter writes to 15 bits.
 * AddSystemHelpCommands is separate and static, adding SYSTem:HELP:HEADers? to a tree whose
 * ScpiCommands is already set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
	internal sealed class StandardScpiCommands : StandardGpibCommands
	{
        /// <summary>
        /// Kept so SystemError can reach the status system's error queue when SYSTem:ERRor? runs.
        /// </summary>
        private ScpiTree m_scpiTree;
        /// <summary>
        /// Read once when the error query is built; the value is copied into the error parameter,
        /// so later changes through the property do not affect an already built query.
        /// </summary>
        private bool m_legacySystemErrorSendsPlusSign;
        /// <summary>
        /// Verbose by default; when false, SystemError shortens messages that carry an &lt;err&gt;
        /// marker.
        /// </summary>
        private bool m_systemErrorVerboseMode = true;

        internal StandardScpiCommands(ScpiTree tree, string firmwareLevel, bool legacySystemErrorSendsPlusSign)
			: base(tree, firmwareLevel)
		{
            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }

            m_scpiTree = tree;
            m_legacySystemErrorSendsPlusSign = legacySystemErrorSendsPlusSign;

			// SYSTem is reused when FindNode returns it, so commands added from several places
			// share one node instead of adding a second root node.
			ScpiNode systemNode = tree.FindNode("SYSTem");
			if (systemNode == null)
			{
				systemNode = tree.AddNodeToRoot(new ScpiNode("SYSTem", null));
			}

			// ERRor itself gets no command or query; only the [NEXT] child added by
			// AddSystemErrorCommands answers.
			ScpiNode errorNode = systemNode.AddChild("ERRor", null);
			AddSystemErrorCommands(errorNode);

			// The version query reports a double through a fixed-format parameter; the handler
			// supplies the value and this parameter formats it.
			DecimalNumericParameter versionQueryParameter =
                new DecimalNumericParameter(new DoubleDataElement(0.0, new FixedAccuracy(1)), "F");//format to 0.0000
			QueryUIAction systemVersionAction = new QueryUIAction(
				new SystemVersionHandler(this.SystemVersion), versionQueryParameter.DataElement, null);
			ScpiQuery systemVersionQuery = new ScpiQuery(null, systemVersionAction, versionQueryParameter);
			systemNode.AddChild("VERSion", null, systemVersionQuery);

			// Same find-or-add rule as for SYSTem.
			ScpiNode statusNode = tree.FindNode("STATus");
			if (statusNode == null)
			{
				statusNode = tree.AddNodeToRoot(new ScpiNode("STATus", null));
			}

			ScpiNode questionableNode = statusNode.AddChild("QUEStionable", null);
			// Each branch gets its own ScpiStatusRegisterCommands adapter, so QUEStionable and
			// OPERation read and write separate registers.
			AddScpiStatusRegisterCommands(questionableNode, tree.StatusSystem.QuestionableStatusRegister);

			ScpiNode operationNode = statusNode.AddChild("OPERation", null);
			AddScpiStatusRegisterCommands(operationNode, tree.StatusSystem.OperationStatusRegister);
        }

        /// <summary>
        /// The help handler is bound to scpiTree.ScpiCommands rather than to an instance passed in,
        /// so the tree's ScpiCommands must be set before this is called.
        /// </summary>
        internal static void AddSystemHelpCommands(ScpiTree scpiTree)
        {
            ScpiNode systemNode = scpiTree.FindNode("SYSTem");
            if (systemNode == null)
            {
                systemNode = scpiTree.AddNodeToRoot(new ScpiNode("SYSTem", null));
            }

           ScpiNode helpNode = systemNode.AddChild("HELP", null);
            ListParameter helpHeadersQueryParameter =
                new ListParameter(new ListDataElement(new ListValue(new char[0])));
            // Definite-block output sends the header text as one length-prefixed block, so its
            // embedded line breaks do not end the response early.
            helpHeadersQueryParameter.OutputFormat = ListResponseFormat.DefiniteBlock;
            QueryUIAction systemHelpHeadersAction = new QueryUIAction(
                new SystemHelpHeadersHandler(scpiTree.ScpiCommands.SystemHelpHeaders), helpHeadersQueryParameter.DataElement, null);
            ScpiQuery systemHelpHeadersQuery = new ScpiQuery(null, systemHelpHeadersAction, helpHeadersQueryParameter);
            helpNode.AddChild("HEADers", null, systemHelpHeadersQuery);
        }

        /// <summary>
        /// Say if legacy stray system errors send a +
        /// </summary>
        internal bool LegacySystemErrorSendsPlusSign
        {
            get
            {
                return m_legacySystemErrorSendsPlusSign;
            }
            set
            {
                m_legacySystemErrorSendsPlusSign = value;
            }
        }

        internal void AddSystemErrorCommands(ScpiNode node)
        {
            QueryUIAction systemErrorAction;
            // The error number starts from an IntDataElement of 0 and the message from an empty
            // string; the handler fills both through its out parameters.
            ErrorDecimalNumericParameter errorParameter = new ErrorDecimalNumericParameter(new IntDataElement(0), LegacySystemErrorSendsPlusSign);
            StringParameter messageParameter = new StringParameter(new StringDataElement(""));
            // No coupling method; the outputs are the number and message elements and the input is
            // the session id, in the same order as SystemError's parameters.
            systemErrorAction = new QueryUIAction(
                new SystemErrorHandler(SystemError), null, errorParameter.DataElement, messageParameter.DataElement, SessionIdDataElement.Instance);
            ScpiQuery systemErrorQuery = new ScpiQuery(null, systemErrorAction, errorParameter, messageParameter);

            // Alias [NEXT] as [:NEXT]
            node.AddChild("[NEXT]", null, systemErrorQuery);
        }

        /// <summary>
        /// One set parameter and one query parameter are shared by every command in the branch.
        /// </summary>
        internal static void AddScpiStatusRegisterCommands(ScpiNode node, ScpiStatusRegister statusRegister)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            QueryUIAction queryAction;
            CommandUIAction commandAction;
            // Writes accept 0 to 65535 while reads report 0 to 32767, the non-negative range of a
            // short; the transition setters mask larger writes down into that range.
            ScpiNumericParameter setParameter = new ScpiNumericParameter(new IntDataElement(0, 0.0, 65535.0, true));
            ScpiNumericParameter queryParameter = new ScpiNumericParameter(new IntDataElement(0, 0.0, 32767.0));
            ScpiStatusRegisterCommands registerCommands = new ScpiStatusRegisterCommands(statusRegister);

            queryAction = new QueryUIAction(
                new GetShortStatusHandler(registerCommands.GetCondition), queryParameter.DataElement, SessionIdDataElement.Instance);
            ScpiQuery conditionQuery = new ScpiQuery(null, queryAction, queryParameter);
            // CONDition and [EVENt] are query-only; ENABle, NTRansition and PTRansition each take
            // both a command and a query.
            node.AddChild("CONDition", null, conditionQuery);

            commandAction = new CommandUIAction(
                new SetStatusHandler(registerCommands.SetEventEnable), null, setParameter.DataElement, SessionIdDataElement.Instance);
            ScpiCommand enableCommand = new ScpiCommand(new ScpiParameter[] { setParameter }, commandAction);
            queryAction = new QueryUIAction(
                new GetShortStatusHandler(registerCommands.GetEventEnable), queryParameter.DataElement, SessionIdDataElement.Instance);
            ScpiQuery enableQuery = new ScpiQuery(null, queryAction, queryParameter);
            node.AddChild("ENABle", enableCommand, enableQuery);

            queryAction = new QueryUIAction(
                new GetShortStatusHandler(registerCommands.GetEventStatus), queryParameter.DataElement, SessionIdDataElement.Instance);
            ScpiQuery eventQuery = new ScpiQuery(null, queryAction, queryParameter);
            // The brackets make EVENt optional, so a query of the bare register node reads the
            // event register.
            node.AddChild("[EVENt]", null, eventQuery);

            commandAction = new CommandUIAction(
                new SetStatusHandler(registerCommands.SetNegativeTransitionFilter), null, setParameter.DataElement, SessionIdDataElement.Instance);
            ScpiCommand negativeTransitionCommand = new ScpiCommand(new ScpiParameter[] { setParameter }, commandAction);
            queryAction = new QueryUIAction(
                new GetShortStatusHandler(registerCommands.GetNegativeTransitionFilter), queryParameter.DataElement, SessionIdDataElement.Instance);
            ScpiQuery negativeTransitionQuery = new ScpiQuery(null, queryAction, queryParameter);
            node.AddChild("NTRansition", negativeTransitionCommand, negativeTransitionQuery);

            commandAction = new CommandUIAction(
                new SetStatusHandler(registerCommands.SetPositiveTransitionFilter), null, setParameter.DataElement, SessionIdDataElement.Instance);
            ScpiCommand positiveTransitionCommand = new ScpiCommand(new ScpiParameter[] { setParameter }, commandAction);
            queryAction = new QueryUIAction(
                new GetShortStatusHandler(registerCommands.GetPositiveTransitionFilter), queryParameter.DataElement, SessionIdDataElement.Instance);
            ScpiQuery positiveTransitionQuery = new ScpiQuery(null, queryAction, queryParameter);
            node.AddChild("PTRansition", positiveTransitionCommand, positiveTransitionQuery);
        }

        // Sets the errors being either verbose or non-verbose
        internal bool SystemErrorVerboseMode
        {
            get
            {
                return m_systemErrorVerboseMode;
            }
            set
            {
                m_systemErrorVerboseMode = value;
            }
        }       

		#region Static Members

        private ListValue SystemHelpHeaders()
        {
            //Put \n on the front so the results start on the next line.
            string total = "\n" + Tree.HeaderString();
            // Returns the tree's header text as a character list for the definite-block response.
            return new ListValue(total.ToCharArray());
        }

        private double SystemVersion()
        {
            // A constant value, formatted by the version parameter built in the constructor.
            return 1999;
        }

        delegate ListValue SystemHelpHeadersHandler();
        delegate double SystemVersionHandler(); 

        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification="Parser Invoke can't unpack items from a returned struct so must have multiple 'out' parameters, Developer agrees")]
		private void SystemError(out int errorNumber, out string errorMessage, SessionId sessionId)
		{
            // Dequeue removes the item, so each query consumes one entry from the calling
            // session's queue.
            StatusQueueItem queueItem = m_scpiTree.StatusSystem.ScpiErrorQueue.Dequeue(sessionId);

            //all cultures should use English so callers can get complete error message.
            string customErrorMessage = queueItem.GetCustomStatusMessage(m_englishCultureInfo);
            // Example in verbose mode: standard text "A" and custom text "B" give "A;B"; with no
            // custom text the message is just "A".
            if (customErrorMessage == null || customErrorMessage.Length == 0)
            {
                errorMessage = queueItem.GetStandardStatusMessage(m_englishCultureInfo);
            }
            else
            {
                errorMessage = queueItem.GetStandardStatusMessage(m_englishCultureInfo) + ";" + customErrorMessage;
            }
            // Shortening applies only when the message contains <err> in any letter case; it then
            // keeps the text before the first semicolon, so "A <err>;B" becomes "A <err>".
            if (!m_systemErrorVerboseMode)
            {
                int indexErr = errorMessage.ToLower().IndexOf("<err>");
                if (indexErr != -1)
                {
                    indexErr = errorMessage.IndexOf(";");
                    errorMessage = errorMessage.Substring(0, indexErr);
                }
            }
            // The enum status number is converted to its integer value for the numeric response
            // field.
            errorNumber = Convert.ToInt32(queueItem.StatusNumber);
		}

        delegate void SystemErrorHandler(out int errorNumber, out string errorMessage, SessionId sessionId);

		/// <summary>
		/// A fixed en-US culture, created once per instance and used for every message SystemError
		/// builds.
		/// </summary>
		private System.Globalization.CultureInfo m_englishCultureInfo = new System.Globalization.CultureInfo("en-US");

		/// <summary>
		/// Decimal parameter that can put an explicit plus sign before the error number.
		/// </summary>
		private class ErrorDecimalNumericParameter : DecimalNumericParameter
		{
            private bool m_legacySystemErrorSendsPlusSign;

            internal ErrorDecimalNumericParameter(DoubleDataElement dataElement, bool legacySystemErrorSendsPlusSign)
                : base(dataElement)
            {
                m_legacySystemErrorSendsPlusSign = legacySystemErrorSendsPlusSign;
            }
			
            internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
			{
                // Coddle any badly-written clients, regardless of language
                if (m_legacySystemErrorSendsPlusSign)
                {
                    object value = transaction.GetValue(this.DataElement);
                    double doubleValue = Convert.ToDouble(value);
                    // A value of 0 or 100 gets "+" written before the base output, while -113 gets
                    // no prefix and is left entirely to the base formatting.
                    if (doubleValue >= 0)
                    {
                        writer.Write("+");
                    }
                }
				base.FormatResponse(writer, transaction);
			}
		}
		#endregion

        /// <summary>
        /// Register handlers return short values or take an int to write, always with the session
        /// id last.
        /// </summary>
        private delegate short GetShortStatusHandler(SessionId sessionId);
        private delegate void SetStatusHandler(int status, SessionId sessionId);
    }

    /// <summary>
    /// Wraps one ScpiStatusRegister and adds condition and transition-filter access to the enable
    /// and event operations inherited from the base class.
    /// </summary>
    internal class ScpiStatusRegisterCommands : GpibStatusRegisterCommands
    {

        private ScpiStatusRegister m_statusRegister;

        internal ScpiStatusRegisterCommands(ScpiStatusRegister statusRegister)
            : base(statusRegister)
        {
            m_statusRegister = statusRegister;
        }

        internal short GetCondition(SessionId sessionId)
        {
            return m_statusRegister.GetConditionStatus(sessionId);
        }

        internal void SetPositiveTransitionFilter(int valueToWrite, SessionId sessionId)
        {
            // Values at or above 0x7FFF are masked to their low 15 bits so the cast to short stays
            // non-negative: 65535 becomes 32767 and 32769 becomes 1, while 0x7FFF itself is
            // unchanged.
            if (valueToWrite >= 0x7FFF)
            {
                valueToWrite &= 0x7FFF;
            }
            m_statusRegister.SetPositiveTransitionFilter((short)valueToWrite, sessionId);
        }

        internal short GetPositiveTransitionFilter(SessionId sessionId)
        {
            return m_statusRegister.GetPositiveTransitionFilter(sessionId);
        }

        internal void SetNegativeTransitionFilter(int valueToWrite, SessionId sessionId)
        {
            // Same 15-bit masking as SetPositiveTransitionFilter.
            if (valueToWrite >= 0x7FFF)
            {
                valueToWrite &= 0x7FFF;
            }
            m_statusRegister.SetNegativeTransitionFilter((short)valueToWrite, sessionId);
        }

        internal short GetNegativeTransitionFilter(SessionId sessionId)
        {
            return m_statusRegister.GetNegativeTransitionFilter(sessionId);
        }
    }
}
