using System;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.Scpi.Commands;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    using System.Collections;
	using System.ComponentModel;
    using System.Text;
    using System.Threading;
    using System.Collections.Generic;
        
	/// Each node in the ScpiTree consists of a mnemonic, a command, and a query. 
	/// The mnemonic identifies an SCPI keyword. The command is the code to
	/// execute if a non-query command is sent to the SCPI keyword, and parameters
	/// follow. The query is the code to execute if a query is sent to the SCPI 
	/// keyword.  The node may also represent a path point. The root node and a
	/// default node are examples of nodes that represent path points.
    /// 
    /// @since Agilent VISA Library 4.0
    public class ScpiNode
    {
        /// <summary>
        /// Pushes the tree reference down to every descendant, so after this call the whole subtree
        /// takes its lock from that tree. A null tree sends the descendants back to their own
        /// per-node locks.
        /// </summary>
        internal void SetTree( ScpiTree tree )
        {
            m_scpiTree = tree;
            if (m_children.Count == 0)
            {
                return;
            }
            foreach (ScpiNode child in m_children)
            {
                child.SetTree(tree);
            }
        }
        ScpiNodeCollection m_children;
        ScpiNode m_parent;
        Hashtable m_childrenHashtable;
        ScpiQuery m_query;
        ScpiCommand m_command;
        bool m_default;
        bool m_customerVisible;
        bool m_numericSuffixCustomerVisible;
        NumericSuffixDataElement m_numericSuffix;
        bool m_commandIsQuery;
        string m_groupName;
        ReaderWriterLock m_nodeLock;

        /// <summary>
        /// Nodes attached to a tree all share the tree's one lock, so a lock taken on any node
        /// guards the whole tree. A detached node lazily makes a private lock instead, and that
        /// lock stops being used once the node joins a tree.
        /// </summary>
        ReaderWriterLock MyLock
        {
            get
            {
                if (m_scpiTree != null)
                    return m_scpiTree.ScpiTreeLock;
                if (m_nodeLock == null)
                {
                    m_nodeLock = new ReaderWriterLock();
                }
                return m_nodeLock;
            }
        }

        ScpiTree m_scpiTree;

        internal ScpiNode()
            : this("ROOT", (ScpiCommand) null, (ScpiQuery)null)
        {
        }

        List<string> m_mnemonics = new List<string>();

        DisableGroupMember m_commandDisabler = new DisableGroupMember();
        DisableGroupMember m_queryDisabler = new DisableGroupMember();

        public ScpiNode( string mnemonic, ScpiCommand command, ScpiQuery query)
        {
            Init( mnemonic, command, query );
        }

        internal Array IndexedCommands
        {
            get
            {
                return m_indexedCommands;
            }
        }
        internal Array IndexedQueries
        {
            get
            {
                return m_indexedQueries;
            }
        }
        internal NumericSuffixDataElement[] NumericSuffixes
        {
            get
            {
                return m_numericSuffixes;
            }
        }
        public Array IndexedCommandDisablers
        {
            get
            {
                return m_indexedCommandDisablers;
            }
        }
        public Array IndexedQueryDisablers
        {
            get
            {
                return m_indexedQueryDisablers;
            }
        }

        Array m_indexedCommands;
        Array m_indexedQueries;
        NumericSuffixDataElement[] m_numericSuffixes;
        Array m_indexedCommandDisablers;
        Array m_indexedQueryDisablers;
        /// <summary>
        /// Builds a node whose commands, queries and disablers are picked per numeric suffix. Each
        /// array must have one dimension per suffix, and dimension i must be at least
        /// suffixes[i].MaxValue long. Null arrays are allowed and skipped.
        /// </summary>
        public ScpiNode(string mnemonic, Array scpiCommands, Array scpiQueries, Array commandDisablers, Array queryDisablers, NumericSuffixDataElement[] suffixes)
        {
            if (mnemonic == null)
            {
                throw new System.ArgumentNullException("mnemonic");
            }
            if (suffixes == null)
            {
                throw new System.ArgumentNullException("suffixes");
            }
            if (suffixes.Length == 0)
            {
                throw new System.ArgumentException("suffixes is of length zero");
            }
            // An all-zero index vector, which picks the element used for suffix value 1 in every
            // dimension. That element becomes the plain Command and Query of the node.
            int[] newDims = new int[suffixes.Length];
            ValidateArrayParameter<ScpiCommand>(scpiCommands, suffixes, "scpiCommands");
            ValidateArrayParameter<ScpiQuery>(scpiQueries, suffixes, "scpiQueries");
            ValidateArrayParameter<DisableGroupMember>(commandDisablers, suffixes, "commandDisablers");
            ValidateArrayParameter<DisableGroupMember>(queryDisablers, suffixes, "queryDisablers");
            ScpiCommand c = null;
            if (scpiCommands != null)
            {
                c = (ScpiCommand)scpiCommands.GetValue(newDims);
            }
            ScpiQuery q = null;
            if (scpiQueries != null)
            {
                q = (ScpiQuery)scpiQueries.GetValue(newDims);
            }
            Init(mnemonic, c, q);
            m_indexedCommands = scpiCommands; m_indexedQueries = scpiQueries;
            m_numericSuffixes = suffixes;
            m_indexedCommandDisablers = commandDisablers;
            m_indexedQueryDisablers = queryDisablers;
        }

        /// <summary>
        /// Checks the array rank, the element types and that each dimension is long enough. A null
        /// parameter passes without any checks.
        /// </summary>
        private static void ValidateArrayParameter<T>(Array parameter, NumericSuffixDataElement[] suffixes, string name)
        {
            if (parameter != null)
            {
                if (suffixes.Length != parameter.Rank)
                {
                    throw new System.ArgumentException("The rank of the " + name + " array passed to this constructor should equal the length of the suffixes array", name);
                }
                int count = 0;
                try
                {
                    // Casting every element makes a wrong element type surface here as an
                    // ArgumentException, instead of failing later at parse time. Null elements
                    // pass the cast.
                    foreach (object o in parameter)
                    {
                        T command = (T)o;
                        count++;
                    }
                }
                catch (InvalidCastException)
                {
                    throw new System.ArgumentException("The " + name + " array passed to this constructor should only contain elements of type " + typeof(T).ToString(), name);
                }
                for (int i = 0; i < suffixes.Length; i++)
                {
                    if (parameter.GetLength(i) < suffixes[i].MaxValue)
                    {
                        throw new System.ArgumentException("dimension " + i.ToString() + " of the " + name + " parameter does not match the MaxValue of numericSuffix " + i.ToString(), name);
                    }
                }
            }
        }

        public ScpiNode( string mnemonic, ScpiCommand command, ScpiQuery query , bool commandIsQuery)
        {
            Init( mnemonic, command, query );
            m_commandIsQuery = commandIsQuery;
        }

        public ScpiNode(string mnemonic, ScpiParameter scpiParameter)
        {
            ScpiCommand command;
            ScpiQuery query;
            if (scpiParameter != null)
                scpiParameter.InitializeNode(out command, out query);
            else
            {
                command = null;
                query = null;
            }
            Init(mnemonic, command, query);
        }

        public ScpiNode(string mnemonic)
            : this(mnemonic, (ScpiParameter)null)
        {
        }

        /// <summary>
        /// Registers the long form and the short form of the mnemonic. If the mnemonic ends in a
        /// single trailing 1, it also registers both forms without the 1. For example "CHANnel1"
        /// could add "CHANnel" and its short form as well.
        /// </summary>
        void Init(string mnemonic, ScpiCommand command, ScpiQuery query)
        {
            m_query = query;
            m_command = command;
            m_children = new ScpiNodeCollection();

            m_childrenHashtable = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

            m_default = false;

            m_customerVisible = true;
            m_numericSuffixCustomerVisible = true;
            m_numericSuffix = null;

            ValidateMnemonic(mnemonic);

            // A bracketed name such as "[SOURce]" marks an optional default path. The brackets are
            // stripped before the names are stored.
            if (IsDefault(mnemonic))
            {
                m_default = true;
                mnemonic = mnemonic.Substring(1, mnemonic.Length - 2);
            }

            // The '*' is taken off before the short form is worked out and then put back on, so
            // both stored names of a common command keep it.
            string defaultPrefix = "";
            if (IsCommon(mnemonic))
            {
                defaultPrefix = "*";
                mnemonic = mnemonic.Substring(1);
            }

            ScpiName scpiName = new ScpiName(mnemonic);
            string fullShortMnemonic = defaultPrefix + scpiName.ShortForm;
            string fullLongMnemonic = defaultPrefix + mnemonic;

            m_mnemonics.Add(fullLongMnemonic);
            m_mnemonics.Add(fullShortMnemonic);

            string mnemonicWithoutOne, mnemonicWithoutOneShort;
            mnemonicWithoutOne = ""; //to keep compiler happy

            // The 1 is dropped only when the character before it is not a digit, so "X11" keeps
            // its full name. The short form has to end in a lone 1 as well, or neither name
            // without the 1 is added.
            if (fullLongMnemonic.EndsWith("1") && fullLongMnemonic.Length > 1 && !char.IsDigit(fullLongMnemonic[fullLongMnemonic.Length - 2]))
            {
                mnemonicWithoutOne = fullLongMnemonic.Substring(0, fullLongMnemonic.Length - 1);
                if (fullShortMnemonic.EndsWith("1") && fullShortMnemonic.Length > 1 && !char.IsDigit(fullShortMnemonic[fullShortMnemonic.Length - 2]))
                {
                    mnemonicWithoutOneShort = fullShortMnemonic.Substring(0, fullShortMnemonic.Length - 1);
                    m_mnemonics.Add(mnemonicWithoutOne);
                    m_mnemonics.Add(mnemonicWithoutOneShort);
                }
            }
        }

        static bool IsCommon(string mnemonic)
        {
            return mnemonic.StartsWith("*");
        }

        #region Public branch point properties and methods

        /// <summary>
        /// Sorts mnemonics case-insensitively by long form and puts common '*' commands after all
        /// others.
        /// </summary>
        class ScpiNodeAlphabetizer : IComparer
        {
            public int Compare(object nodeA, object nodeB)
            {
                string mnemonicA = ((ScpiNode)nodeA).m_mnemonics[0];
                string mnemonicB = ((ScpiNode)nodeB).m_mnemonics[0];

                // Sort the common commands last (examples: *CLS *ESE *ESE? *ESR? *IDN?, etc)
                bool aIsCommon = mnemonicA.StartsWith("*");
                bool bIsCommon = mnemonicB.StartsWith("*");


                if (aIsCommon && !bIsCommon)
                {
                    return 1;
                }
                else if (!aIsCommon && bIsCommon)
                {
                    return -1;
                }
                else if (aIsCommon && bIsCommon)
                {
                    mnemonicA = mnemonicA.Substring(1);
                    mnemonicB = mnemonicB.Substring(1);
                }
                return String.Compare(mnemonicA, mnemonicB, true, Scpi.CultureInfo);
            }
        }

        internal static IComparer Comparer
        {
            get
            {
                return new ScpiNodeAlphabetizer();
            }
        }

        /// The collection of all ScpiNodes that may be reached from the current ScpiNode
        /// in a single step, that is, with one of its children.  The order of this collection is not
        /// significant.
        public ScpiNodeCollection Children
        {
            get
            {
                return m_children;
            }
        }

        /// The parent node of this node.
        public ScpiNode Parent
        {
            get
            {
                return m_parent;
            }
        }

        public string GroupName
        {
            get
            {
                return m_groupName;
            }
            set
            {
                m_groupName = value;
            }
        }

        public DisableGroupMember CommandDisabler
        {
            get
            {
                return m_commandDisabler;
            }
        }

        public DisableGroupMember QueryDisabler
        {
            get
            {
                return m_queryDisabler;
            }
        }

        /// <summary>
        /// Uses the suffix values found while parsing as 1-based indexes into the indexed
        /// disablers. It assumes the dictionary holds a value for every suffix of this node. A
        /// missing key would fail on the unboxing cast, not on the index.
        /// </summary>
        internal DisableGroupMember FindCommandDisabler(IDictionary numericSuffixValues)
        {
            DisableGroupMember retVal = CommandDisabler;
            if (IndexedCommandDisablers != null)
            {
                int[] dims = new int[numericSuffixValues.Count];
                for (int i = 0; i < dims.Length; i++)
                {
                    dims[i] = ((int)numericSuffixValues[NumericSuffixes[i]]) - 1;
                }
                try
                {
                    retVal = (DisableGroupMember)IndexedCommandDisablers.GetValue(dims);
                }
                catch (IndexOutOfRangeException)
                {
                    // should fall back to using the node's disabler in this case. A numeric suffix
                    // that is out of bounds will be invalid, and caught later, so suppress exceptions here.
                }
            }
            return retVal;
        }

        internal DisableGroupMember FindQueryDisabler(IDictionary numericSuffixValues)
        {
            DisableGroupMember retVal = QueryDisabler;
            if (IndexedQueryDisablers != null)
            {
                int[] dims = new int[numericSuffixValues.Count];
                for (int i = 0; i < dims.Length; i++)
                {
                    dims[i] = ((int)numericSuffixValues[NumericSuffixes[i]]) - 1;
                }
                try
                {
                    retVal = (DisableGroupMember)IndexedQueryDisablers.GetValue(dims);
                }
                catch (IndexOutOfRangeException)
                {
                    // should fall back to using the node's disabler in this case. A numeric suffix
                    // that is out of bounds will be invalid, and caught later, so suppress exceptions here.
                }
            }
            return retVal;
        }


        /// The query, i.e. the code to execute and return a value.
        public ScpiQuery Query
        {
            get { return m_query; }
            internal set
            {
                m_query = value;
            }
        }

        /// The command, i.e. the code to execute to set some property.
        public ScpiCommand Command
        {
            get { return m_command; }
            internal set
            {
                m_command = value;
            } 
		}

        /// <summary>
        /// Only whitespace, end of message or ';' may follow the header. Anything else becomes an
        /// InvalidSeparator error. It assumes the command or query that is asked for is given,
        /// since a null one would throw here.
        /// </summary>
        internal void Parse(ScpiReader reader, UITransaction transaction, bool isQuery, ScpiQuery query, ScpiCommand command)
        {
            int byteRead;
            byteRead = reader.PeekChar();
            if (byteRead > 32 || byteRead < -1)
            {
                // NOTE: -1 means we reached the end of the message while reading the digits
                // NOTE: 59 is a semicolon.
                // The scpi reader cannot distinguish this and returns an empty word when we are at end of message.
                // This means that sending only 2 colons "::" is interpretd as an empty "word" between the two colons.
                // It's probably ok.
                if (byteRead != ';')
                {
                    throw new InstrumentException(ScpiStatusNumber.InvalidSeparator);
                }
            }
            reader.EatWhite();
            if (isQuery)
            {
                query.ParseParameters(reader, transaction);
            }
            else
            {
                command.ParseParameters(reader, transaction);
            }
        }

        internal void Execute(UITransaction transaction)
        {
            transaction.Execute();
        }
        
        internal void Format(ScpiWriter writer, UITransaction queryUITransaction, ScpiQuery query)
        {
            query.FormatResponses(writer, queryUITransaction);
        }

        /// Is this the special case where a node has a command but is customer visible as a query and has no visible children?
        public bool CommandIsQuery
        {
            get { return m_commandIsQuery; }
        }

        /// Does the node have either a command or a query
        internal bool HasFunction
        {
            get { return ((m_query != null) || (m_command != null)); }
        }

        /// Does the node have a command
        internal bool AcceptCommand { get { return (m_command != null); } }

        /// Does the node have a query
        internal bool AcceptQuery { get { return (m_query != null); } }

        /// Used for query headers
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool NumericSuffixCustomerVisible
        {
            get { return m_numericSuffixCustomerVisible; }
            set { m_numericSuffixCustomerVisible = value; }
        }

        public bool CustomerVisible
        {
            get { return m_customerVisible; }
            set { m_customerVisible = value; }
        }

        /// Does the node have a Numeric Suffix
        internal bool AcceptNumericSuffix { get { return (m_numericSuffix != null); } }

        public NumericSuffixDataElement NumericSuffix
        {
            get 
            {
                return m_numericSuffix;
            }
            set 
            {
                // Upgrading assumes the caller already holds the reader lock or no lock at all.
                // Holding neither still works with ReaderWriterLock, which then takes a writer
                // lock directly.
                ReaderWriterLock readerWriterLock = MyLock;
                LockCookie lockCookie = new LockCookie();
                if (ScpiTree.AutoLockingOn)
                     lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
                try
                {
                    m_numericSuffix = value;
                }
                finally
                {
                    if (ScpiTree.AutoLockingOn)
                        readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
                }
            }
        }
		#endregion Public branch point properties and methods

        #region Public and Protected Class Functions

        /// creates a copy of the node that is identical except that it does not have any children. thread safe
        public ScpiNode Copy()
        {
            ReaderWriterLock readerWriterLock = MyLock;

            if (ScpiTree.AutoLockingOn)
                readerWriterLock.AcquireReaderLock(-1);

            try
            {
                //Create the new object
                ScpiNode newNode = new ScpiNode(m_mnemonics[0], this.Command, this.Query);
                
				// Copy all member variables
                newNode.m_mnemonics = m_mnemonics;
                newNode.m_default = m_default;
                newNode.m_customerVisible = m_customerVisible;
                newNode.m_numericSuffix = m_numericSuffix;
                newNode.m_commandIsQuery = m_commandIsQuery;
                newNode.m_groupName = m_groupName;
                newNode.m_numericSuffixCustomerVisible = m_numericSuffixCustomerVisible;
                newNode.m_indexedCommands = m_indexedCommands;
                newNode.m_indexedQueries = m_indexedQueries;
                newNode.m_numericSuffixes = m_numericSuffixes;
                newNode.m_indexedCommandDisablers = m_indexedCommandDisablers;
                newNode.m_indexedQueryDisablers = m_indexedQueryDisablers;

                return newNode;
            }
            finally
            {
                if (ScpiTree.AutoLockingOn)
                    readerWriterLock.ReleaseReaderLock();
            }
        }

        /// creates a copy of the node(and its children) that is identical to the original tree. thread safe        
        public ScpiNode DeepCopy()
        {
            ReaderWriterLock readerWriterLock = MyLock;

            if (ScpiTree.AutoLockingOn)
                readerWriterLock.AcquireReaderLock(-1);
            try
            {
                // Copies are detached, so each DeepCopy child uses its own lock while it is being
                // added.
                if (m_children.Count == 0)
                    return Copy();
                ScpiNode retVal = Copy();
                foreach (ScpiNode child in m_children)
                {
                    retVal.AddChild(child.DeepCopy());
                }
                return retVal;
            }
            finally
            {
                if (ScpiTree.AutoLockingOn) { readerWriterLock.ReleaseReaderLock(); }
            }

        }

        /// <summary>
        /// Only disable checks that you understand. For more info see DisableValidityChecks documentation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static DisableValidityChecks DisabledValidityChecks
        {
            set
            {
                m_disabledValidityChecks = value;
            }
            get
            {
                return m_disabledValidityChecks;
            }
        }

        /// <summary>
        /// Logs the message to stderr when that check is disabled, and throws otherwise.
        /// </summary>
        void WriteOrThrowError(DisableValidityChecks disabledCheck, string msg)
        {
            if ((DisabledValidityChecks & disabledCheck) != 0)
            {
                System.Console.Error.WriteLine(msg);
            }
            else
            {
                throw new System.ArgumentException(msg);
            }
        }
	    
		/// Adds the node passed in to this node and as a descendant of it.  See SetChild().
		/// will fail if the node already has a parent. thread safe
		/// @returns the node passed in
        public ScpiNode AddChild(ScpiNode node)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }

            ReaderWriterLock readerWriterLock = MyLock;
            LockCookie lockCookie = new LockCookie();
            if (ScpiTree.AutoLockingOn)
                lockCookie = readerWriterLock.UpgradeToWriterLock(-1);

            try
            {
                if (node.Parent != null)
                    throw new System.ArgumentException("A node can only have one parent; node " + node.ToString() + " already has parent " + node.Parent.ToString() + ".", "node");

                // There can be only one default child per level. A node that has its own command
                // or query also may not get one, because the parser could not tell whether to run
                // that node or follow the default path.
                if (node.m_default)
                {
                    if (this.FindDefaultChild() != null)
                        throw new System.ArgumentException("Cannot add default node '" + node.ToHeaders() + "' because a default node (with mnemonic '" + this.FindDefaultChild().ToHeaders() + "') already exists at this level.", "node");
                    //check because a node that does things cannot have a default node as child
                    if (this.HasFunction)
                    {
                        string message = "Invalid tree configuration. " + this.ToHeaders() + " may not both implement a command/query and have default child '" + node.ToString() + "', because then it is ambiguous whether to use the current node's behavior, or follow the default path.";
                        WriteOrThrowError(DisableValidityChecks.CommandAmbiguity, message);
                    }
                }
                CheckIfAmbiguous(node);

                m_children.Add(node);
                node.m_parent = this;
                // The first node to claim a name keeps it in the lookup table. Later duplicates
                // are only allowed when the ambiguity check has been disabled.
                foreach (string mnemonic in node.m_mnemonics)
                {
                    if (!m_childrenHashtable.Contains(mnemonic))
                    {
                        m_childrenHashtable.Add(mnemonic, node);
                    }
                }
                node.SetTree(m_scpiTree);
            }
            finally
            {
                if (ScpiTree.AutoLockingOn)
                    readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
            }

            return node;
        }

        /// <summary>
        /// virtual only for testing disabling of validity checks.
        /// </summary>
        protected virtual void CheckIfAmbiguous(ScpiNode newNode)
        {
            try
            {
                Dictionary<string, ScpiNode> hash = new Dictionary<string, ScpiNode>();
                ScpiNode lastDefaultNodeBefore = this;
                //get to the top
                while (lastDefaultNodeBefore.m_default)
                {
                    if (lastDefaultNodeBefore.Parent == null)
                    {
                        lastDefaultNodeBefore.AddNodeToHash(hash);
                        break;
                    }
                    lastDefaultNodeBefore = lastDefaultNodeBefore.Parent;
                }
                //run down through the default nodes
                do
                {
                    foreach (ScpiNode sibling in lastDefaultNodeBefore.Children)
                    {
                        sibling.AddNodeToHash(hash);
                    }
                    lastDefaultNodeBefore = lastDefaultNodeBefore.FindDefaultChild();
                } while (lastDefaultNodeBefore != null);
                //now trickle down through our default node children.
                newNode.AddNodeToHash(hash);
                lastDefaultNodeBefore = newNode;
                ScpiNode currentNodeBefore = newNode;
                while (currentNodeBefore != null && currentNodeBefore.m_default)
                {
                    foreach (ScpiNode child in currentNodeBefore.Children)
                    {
                        child.AddNodeToHash(hash);
                    }
                    currentNodeBefore = currentNodeBefore.FindDefaultChild();
                }
            }
            catch (ArgumentException e)
            {
                string message = e.Message + " New node is being added to tree: " + ToHeaders();
                if ((DisabledValidityChecks & DisableValidityChecks.MnemonicAmbiguity) != 0)
                {
                    System.Console.Error.WriteLine(message);
                }
                else
                {
                    throw new System.ArgumentException(message, e);
                }
            }
        }
        /// <summary>
        /// virtual for testing disabling of validity checks
        /// </summary>
        protected virtual void AddNodeToHash(Dictionary<string, ScpiNode> hash)
        {

            foreach (string mnemonic in m_mnemonics)
            {
                try
                {
                    // The same node may add its own names twice, for example from the list of
                    // children and from the default chain, without this counting as a collision.
                    if (!hash.ContainsKey(mnemonic) || hash[mnemonic] != this)
                    {
                        hash.Add(mnemonic, this);
                    }
                }
                catch (ArgumentException e)
                {
                    ArgumentException argE = new ArgumentException("Ambiguous mnemonic found: '" + ToHeaders() + "'. Collides with '" + hash[mnemonic].ToHeaders() + "'.", e);
                    throw argE;
                }
            }
        }

        /// Create a new node representing the mnemonic passed in and add it to this node. thread safe
		/// @returns the newly created node
        public ScpiNode AddChild(string mnemonic, ScpiCommand command, ScpiQuery query)
        {
            if (mnemonic == null)
            {
                throw new System.ArgumentNullException("mnemonic");
            }
                        
            ScpiNode newNode = new ScpiNode(mnemonic, command, query);
            AddChild(newNode);
            return newNode;
        }

        /// Create a new node representing the mnemonic passed in and add it to this node. thread safe
        /// @returns the newly created node
        public ScpiNode AddChild(string mnemonic, ScpiParameter scpiParameter)
        {
            if (mnemonic == null)
            {
                throw new System.ArgumentNullException("mnemonic");
            }
            ScpiNode newNode = new ScpiNode(mnemonic, scpiParameter);
            AddChild(newNode);
            return newNode;
        }

        /// see ScpiNode AddChild(string mnemonic, ScpiCommand command, ScpiQuery query); thread safe
        /// @returns the newly created node
        public ScpiNode AddChild(string mnemonic)
        {
            return AddChild(mnemonic, (ScpiParameter)null);
        }

        /// deletes the child node passed in. This does not visit grandchildren or great-grandchildren. 
        /// thread safe
        ScpiNode DeleteChild(ScpiNode node)
        {
            ReaderWriterLock readerWriterLock = MyLock;
            LockCookie lockCookie = new LockCookie();
            if (ScpiTree.AutoLockingOn)
                lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
            try
            {
                if (m_children.Contains(node))
                {
                    // We only have one instance of the node, and the hash hashes in multiple ways.
                    // We need to purge all references to the node from the hash.
                    this.m_children.Remove(node);

                    //Remove the parent
                    node.m_parent = null;

                    //Remove the node from its parent's hash table
                    foreach (string mnemonic in node.m_mnemonics)
                        m_childrenHashtable.Remove(mnemonic);

                    // This is its own tree now. Clear out any reference to the tree it used to be part of.
                    node.m_scpiTree = null;

                    //return the deleted node
                    return node;
                }
                //else return null
                return null;
            }
            finally
            {
                if (ScpiTree.AutoLockingOn)
                    readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
            }
        }

        /// Deletes the node passed in if it is a child or a further descendant of this node.
        /// 
        /// @returns the deleted node, or null if not found 
        /// thread safe
        public ScpiNode DeleteGrandchild(ScpiNode node)
        {
            // First, try to delete it as a child on the current node.
            if (DeleteChild(node) != null)
            {
                if (this.m_scpiTree != null)
                    this.m_scpiTree.OnTreeChanged();
                return node;
            }
            // If that didn't work, then see if we can find it among the grandchildren.
            ReaderWriterLock readerWriterLock = MyLock;
            LockCookie lockCookie = new LockCookie();
            if (ScpiTree.AutoLockingOn)
                lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
            try
            {

                foreach (ScpiNode child in m_children)
                {
                    if (child.DeleteGrandchild(node) != null)
                        return node;
                }
            }
            finally
            {
                if (ScpiTree.AutoLockingOn)
                    readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
            }
            return null;
        }

        /// <summary>
        /// Find the child or grandchild that matches this node
        /// thread safe
        /// </summary>
        /// <param name="mnemonic"></param>
        /// <returns></returns>
        public ScpiNode FindChild(string mnemonic)
        {
            return FindChild(mnemonic, false, null);
        }
        /// <summary>
        /// Looks for an exact name first. After that it strips trailing digits as a numeric suffix,
        /// for example "MEAS12" becomes "MEAS" with the value 12. A node that does not accept
        /// suffixes still matches a stripped name when the value is 1. The overflow checks raise
        /// OverflowException on a very long run of digits.
        /// </summary>
        internal ScpiNode FindChild(string mnemonic,bool updateNumericSuffix, IDictionary numericSuffixValues)
        {
            ScpiNode child;
            bool found = false;
            bool foundNumericSuffix = false;
            int i = 0;
            int  eatenNumericSuffix = 1;
            // Don't allow the children to change until this method is done.
            ReaderWriterLock readerWriterLock = MyLock;
            if(ScpiTree.AutoLockingOn)
                readerWriterLock.AcquireReaderLock(-1);
            try
            {
                while (!found)
                {
                    child = (ScpiNode)m_childrenHashtable[mnemonic];
                    if (child != null)
                    {
                        if (!foundNumericSuffix)
                        {
                            if (updateNumericSuffix && child.AcceptNumericSuffix)
                            {
                                // With no digits given, a node that takes a suffix gets the
                                // implicit value 1.
                                numericSuffixValues.Add(child.NumericSuffix, 1);
                            }
                            return child;
                        }
                        else if (foundNumericSuffix && child.AcceptNumericSuffix)
                        {
                            if (updateNumericSuffix)
                            {
                                numericSuffixValues.Add(child.NumericSuffix, i);
                            }
                            return child;
                        }
                        else if (foundNumericSuffix && i == 1)
                        {
                            return child;
                        }
                    }
                    // After one pass of stripping, a second miss ends the search with null.
                    if (foundNumericSuffix)
                    {
                        found = true;
                    }
                    else if (mnemonic.Length > 0)
                    {
                        while(mnemonic.Length > 0 && char.IsDigit(mnemonic[mnemonic.Length - 1]))
                        {
                            foundNumericSuffix = true;
                            i = checked(i + (mnemonic[mnemonic.Length - 1] - '0') * eatenNumericSuffix);
                            eatenNumericSuffix = checked(eatenNumericSuffix * 10);
                            mnemonic = mnemonic.Remove(mnemonic.Length - 1, 1);
                        }
                        if (!foundNumericSuffix)
                        {
                            found = true;
                        }
                    }
                    else
                    {
                        found = true;
                    }
                }
                return null;
            }
            finally
            {
                if(ScpiTree.AutoLockingOn) readerWriterLock.ReleaseReaderLock();
            }

        }

        /// Find the child whose mnemonic is the default or null if none such child.  thread safe
        public ScpiNode FindDefaultChild()
        {
            return FindDefaultChild(null);
        }
        internal ScpiNode FindDefaultChild(IDictionary numericSuffixValues)
        {
            ReaderWriterLock readerWriterLock = MyLock;
            if (ScpiTree.AutoLockingOn)
                readerWriterLock.AcquireReaderLock(-1);
            try
            {
                foreach (ScpiNode child in m_children)
                {
                    if (child.m_default)
                    {
                        if (child.AcceptNumericSuffix && numericSuffixValues != null)
                        {
                            numericSuffixValues.Add(child.NumericSuffix, 1);
                        }
                        return child;
                    }
                }
                return null;
            }
            finally
            {
                if(ScpiTree.AutoLockingOn) readerWriterLock.ReleaseReaderLock();
            }
        }
        static bool IsDefault(string mnemonic)
        {
            return (mnemonic.Length > 0 && mnemonic[0] == '[' && mnemonic[mnemonic.Length - 1] == ']');
        }

        static void ValidateMnemonic(string mnemonic)
        {
            if (mnemonic.Length == 0)
            {
                return;
            }

            string reducedMnemonic;
            if (IsDefault(mnemonic))
            {
                reducedMnemonic = mnemonic.Substring(1, mnemonic.Length - 2);
            }
            else if (mnemonic[0] == '*')
            {
                //common command special case
                reducedMnemonic = mnemonic.Substring(1, mnemonic.Length - 1);
            }
            else
            {
                reducedMnemonic = mnemonic;
            }

            if (reducedMnemonic.Length > 12)
            {
                throw new System.ArgumentException("Mnemonics cannot be more than 12 characters long : '" + mnemonic + "'", "mnemonic");
            }

            if (!char.IsLetter(reducedMnemonic[0]))
            {
                throw new System.ArgumentException("Mnemonics must start with a letter : '" + mnemonic + "'", "mnemonic");
            }

            for (int index = 1; index < reducedMnemonic.Length; index++)
            {
                if (!char.IsLetterOrDigit(reducedMnemonic[index]) &&
                         reducedMnemonic[index] != '_')
                {
                    throw new System.ArgumentException("Mnemonics can contain only letters, digits, and underscores : '" + mnemonic + "'", "mnemonic");
                }
            }
        }

        /// <summary>
        /// Only allowed before the node has a parent, because the parent's lookup table is keyed by
        /// the names as they were when the node was added.
        /// </summary>
        public void AddMnemonic(string mnemonic)
        {
            if (this.Parent != null)
            {
                throw new System.InvalidOperationException("Mnemonics cannot be changed on a node once that node is in a tree");
            }
            ReaderWriterLock readerWriterLock = MyLock;
            LockCookie lockCookie = new LockCookie();
            if (ScpiTree.AutoLockingOn)
                lockCookie = readerWriterLock.UpgradeToWriterLock(-1);
            try
            {
                ValidateMnemonic(mnemonic);

                if (IsDefault(mnemonic))
                {
                    m_default = true;
                    mnemonic = mnemonic.Substring(1, mnemonic.Length - 2);
                }
                else
                {
                    m_default = false;
                }

                ScpiName scpiName = new ScpiName(mnemonic);
                string fullShortMnemonic = scpiName.ShortForm;
                m_mnemonics.Add(mnemonic);
                m_mnemonics.Add(fullShortMnemonic);

                // Checks the new names against the node's own earlier names only, since the node
                // has no parent yet.
                CheckIfAmbiguous(this);
            }
            finally
            {
                if(ScpiTree.AutoLockingOn) readerWriterLock.DowngradeFromWriterLock(ref lockCookie);
            }
        }

        //should only be used when displaying a node that is guaranteed to only have one supported mnemonic string
        internal string Mnemonic
        {
            get
            {
                return m_mnemonics[0];
            }
        }

        //converts a node into its string representation
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (m_default)
            {
                sb.Append('[');
            }

            // The step of 2 skips each short form, so only the long names are shown, joined by
            // '|'.
            for (int i = 0; i < m_mnemonics.Count; i += 2)
            {
                if (i > 0)
                {
                    sb.Append('|');
                }

                sb.Append(m_mnemonics[i]);
            }
            if (m_default)
            {
                sb.Append(']');
            }

            return sb.ToString();
        }

        //converts a node into its string representation
        internal string ToHeaders()
        {
            StringBuilder sb = new StringBuilder();
            if (Parent != null)
            {
                sb.Append(Parent.ToHeaders() + ":");
            }
            else
            {
                sb.Append(":");
            }
            if (m_default)
            {
                sb.Append('[');
            }

            for (int i = 0; i < m_mnemonics.Count; i += 2)
            {
                if (i > 0)
                {
                    sb.Append('|');
                }

                sb.Append(m_mnemonics[i]);
            }
            if (m_default)
            {
                sb.Append(']');
            }

            return sb.ToString();
        }

        #endregion Public and Protected Class Functions

        /// <summary>
        /// The setting is static, so disabling a check affects every tree in the process.
        /// </summary>
        static DisableValidityChecks m_disabledValidityChecks = DisableValidityChecks.None;

        /// <summary>
        /// Do not set these properties unless you really understand what you are doing and know exactly why you want to do so. The correctness of the parser depends on there being no ambiguity in the path that must be resolved. The ambiguity checks are the most expensive part of tree construction. These flags are provided for situations where you really need to construct a tree in a way that will never be ambiguous but you cannot convince the validity checks. In most cases, a scpi tree is correct until you start disabling the checks.
        /// </summary>
        [Flags, EditorBrowsable(EditorBrowsableState.Never)]
        public enum DisableValidityChecks
        {
            /// <summary>
            /// Default behavior, throws exceptions if an ambiguity is detected.
            /// </summary>
            None = 0,
            /// <summary>
            /// Allows the user to add a mnemonic that is ambiguous compared to other mnemonics.
            /// </summary>
            MnemonicAmbiguity = 1,
            /// <summary>
            /// Allows the user to add a default child to a node that also has a command or query. Not recommended.
            /// </summary>
            CommandAmbiguity = 2,
            /// <summary>
            /// Allows user to have a node with a command or query and also have a mnemonic this is ambiguous with some of its descendents. This can be dangerous or counter intuitive. For most situations, this is a bad idea. Consider the following and how your parser behaves: Node1 = 2 | Node2 = 22 | Node3 = 222 | Node4 = 3 | Node5 = 2221. If node3 is the root of a tree and command 1 executes, then Node1, Node4 and Node5 are reachable, but the others are not.
            /// </summary>
            MnemonicAndCommand = MnemonicAmbiguity | CommandAmbiguity,
        }
    }
}
