namespace Agilent.Cdf.Api.UI.Scpi
{
    using System;
    using System.Text;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Collections;
    using System.Threading;

    using Agilent.Cdf.Api.UI;
    using Agilent.Cdf.Api.UI.UIAdapters;

    /// <summary/>
    public class ScpiParser
    {
        /// <summary>
        /// Character codes compared against PeekChar results; -1 from PeekChar means no more input
        /// in the current stream.
        /// </summary>
        private const int NL = 10;
        private const int StarChar = 42;
        private const int CommaChar = 44;
        private const int ColonChar = 58;
        private const int SemicolonChar = 59;
        private const int QuestionMarkChar = 63;
        private const string SemicolonString = ";";
        /// <summary>
        /// Classes stored in validheaderChar: 0 is not a header character, 1 may continue but not
        /// start a word, 2 (letters) may start a word.
        /// </summary>
        private const int INVALID = 0;
        private const int NUMBER = 1;

        private ScpiTree m_tree;
        private bool m_scpiTreeChanged;
        private int[] validheaderChar;
        private EventHandler<SessionIdEventArgs> messageProcessedHandlerEx;
        private EventHandler<SessionIdEventArgs> messageProcessedHandler;
        /// <summary>
        /// Placeholder context used when a tree change removes the node at the current path, so
        /// later lookups still have a non-null start node.
        /// </summary>
        private ScpiNode m_dummyNode = new ScpiNode();

        private class TestDecorator : ScpiStream.Decorator
        {
            public TestDecorator(ScpiStream stream) : 
                base(stream)
            {
            }
        }

        /// <summary/>
        public ScpiParser(ScpiTree tree)
        {
            m_tree = tree;
            // Only raises a flag; ParseMessageUnit re-resolves the context node before its next
            // lookup so a stale node reference is not used.
            m_tree.TreeChangedEventHandler += new EventHandler(ScpiTreeChanged);
        }

        /// <summary/>
        public ScpiTree Tree
        {
            get => m_tree;
        }

        /// <summary>
        /// Built lazily on first use by ParseHeader. Letters map to 2, digits and underscore to 1,
        /// every other byte stays 0.
        /// </summary>
        private void InitValidHeaderChar()
        {
            validheaderChar = new int[256];
            validheaderChar[97] = 2;
            validheaderChar[65] = 2;
            validheaderChar[98] = 2;
            validheaderChar[66] = 2;
            validheaderChar[99] = 2;
            validheaderChar[67] = 2;
            validheaderChar[100] = 2;
            validheaderChar[68] = 2;
            validheaderChar[101] = 2;
            validheaderChar[69] = 2;
            validheaderChar[102] = 2;
            validheaderChar[70] = 2;
            validheaderChar[103] = 2;
            validheaderChar[71] = 2;
            validheaderChar[104] = 2;
            validheaderChar[72] = 2;
            validheaderChar[105] = 2;
            validheaderChar[73] = 2;
            validheaderChar[106] = 2;
            validheaderChar[74] = 2;
            validheaderChar[107] = 2;
            validheaderChar[75] = 2;
            validheaderChar[108] = 2;
            validheaderChar[76] = 2;
            validheaderChar[109] = 2;
            validheaderChar[77] = 2;
            validheaderChar[110] = 2;
            validheaderChar[78] = 2;
            validheaderChar[111] = 2;
            validheaderChar[79] = 2;
            validheaderChar[112] = 2;
            validheaderChar[80] = 2;
            validheaderChar[113] = 2;
            validheaderChar[81] = 2;
            validheaderChar[114] = 2;
            validheaderChar[82] = 2;
            validheaderChar[115] = 2;
            validheaderChar[83] = 2;
            validheaderChar[116] = 2;
            validheaderChar[84] = 2;
            validheaderChar[117] = 2;
            validheaderChar[85] = 2;
            validheaderChar[118] = 2;
            validheaderChar[86] = 2;
            validheaderChar[119] = 2;
            validheaderChar[87] = 2;
            validheaderChar[120] = 2;
            validheaderChar[88] = 2;
            validheaderChar[121] = 2;
            validheaderChar[89] = 2;
            validheaderChar[122] = 2;
            validheaderChar[90] = 2;
            validheaderChar[48] = 1;
            validheaderChar[49] = 1;
            validheaderChar[50] = 1;
            validheaderChar[51] = 1;
            validheaderChar[52] = 1;
            validheaderChar[53] = 1;
            validheaderChar[54] = 1;
            validheaderChar[55] = 1;
            validheaderChar[56] = 1;
            validheaderChar[57] = 1;
            validheaderChar[95] = 1;
        }

        /// <summary>
        /// Reads a header such as ":SOUR:FREQ" or "*RST" and returns it uppercased, including any
        /// leading '*' or ':' and inner colons. Returns an empty string when the input is at end or
        /// newline. Stops at the first non-header character, leaving it (for example '?' or a
        /// space) for the caller.
        /// </summary>
        private string ParseHeader(ScpiReader reader)
        {
            StringBuilder buf = new StringBuilder();

            //If there is nothing then just exit, this
            //is a valid case of terminator only. (i.e. set node with just the separator(;)
            int currentChar = reader.PeekChar();
            if ((currentChar == -1) || (currentChar == NL))
            {
                return String.Empty;
            }

            //this can only happen the first time, '*' then ':',
            //i.e. together they make a root node.
            if ((currentChar == StarChar) || (currentChar == ColonChar))
            {
                reader.ReadChar();
                buf.Append((char) currentChar);
            }

            int maybeSuffix;
            do
            {
                // jit the table first time through instead of check-
                // ing for null table  every char 
                if (validheaderChar == null)
                {
                    InitValidHeaderChar();
                }

                // Note: bytes between a-z and A-Z are flagged as 2's in 
                // the validheaderChar array above. These are the only
                // chars that are allowed to start a header identifier.

                // Read in the 'words' first so this look can have one simple fail test. A
                // 'word' can have any number of letters but can only start with a capital or
                // lower case letter. A 'word' should never be empty.
                int wordLen = 0;  // length for a potential SCPI header if is <=12.
                while(true)
                {
                    int word = reader.PeekChar();
                    // Guards the table index against -1 and 0. Values above 255 would overflow the
                    // 256-entry table, so the reader is assumed to yield bytes.
                    int flag  = word <= 0 ? INVALID : validheaderChar[word];
                    if (flag == INVALID)
                    {
						// No more chars left in input pipe
						if (wordLen == 0)
						{
							throw new InstrumentException(ScpiStatusNumber.InvalidCharacter);
						}
						else
						{
							break;
						}
                    }

                    // There can't be a number as the first node.
                    if ((wordLen == 0) && (flag == NUMBER))
                    {
                        throw new InstrumentException(
                            ScpiStatusNumber.InvalidCharacter);
                    }

                    // things become confused if the header is too long
                    if (wordLen > 11)
                    {
                        throw new InstrumentException(
                            ScpiStatusNumber.ProgramMnemonicTooLong,
                            ScpiCustomStrings.MaximumHeaderSizeExceeded);
                    }
                    reader.ReadChar();
                    buf.Append(Char.ToUpper((char)word));
                    wordLen++;
                }

                //The next character needs to be a ':'
                maybeSuffix = reader.PeekChar();
                
                // Only a colon continues the loop; any other character ends the header and is left
                // unread.
                if (maybeSuffix == ColonChar)
                {
                    reader.ReadChar();
                    buf.Append((char) maybeSuffix);
                }
            } while (maybeSuffix == ColonChar);

            return buf.ToString();
        }

        /// <summary>
        /// Positions the reader after the separator of the current message unit. Returns true only
        /// when the stream has no more data; endOfProgramMessage is set for both end of data and
        /// newline. With errorReported set, leftover characters are skipped silently so a second
        /// error is not published for the same unit.
        /// </summary>
        private static bool FlushToNextMessageUnit(ScpiReader reader,
                                                   bool errorReported,
                                                   ref bool endOfProgramMessage)
        {
            if (!errorReported)
            {
                //Starting with a fresh program message unit, eat
                //white spaces.
                reader.EatWhite();

                //If we got this far and there remains data until the end of
                //the program message unit, then something is wrong...
                if (FindNextPmus(reader) > 0)
                {
                    reader.SessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.InvalidSeparator);
                }
            }
            else
            {
                //Finally, position the reader at the end of the current
                //program message unit.
                FindNextPmus(reader);
            }

            bool reachedEnd = false;

            //The peek could have returned -1.
            int curChar = reader.PeekChar();
            switch (curChar)
            {
                //We found the messages end...
                case -1:
                    reachedEnd = true; 
                    endOfProgramMessage = true;
                    break;
                //We found the program messages end...
                case NL:
                    reader.ReadChar();
                    endOfProgramMessage = true;
                    break;
                default:
                    // A semicolon is consumed here so the next unit starts after it.
                    reader.Read();
                    break;
            }
            
            return reachedEnd;
        }

        /// <summary>
        /// Consumes characters up to, but not including, the next newline, semicolon or end of
        /// data, and returns how many were skipped. Zero means the reader already sits at a
        /// separator.
        /// </summary>
        private static int FindNextPmus(ScpiReader reader)
        {
            int curChar;

            int reportedUnexpectedChars = 0;

            reader.ResetProgramMessageUnitPosition();

            //Find the end of the first program message unit, and if we find something
            //different than new line or end of the interface message at the end
            //of the program message unit, report an invalid separator error.
            for (curChar = reader.PeekChar(); (curChar != NL) && (curChar != SemicolonChar) && (curChar != -1); curChar = reader.PeekChar())
            {
                reader.ResetProgramMessageUnitPosition();
                reader.Read();
                reportedUnexpectedChars++;
            }

            return reportedUnexpectedChars;
        }

        internal void ScpiTreeChanged(object sender, EventArgs eventArgs)
        {
            m_scpiTreeChanged = true;
        }

        /// <summary>
        /// Parses and runs one program message unit. contextNode and contextPath carry the
        /// compound-command path between units. transientCache carries numeric suffixes forward.
        /// wasQuery controls the ';' placed between replies, and finalResponse blocks further
        /// queries after an indefinite-length reply.
        /// </summary>
        private void ParseMessageUnit(ScpiReader reader,
                                      ScpiWriter writer,
                                      ref ScpiNode contextNode,
                                      StringBuilder contextPath,
                                      IDictionary transientCache,
                                      ref bool wasQuery,
                                      ref bool finalResponse)
        {
            ScpiNode parseNode;

            // Saved before FindNode so the context can be restored to the state FindNode computes
            // for this header once parsing succeeds; on an exception the context is left
            // untouched.
            ScpiNode oldContextNode = contextNode;

            reader.EatWhite();
            string headerString = ParseHeader(reader);

            //Nothing was parsed...
            if (headerString.Length == 0)
            {
                // Empty units such as ";;" or a lone newline are legal and do nothing.
                return;
            }

            //Test for tree changes here in case commands add or remove
            //nodes on the fly.
            if (m_scpiTreeChanged)
            {
                if (contextPath.Length == 0)
                {
                    contextNode = m_tree.Root;
                }
                else
                {
                    contextNode = m_tree.FindNode(contextPath.ToString());
                    if (contextNode == null)
                    {
                        contextNode = m_dummyNode;
                        contextPath.Length = 0;
                    }
                }

                m_scpiTreeChanged = false;
            }

            bool absolute;
			String searchPath = headerString;
			// A leading ':' resets the context to the root, so ":A:B;C" resolves C relative to A
			// while "A:B;:C" resolves C from the root.
			bool rooted = searchPath.StartsWith(":");

			// find start node
			if (rooted)
			{
				searchPath = searchPath.Substring(1);
				contextNode = m_tree.Root;
				contextPath.Length=0;
				// after this, anything else is the path.
			}
			// special case for the common syntax *someCommand.
			absolute = searchPath.StartsWith("*");
			if (absolute)
			{
				// flag sanity check.
				if (rooted)
				{
					throw new InstrumentException(
						ScpiStatusNumber.CommandHeaderError,
						ScpiCustomStrings.IllegalCommand,
					new Object[] { headerString }
						);
				}
			}
 

            bool query;
            IDictionary suffixes = new ListDictionary();
            EnabledEventArgs commandParserEnabledEventArgs = new EnabledEventArgs();
            EnabledEventArgs queryParserEnabledEventArgs = new EnabledEventArgs();

            // Held for the whole lookup, parse and execute, so tree changes from other threads
            // cannot interleave with a running command.
            m_tree.ScpiTreeLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                try
                {
                    //Find the tree node for this command's path...
                    // Common commands start with the list of root nodes,
                    // instead of the current context node.
                    if (absolute)
                    {
                        parseNode = m_tree.FindNode(searchPath, m_tree.Root, ref oldContextNode, contextPath, suffixes, commandParserEnabledEventArgs, queryParserEnabledEventArgs);
                    }
                    else
                    {
                        parseNode = m_tree.FindNode(searchPath, contextNode, ref oldContextNode, contextPath, suffixes, commandParserEnabledEventArgs, queryParserEnabledEventArgs);
                    }
                }
                catch(OverflowException)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.HeaderSuffixOutOfRange
                        );
                }

                //Take care of the case where a command or query matches more
                //than one branch on the command tree with different numeric
                //suffix conditions.
                if (parseNode != null)
                {
                    // Descends through default children until a node with a function is reached;
                    // the enable state of each default step is folded into the event args.
                    while (!parseNode.HasFunction)
                    {
                        parseNode = parseNode.FindDefaultChild(suffixes);
                        if (parseNode == null)
                            break;
                        parseNode.FindCommandDisabler(suffixes).IsEnabled(commandParserEnabledEventArgs);
                        parseNode.FindQueryDisabler(suffixes).IsEnabled(queryParserEnabledEventArgs);
                    }
                }

                // Numeric suffixes seen in earlier message units are carried
                // over unless this header specified them itself.
                foreach (DictionaryEntry de in transientCache)
                {
                    if (!suffixes.Contains(de.Key))
                    {
                        suffixes.Add(de.Key, de.Value);
                    }
                }
                //Clear the transient cache up for the next set of messages
                transientCache.Clear();
                        
                // Go though all suffixes that we read and check against DataElementSuffix constraints      
                foreach (Object key in suffixes.Keys)
                {
                    NumericSuffixDataElement suffix = key as NumericSuffixDataElement;
                    if( suffix != null )
                    {
                        int value = (int)suffixes[key];
                        // Checks the suffix against its data element, reporting on the caller's
                        // session; only checked suffixes are cached for the following units.
                        suffix.Constrain(value, reader.SessionId);
                        // Remember the checked suffixes for the next message unit.
                        transientCache.Add(key, suffixes[key]);
                    }                        
                }

                //Test to see if the command matched a valid path on the tree
                if (parseNode == null)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.UndefinedHeader,
                        ScpiCustomStrings.UndefinedHeader,
                        new Object[] {searchPath});
                }

                //Test to see if the commmand path is ambiguous.
                if (parseNode.FindDefaultChild() != null)
                {
                    throw new InvalidOperationException(
                        "Invalid tree setup: ambiguous behavior for node " +
                        parseNode.ToString());
                }

                //See if this is a query header.
                query = false;
                int lookAhead = reader.PeekChar();
                if (lookAhead == QuestionMarkChar)
                {
                    reader.ReadChar();
                    query = true;
                }

                //An error condition is found if a command node is queried.
                //It's not an error if a query node isn't gueried...
                if (query && parseNode.CommandIsQuery)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.CommandHeaderError,
                        ScpiCustomStrings.CommandIsQuery,
                        new Object[] { parseNode });
                }

                if (!query && parseNode.CommandIsQuery)
                {
                    query = true;
                }

                if (query && !parseNode.AcceptQuery)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.CommandHeaderError,
                        ScpiCustomStrings.IllegalQuery,
                        new Object[] {searchPath});
                }

                if (!query && !parseNode.AcceptCommand)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.CommandHeaderError,
                        ScpiCustomStrings.IllegalCommand,
                        new Object[] {searchPath});
                }

                //See if we're supposed to be getting new data, and there's
                //unretrieved data from a previous query.
                if (query)
                {
                    // Once an indefinite-length reply has been written, any further query in the
                    // same program message is an error.
                    if (finalResponse)
                    {
                        throw new InstrumentException(
                            ScpiStatusNumber.QueryUnterminatedAfterIndefiniteResponse);
                    }
                }

                //See if there's a conflict for this query...
                if (!queryParserEnabledEventArgs.Enabled)
                {
                    if (query)
                    {
                        //Can't query this feature now, need to close some settings
                        //first...
                        throw new InstrumentException(
                            ScpiStatusNumber.SettingsConflict,
                            ScpiCustomStrings.AsIs,
                            new Object[]{
                                            queryParserEnabledEventArgs.GetCustomStatusMessage(
                                                                                            Scpi.CultureInfo)});
                    }
                }

                //See if there's a conflict for this command...
                if (!commandParserEnabledEventArgs.Enabled && !query)
                {
                    //Can't set this feature now, need to close some settings
                    //first...
                    throw new InstrumentException(
                        ScpiStatusNumber.SettingsConflict,
                        ScpiCustomStrings.AsIs,
                        new Object[] {
                            commandParserEnabledEventArgs.GetCustomStatusMessage(
                                                                    Scpi.CultureInfo)});
                }

                //Deal with suffixed versions of queries and commands...
                UIAction action;
                DataElement[] responseDataElements = null;
                // The suffixed query or command is kept for this unit alone, since other sessions
                // parse on the same node.
                ScpiQuery scpiQuery = parseNode.Query;
                ScpiCommand scpiCommand = parseNode.Command;
                if (query || parseNode.CommandIsQuery)
                {

                    if (null == parseNode.NumericSuffixes)
                        action = parseNode.Query.Action;
                    else
                    {
                        int[] suffixIndexes = new int[parseNode.NumericSuffixes.Length];
                        for (int i = 0; i < parseNode.NumericSuffixes.Length; i++)
                            suffixIndexes[i] = (int) suffixes[parseNode.NumericSuffixes[i]] - 1;
                        scpiQuery = (ScpiQuery) parseNode.IndexedQueries.GetValue(suffixIndexes);
                        action = scpiQuery.Action;
                    }
                    responseDataElements = scpiQuery.ResponseDataElements;
                }
                else
                {
                    if (null == parseNode.NumericSuffixes)
                        action = parseNode.Command.Action;
                    else
                    {
                        int[] suffixIndexes = new int[parseNode.NumericSuffixes.Length];
                        for (int i = 0; i < parseNode.NumericSuffixes.Length; i++)
                            suffixIndexes[i] = (int) suffixes[parseNode.NumericSuffixes[i]] - 1;
                        scpiCommand = (ScpiCommand) parseNode.IndexedCommands.GetValue(suffixIndexes);
                        action = scpiCommand.Action;
                    }
                }

                UITransaction parseTransaction;
                CommandUIAction commandAction = action as CommandUIAction;

                if (commandAction == null)
                    parseTransaction = (action as QueryUIAction).StartTransaction(reader.SessionId, responseDataElements);
                else
                    parseTransaction = commandAction.StartTransaction(reader.SessionId);

                using (UITransaction transaction = parseTransaction)
                {
                    // Suffix values are added only when the transaction has no value yet, so
                    // values already present are not overwritten.
                    foreach (DataElement dataElement in suffixes.Keys)
                    {
                        if (null == transaction.GetValue(dataElement))
                        {
                            transaction.AddValue(dataElement, suffixes[dataElement]);
                            NumericSuffixDataElement nSDataElement = dataElement as NumericSuffixDataElement;
                            if (null != nSDataElement && null == transaction.GetValue(nSDataElement.InternalValue))
                            {
                                transaction.AddValue(nSDataElement.InternalValue, suffixes[dataElement]);
                            }
                        }
                    }

                    //Parse the command or query
                    parseNode.Parse(reader, transaction, query, scpiQuery, scpiCommand);

                    //Detect the end of a message unit from here on, further
                    //data should have generated an error by now!
                    reader.EatWhite();

                    int byteRead = reader.PeekChar();
                    switch (byteRead)
                    {
                        case NL:
                            //New line detected
                            break;
                        case SemicolonChar:
                            //Command ended with terminator
                            break;
                        case -1:
                            //EOS
                            break;
                        default:
                            // A stray comma means an extra parameter was given; anything else is a
                            // plain syntax error.
                            if (byteRead == CommaChar)
                            {
                                throw new InstrumentException(
                                    ScpiStatusNumber.ParameterNotAllowed);
                            }
                            else
                            {
                                throw new InstrumentException(
                                    ScpiStatusNumber.SyntaxError);
                            }
                    }

                    //Time to execute, go back to the path context if a
                    //message was read before.
                    if (!absolute)
                    {
                        contextNode = oldContextNode;
                    }
                    OnMessageProcessing(new SessionIdEventArgs(reader.SessionId));
					// inefficent if we only need to run commandAction.Execute(), but we can't sperate them unless we 
					// unleash UIAdpater repack.
					parseNode.Execute(transaction);

                    //Did the command read data from the host, or produce data
                    //for the host?
                    if (query)
                    {
                        //Use a formatter...
                        if (wasQuery)
                        {
                            writer.Write(SemicolonString);
                        }

                        parseNode.Format(writer, transaction, scpiQuery);

                        wasQuery = true;
                        if (writer.FinalResponse)
                        {
                            finalResponse = true;
                        }
                    }
                }
            }
            finally
            {
                m_tree.ScpiTreeLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Asks the stream why it ended and raises the flags for a device clear, an interrupted or
        /// an unterminated query; each path that reaches a terminator asks.
        /// </summary>
        private static ScpiStream.EosReasons QueryEosReason(ScpiStream stream, ref bool deviceClear,
                                                            ref bool queryInterrupted, ref bool queryUnterminated)
        {
            ScpiStream.EosReasons reason = stream.WhyEos();
            if ((reason & ScpiStream.EosReasons.DeviceClear) != 0)
                deviceClear = true;
            if ((reason & ScpiStream.EosReasons.QueryInterrupted) != 0)
                queryInterrupted = true;
            if ((reason & ScpiStream.EosReasons.QueryUnterminated) != 0)
                queryUnterminated = true;
            return reason;
        }

        private void DeadlockedHandler(object sender, EventArgs e)
        {
            ScpiStream stream = sender as ScpiStream;
            SessionId sessionId = stream.SessionId;
            sessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.QueryDeadlocked);
        }

        /// <summary>
        /// Loops over message units until the stream reports end of data that ResetEos does not
        /// clear. Errors for a unit are published and the reader skips to the next unit instead of
        /// aborting the loop. Handlers attached here are detached only on a normal exit; a rethrown
        /// exception leaves them attached.
        /// </summary>
        internal void ParseMessages(ScpiStream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            bool terminatorReached = false;
            bool newLineReceived = false;
            bool endOfBlock = false;
            bool finalResponse = false;
            bool verifyAnyCharacter = false;

            ScpiStream.EosReasons eosReason = ScpiStream.EosReasons.None;
            bool deviceClear = false;
            bool queryInterrupted = false;
            bool queryUnterminated = false;

            InstrumentException ie = null;
            ActionAbortedException aae = null;

            EventHandler<SessionIdEventArgs> deadlockHandler = new EventHandler<SessionIdEventArgs>( DeadlockedHandler );
            stream.Deadlocked += deadlockHandler;

            EventHandler<SessionIdEventArgs> deviceClearHandler = new EventHandler<SessionIdEventArgs>(Tree.StatusSystem.DeviceClearHandler);
            stream.DeviceClearInitiated += deviceClearHandler;

            ScpiReader reader = new ScpiReader(stream);
            ScpiWriter writer = new ScpiWriter(stream);
            // A debugger places its error markers by what this reader holds unparsed.
            ScpiDebugger.ScpiDebuggerStream debuggerStream = stream as ScpiDebugger.ScpiDebuggerStream;
            if (debuggerStream != null)
            {
                debuggerStream.Reader = reader;
            }

            ScpiNode contextNode = m_tree.Root;
            StringBuilder contextPath = new StringBuilder();

            //This cache is a ListDictionary and not an 
            //Hashtable because it will always be a very small
            //set where ListDictionary is faster.
            IDictionary transientCache = new ListDictionary();

            do
            {
                try
                {
                    ie = null;
                    ParseMessageUnit(reader, writer, ref contextNode, contextPath,
                        transientCache, ref newLineReceived, ref finalResponse);

                    // Runs only after a successful parse; on an exception the catch path below
                    // flushes with errorReported set.
                    terminatorReached = FlushToNextMessageUnit(reader, false, ref endOfBlock);
                    if (terminatorReached)
                        eosReason = QueryEosReason(stream, ref deviceClear, ref queryInterrupted, ref queryUnterminated);
                }
                catch(InstrumentException e)
                {
                    ie = e;
                }
                catch(ActionAbortedException e)
                {
                    aae = e;
                }
                catch(TargetInvocationException e)
                {
                    // Commands executed through reflection wrap their exceptions in
                    // TargetInvocationException; these are unwrapped so they are reported like
                    // direct throws. Any other exception is rethrown unchanged.
                    ie = e.InnerException as InstrumentException;
                    aae = e.InnerException as ActionAbortedException;

                    if ((ie == null) && (aae == null))
                    {
                        throw;
                    }
                }
                if (ie != null)
                {
                    stream.SessionId.Publish(ie);
                    terminatorReached = FlushToNextMessageUnit(reader, true, ref endOfBlock);
                    if (terminatorReached)
                        eosReason = QueryEosReason(stream, ref deviceClear, ref queryInterrupted, ref queryUnterminated);
                    ie = null;
                }
                else if (aae != null)
                {
                    terminatorReached = FlushToNextMessageUnit(reader, true, ref endOfBlock);
                    if (terminatorReached)
                        eosReason = QueryEosReason(stream, ref deviceClear, ref queryInterrupted, ref queryUnterminated);
                    aae = null;
                }
                // Called once per unit, whether it succeeded or failed.
                stream.ProgramMessageUnitParsed();

                //We need to parse "end of stream" occurrences before we parse
                //an "end of message", since if we were reading off an
                //amorpheous data stream, there wouldn't be an "end of message"
                //to parse, and we need to know when to stop parsing...
                if (queryInterrupted)
                {
                    stream.SessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.QueryInterrupted);
                    queryInterrupted = false;
                    stream.ErrorProcessingComplete();
                    verifyAnyCharacter = true;
                }
                else if (queryUnterminated)
                {
                    stream.SessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.QueryUnterminated);
                    queryUnterminated = false;
                    stream.ErrorProcessingComplete();
                    verifyAnyCharacter = true;
                }
                else if (endOfBlock)
                {
                    // The context is reset to the root at the end of the message anyway, so a
                    // pending tree change needs no re-resolve.
                    m_scpiTreeChanged = false;
                    if (stream.EomParsePosition > 0)
                    {
                        ScpiStatusNumber msgStatusNumber = stream.EndOfMessageParsed();
                        switch(msgStatusNumber)
                        {
                            case ScpiStatusNumber.QueryDeadlocked:
                                break;
                            case ScpiStatusNumber.NoError:
                                break;
                            default:
                                stream.SessionId.Publish(
                                    StatusSeverity.Error, msgStatusNumber);
                                stream.ErrorProcessingComplete();
                                break;
                        }

                        //Return a new line if there were queries and no errors!
                        if (newLineReceived && !deviceClear && !queryUnterminated
                            && !queryInterrupted && (msgStatusNumber == ScpiStatusNumber.NoError))
                           
                        {
                            stream.WriteNewLineEnd();
                        }
                        OnMessageProcessed(new SessionIdEventArgs(stream.SessionId));
                    }
                    verifyAnyCharacter = true;
                }

                if (deviceClear)
                {
                    // Signal that device clear processing is complete
                    stream.OnDeviceClearCompleting(new SessionIdEventArgs(stream.SessionId));
                    deviceClear = false;
                    verifyAnyCharacter = true;
                    stream.ErrorProcessingComplete();
                }

                // ResetEos returning true means the stream has more data to read, so the loop
                // continues.
                if (terminatorReached && stream.ResetEos(eosReason))
                {
                    terminatorReached = false;
                }

                // Resets all per-message state at a program message boundary, so suffixes, context
                // and the reply separator do not leak into the next message.
                if (verifyAnyCharacter)
                {
                    transientCache.Clear();
                    newLineReceived = false;
                    endOfBlock = false;
                    finalResponse = false;
                    verifyAnyCharacter = false;

                    contextNode = m_tree.Root;
                    contextPath.Length = 0;
                }
            } while (!terminatorReached);
            stream.Deadlocked -= deadlockHandler;
            stream.DeviceClearInitiated -= deviceClearHandler;
        }


        /// <summary>
        /// Event is fired just before a command is processed
        /// when called through <see cref="ParseMessages"/>
        /// </summary>
        /// <remarks>
        /// Implemented as a non-inlined method in order to do 
        /// threadsafe event syncronisation.
        /// </remarks>
        public event EventHandler<SessionIdEventArgs> MessageProcessing
        {
            // Synchronized on this instance so concurrent subscribe and unsubscribe calls do not
            // lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add 
            {
                messageProcessedHandlerEx += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove 
            {
                messageProcessedHandlerEx -= value;
            }
        }

        /// <summary/>
        private void OnMessageProcessing(SessionIdEventArgs e)
        {
            // Raised on the parsing thread while the tree reader lock is held.
            if (messageProcessedHandlerEx != null)
            {
                messageProcessedHandlerEx(this, e);
            }
        }

        /// <summary>
        /// Event is fired after a message has been processed 
        /// when called through <see cref="ParseMessages"/>
        /// </summary>
        /// <remarks>
        /// Implemented as a non-inlined method in order to do 
        /// threadsafe event syncronisation.
        /// </remarks>
        public event EventHandler<SessionIdEventArgs> MessageProcessed
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add 
            {
                messageProcessedHandler += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove 
            {
                messageProcessedHandler -= value;
            }

        }

        /// <summary/>
        private void OnMessageProcessed(SessionIdEventArgs e)
        {
            if (messageProcessedHandler != null)
            {
                messageProcessedHandler(this, e);
            }
        }
        // End event handlers 
    }
}
