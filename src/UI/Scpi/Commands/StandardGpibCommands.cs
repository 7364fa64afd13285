/*
 * Registers the IEEE 488.2 common commands on the root of a ScpiTree and supplies their handlers.
 * The constructor builds all the standard nodes at once. Each ScpiNode pairs an optional
 * ScpiCommand and ScpiQuery, and their UI actions wrap private handler delegates. Most handlers
 * forward to the tree's StatusSystem with the caller's session id. *OPT and *PSC are added only by
 * separate calls. Options can be changed only after AddOptionIdentificationQuery has run on the
 * same instance, and *RST works only once ResetAction holds a non-empty action.
 */
namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
    using System;
    using System.Text;
    using Agilent.Cdf.Api.UI.Scpi;
    using Agilent.Cdf.Api.Security;
    using Agilent.Cdf.Api.UI.UIAdapters;
    using System.Collections.Generic;


internal class StandardGpibCommands
    {
        private ScpiTree m_tree;
        /// <summary>
        /// Used as the last comma-separated field of the *IDN? reply.
        /// </summary>
        private string m_firmwareLevel;

        /// <summary>
        /// Guarded by locking the list itself, because options can be added or removed while *OPT?
        /// reads them.
        /// </summary>
        private List<string> m_optionIdList;
        /// <summary>
        /// Set only by AddOptionIdentificationQuery; AddOption, RemoveOption and
        /// OptionsToStringArray throw InvalidOperationException until it is true.
        /// </summary>
        private bool m_supportsOptions;

        private CommandUIAction m_resetAction;
        /// <summary>
        /// Static, so one setting applies to every instance's *IDN? reply.
        /// </summary>
        private static bool m_isGlider;

        internal StandardGpibCommands(ScpiTree tree, string firmwareLevel)
        {
            if (firmwareLevel == null)
                throw new ArgumentNullException("firmwareLevel");

            if (tree == null)
                throw new ArgumentNullException("tree");

            m_tree = tree;
            m_firmwareLevel = firmwareLevel;

            m_optionIdList = new List<string>();

            QueryUIAction queryAction;
            CommandUIAction commandAction;
            // The *ESR and *ESE handlers work on the status system's standard event status
            // register through this wrapper.
            GpibStatusRegisterCommands commands = new GpibStatusRegisterCommands(m_tree.StatusSystem.StandardEventStatusRegister);
            // param1 differs from param2 only by the trailing true argument. param1 carries the
            // arguments of *ESE and *SRE and the *OPC? reply; param2 carries the other status
            // query replies. Both objects are shared by several nodes.
            DecimalNumericParameter param1 = new DecimalNumericParameter(new IntDataElement(0, 0, 255, true));
            DecimalNumericParameter param2 = new DecimalNumericParameter(new IntDataElement(0, 0, 255));

            // SessionIdDataElement.Instance supplies the session id that each status handler
            // receives alongside its value.
            queryAction = new QueryUIAction(new GetShortStatusHandler(commands.GetEventStatus), param2.DataElement, SessionIdDataElement.Instance);
            ScpiQuery esrquery = new ScpiQuery(null, queryAction, param2);
            tree.AddNodeToRoot(new ScpiNode("*ESR", null, esrquery));

            commandAction = new CommandUIAction(new SetStatusHandler(commands.SetEventEnable), null, param1.DataElement, SessionIdDataElement.Instance);
            ScpiCommand escCommand = new ScpiCommand(param1, commandAction);
            queryAction = new QueryUIAction(new GetShortStatusHandler(commands.GetEventEnable), param2.DataElement, SessionIdDataElement.Instance);
            ScpiQuery escquery = new ScpiQuery(null, queryAction, param2);
            tree.AddNodeToRoot(new ScpiNode("*ESE", escCommand, escquery));

            // *STB has only a query; its byte comes from the status system's GPIB status byte.
            queryAction = new QueryUIAction(new GetByteStatusHandler(this.GetStatusByte), param2.DataElement, SessionIdDataElement.Instance);
            ScpiQuery stbquery = new ScpiQuery(null, queryAction, param2);
            tree.AddNodeToRoot(new ScpiNode("*STB", null, stbquery));

            commandAction = new CommandUIAction(new SetStatusHandler(this.SetServiceRequestEnable), null, param1.DataElement, SessionIdDataElement.Instance);
            ScpiCommand sreCommand = new ScpiCommand(param1, commandAction);
            queryAction = new QueryUIAction(new GetByteStatusHandler(this.GetServiceRequestEnable), param2.DataElement, SessionIdDataElement.Instance);
            ScpiQuery sreQuery = new ScpiQuery(null, queryAction, param2);
            tree.AddNodeToRoot(new ScpiNode("*SRE", sreCommand, sreQuery));

            // Add *CLS, *RST, and *OPC
            commandAction = new CommandUIAction(new VoidSessionIdHandler(this.ClearStatus), null, SessionIdDataElement.Instance);
            // A null parameter means *CLS takes no arguments; the same pattern is used for *RST,
            // *OPC and *WAI.
            ScpiCommand clsCommand = new ScpiCommand(null, commandAction);
            tree.AddNodeToRoot(new ScpiNode("*CLS", clsCommand, null));

            commandAction = new CommandUIAction(new VoidSessionIdHandler(this.ResetDevice), null, SessionIdDataElement.Instance);
            ScpiCommand rstCommand = new ScpiCommand(null, commandAction);
            tree.AddNodeToRoot(new ScpiNode("*RST", rstCommand, null));

            commandAction = new CommandUIAction(new VoidSessionIdHandler(this.OperationCompleteCommand), null, SessionIdDataElement.Instance);
            ScpiCommand opc = new ScpiCommand(null, commandAction);
            // The *OPC? reply is produced only after the handler's wait returns, so the client
            // receives 1 once pending operations are done.
            queryAction = new QueryUIAction(new OperationCompleteQueryHandler(this.OperationCompleteQuery), param1.DataElement, SessionIdDataElement.Instance);
            ScpiQuery opcQuery = new ScpiQuery(null, queryAction, param1);
            tree.AddNodeToRoot(new ScpiNode("*OPC", opc, opcQuery));

            commandAction = new CommandUIAction(new VoidSessionIdHandler(this.WaitToContinue), null, SessionIdDataElement.Instance);
            ScpiCommand wai = new ScpiCommand(null, commandAction);
            tree.AddNodeToRoot(new ScpiNode("*WAI", wai, null));

            // Normally, reset and OPC should be the last clauses of their
            // respective compound commands. We'll allow them to be used 
            // in the middle of a command, but this might not match the 
            // behavior of all instruments.

            // Add the identification query (*IDN?)
            ArbitraryAsciiResponse response = new ArbitraryAsciiResponse(new StringDataElement(""));
            // The *IDN? handler takes no session, so no session element is passed.
            queryAction = new QueryUIAction(new StringVoidHandler(this.IdentificationQuery), response.DataElement, null);
            ScpiQuery idnCommand = new ScpiQuery(null, queryAction, response);
            tree.AddNodeToRoot(new ScpiNode("*IDN",(ScpiCommand) null, idnCommand));

        }

        /// <summary>
        /// Enables option tracking on this instance and registers *OPT. The query's handler is
        /// taken from scpiTree.ScpiCommands, so options must be added to that same instance to
        /// appear in the reply.
        /// </summary>
        internal void AddOptionIdentificationQuery(ScpiTree scpiTree)
        {
            m_supportsOptions = true;
            ArbitraryAsciiResponse response = new ArbitraryAsciiResponse(new StringDataElement(""));
            QueryUIAction queryAction = new QueryUIAction(new StringVoidHandler(scpiTree.ScpiCommands.OptionIdentificationQuery), response.DataElement, null);
            ScpiQuery optCommand = new ScpiQuery(null, queryAction, response);
            scpiTree.AddNodeToRoot(new ScpiNode("*OPT",(ScpiCommand) null, optCommand));
        }

        /// <summary>
        /// Static, because both the *PSC command and its query bind to scpiTree.ScpiCommands.
        /// Neither passes a session id, because the flag is a single value on the status system.
        /// </summary>
        internal static void AddPowerOnStatusClearNode(ScpiTree scpiTree)
        {

            BoolParameter param1 = new BoolParameter(new BooleanDataElement(false));
            CommandUIAction action = new CommandUIAction(new PowerOnStatusClearFlagCommandHandler(scpiTree.ScpiCommands.PowerOnStatusClearFlagCommand),
                null, param1.DataElement);
            ScpiCommand command = new ScpiCommand(param1, action);

            BoolParameter param2 = new BoolParameter(new BooleanDataElement(false));
            QueryUIAction queryaction = new QueryUIAction(new PowerOnStatusClearFlagQueryHandler(scpiTree.ScpiCommands.PowerOnStatusClearFlagQuery),
                param2.DataElement, null);
            ScpiQuery query = new ScpiQuery(null, queryaction, param2);
            
            scpiTree.AddNodeToRoot(new ScpiNode("*PSC", command, query));
        }

        internal ScpiTree Tree
        {
            get
            {
                return m_tree;
            }
        }

        /// <summary>
        /// Run as the last step of *RST. A null or Empty value makes *RST throw.
        /// </summary>
        internal CommandUIAction ResetAction
        {
            get
            {
                return m_resetAction;
            }
            set
            {
                m_resetAction = value;
            }
        }

        private delegate void VoidSessionIdHandler(SessionId sessionId);
        /// <summary>
        /// Resets the current directory and drops operation-complete tracking to idle before
        /// checking ResetAction. Those two steps therefore take effect even when *RST then throws
        /// NotImplementedException.
        /// </summary>
        private void ResetDevice(SessionId sessionId)
        {
            MassMemoryCommands.ResetCurrentDirectory();
            m_tree.StatusSystem.GotoOperationCompleteIdleState(sessionId, false);
            // There are cases where we do not need to include a reset action, this is used
            if (ResetAction == null || ResetAction == CommandUIAction.Empty)
                throw new NotImplementedException("*RST has not been implemented on this instrument");
            ResetAction.Execute(sessionId);
        }

        /// <summary>
        /// Clears the status data and then returns operation-complete tracking to idle, so a
        /// pending *OPC does not survive *CLS.
        /// </summary>
        private void ClearStatus(SessionId sessionId)
        {
            m_tree.StatusSystem.ClearStatus(sessionId);
            m_tree.StatusSystem.GotoOperationCompleteIdleState(sessionId, false);
        }

        private delegate void PowerOnStatusClearFlagCommandHandler(bool valueToWrite);
        private void PowerOnStatusClearFlagCommand(bool valueToWrite)
        {
            m_tree.StatusSystem.PowerOnStatusClearFlag = valueToWrite;
        }

        private delegate bool PowerOnStatusClearFlagQueryHandler();
        private bool PowerOnStatusClearFlagQuery()
        {
            return m_tree.StatusSystem.PowerOnStatusClearFlag;
        }

        private delegate byte GetByteStatusHandler(SessionId sessionId);
        private byte GetStatusByte(SessionId sessionId)
        {
            return m_tree.StatusSystem.GpibStatusByte.GetStatusByte(sessionId);
        }

        private delegate void SetStatusHandler(int status, SessionId sessionId);
        /// <summary>
        /// The byte cast keeps only the low 8 bits; for example, 300 becomes 44.
        /// </summary>
        private void SetServiceRequestEnable(int valueToWrite, SessionId sessionId)
        {
            m_tree.StatusSystem.GpibStatusByte.SetServiceRequestEnable((byte)valueToWrite, sessionId);
        }

        private byte GetServiceRequestEnable(SessionId sessionId)
        {
            return m_tree.StatusSystem.GpibStatusByte.GetServiceRequestEnable(sessionId);
        }

        /// <summary>
        /// Puts the session in the operation-complete active state; completion is then reported
        /// through the status system.
        /// </summary>
        private void OperationCompleteCommand(SessionId sessionId)
        {
            m_tree.StatusSystem.GotoOperationCompleteActiveState(sessionId);
        }

        private delegate int OperationCompleteQueryHandler(SessionId sessionId);
        /// <summary>
        /// Blocks the query until every operation in the session has completed, then returns the
        /// fixed value 1.
        /// </summary>
        private int OperationCompleteQuery(SessionId sessionId)
        {
            // Because this is being done from the query, it will block until all operations are complete
            // this causes the query to return only when all operations are complete.
            m_tree.StatusSystem.WaitForAllOperationsToComplete(sessionId);
            return 1;
        }


        /// <summary>
        /// Same wait as *OPC? but with no reply, so later commands run only after pending
        /// operations finish.
        /// </summary>
        private void WaitToContinue(SessionId sessionId)
        {
            m_tree.StatusSystem.WaitForAllOperationsToComplete(sessionId);
        }

        /// <summary>
        /// A response-only parameter that writes a string value verbatim. It rejects every first
        /// character and throws if asked to parse.
        /// </summary>
        internal class ArbitraryAsciiResponse : ScpiParameter
        {
            internal static ArbitraryAsciiResponse CreateInstance(StringDataElement dataElement)
            {
                return new ArbitraryAsciiResponse(dataElement);
            }

            public ArbitraryAsciiResponse(StringDataElement dataElement)
                : base(dataElement)
            {
            }

            /// <summary>
            /// Hides the base property so callers get the StringDataElement without casting.
            /// </summary>
            public new StringDataElement DataElement
            {
                get
                {
                    return (StringDataElement)base.DataElement;
                }
            }

            internal override bool IsValidFirstChar(char firstCharacter)
            {
                // This can not be parsed
                return false;
            }

            internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
            {
                // Because this can not be parsed
                throw new NotSupportedException("ArbitraryAsciiResponse cannot be used for parsing");
            }

            internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
            {
                if (transaction == null)
                    throw new ArgumentNullException("transaction");

                if (writer == null)
                    throw new ArgumentNullException("writer");

                // Writes the transaction's current value for this element as text and marks the
                // response as final.
                writer.Write(transaction.GetValue(this.DataElement).ToString());
                writer.FinalResponse = true;
            }
        }

        internal static bool IsGlider
        {
            get { return m_isGlider; }
            set { m_isGlider = value; }
        }

        private delegate string StringVoidHandler();
        /// <summary>
        /// With IsGlider set, returns a fixed string. Otherwise it joins the manufacturer, model
        /// number, serial number and firmware level with commas, formatted with Scpi.CultureInfo.
        /// </summary>
        private string IdentificationQuery()
        {
            if (m_isGlider)
            {
                return "AGILENT TECHNOLOGIES, SCPI Regression Test";
            }
            
            return string.Format(Scpi.CultureInfo, "Agilent Technologies,{0},{1},{2}", SecureStorage.ModelNumber, SecureStorage.SerialNumber, m_firmwareLevel);
        }

        internal void AddOption(string optionToAdd)
        {
            if (!m_supportsOptions)
                throw new InvalidOperationException("Cannot call AddOption unless options are enabled. Call scpiTree.AddOptionIdentificationNode() to enable options.");

            lock (m_optionIdList)
            {
                // Duplicates are kept, so the same option can appear twice in the *OPT? reply.
                m_optionIdList.Add(optionToAdd);
            }
        }

        internal void RemoveOption(string optionToRemove)
        {
            if (!m_supportsOptions)
                throw new InvalidOperationException("Cannot call RemoveOption unless options are enabled. Call scpiTree.AddOptionIdentificationNode() to enable options.");
            
            lock (m_optionIdList)
            {
                // List.Remove drops only the first matching entry and does nothing when there is
                // no match.
                m_optionIdList.Remove(optionToRemove);
            }
        }
        
        /// <summary>
        /// Copies the list under the lock, so the caller can join a stable snapshot without holding
        /// the lock.
        /// </summary>
        private string[] OptionsToStringArray()
        {
            if (!m_supportsOptions)
                throw new InvalidOperationException("Cannot call OptionsToStringArray unless options are enabled");

            string[] optionSet;
            lock (m_optionIdList)
            {
                optionSet = new string[m_optionIdList.Count]; 
                m_optionIdList.CopyTo(optionSet, 0);
            }

            return optionSet;
        }

        /// <summary>
        /// Joins the option snapshot with commas, for example "A,B" for two entries. It returns "0"
        /// when no options are present, and throws if options were never enabled.
        /// </summary>
        private string OptionIdentificationQuery()
        {
            string optionId = "0";
            StringBuilder optionIdString = new StringBuilder();
            string[] optionSet = OptionsToStringArray();

            if ((optionSet != null) && optionSet.Length > 0)
            {
                optionIdString.Append(optionSet[0]);
                for (int i = 1; i < optionSet.Length; i++)
                {
                    optionIdString.Append(",");
                    optionIdString.Append(optionSet[i]);
                }

                optionId = optionIdString.ToString();
            }

            return optionId;
        }

        // Event Status Register
        private delegate short GetShortStatusHandler(SessionId sessionId);
    }
}
