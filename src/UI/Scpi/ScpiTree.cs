using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Threading;
using System.ComponentModel;
using System.Globalization;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI.Scpi.Commands;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// This class is the root node of an SCPI Command tree.
	/// </summary>
	public class ScpiTree
	{
		ScpiNode m_root;
		ScpiStatusSystem m_statusSystem;
		string m_firmwareLevel;
		StandardScpiCommands m_standardScpiCommands;
		internal EventHandler TreeChangedEventHandler;

		[Obsolete("This property has been deprecated.  SAD: please use the ReleaseReaderLock() and AcquireReaderLock() methods instead.  All other division partners - DO NOT USE - contact tree-support@example.com.  Obsoleted in Beta on 1 Dec 2006")]
		public System.Threading.ReaderWriterLock TreeLock { get { return ScpiTreeLock; } }
		internal ReaderWriterLock ScpiTreeLock { get { return m_treeLock; } }

		ReaderWriterLock m_treeLock = new ReaderWriterLock();

		/// <summary>
		/// Release this thread's ReaderLock from the ScpiTree
		/// </summary>
		public void ReleaseReaderLock() { m_treeLock.ReleaseReaderLock(); }

		/// <summary>
		/// Acquire this thread's ReaderLock from the ScpiTree
		/// </summary>
		public void AcquireReaderLock() { m_treeLock.AcquireReaderLock(-1); }

		/// <summary>
		/// Creates a ScpiTree containing a Root node and all of the standard SCPI nodes, including
		/// GPIB common commands, optional GPIB commands (depending on capabilities), standard SCPI nodes,
		/// and optional SCPI nodes (depending on capabilities).
		/// </summary>
		/// <param name="statusSystem">The object to handle standard SCPI status reporting and registers</param>
		/// <param name="firmwareLevel">A string describing the firmware version for instrument</param>
		public ScpiTree(ScpiStatusSystem statusSystem, string firmwareLevel)
			: this(statusSystem, firmwareLevel, CommandUIAction.Empty, false)
		{
		}

		/// <summary>
		/// Creates a ScpiTree containing a Root node and all of the standard SCPI nodes, including
		/// GPIB common commands, optional GPIB commands (depending on capabilities), standard SCPI nodes,
		/// and optional SCPI nodes (depending on capabilities).
		/// </summary>
		/// <param name="statusSystem">The object to handle standard SCPI status reporting and registers</param>
		/// <param name="firmwareLevel">A string describing the firmware version for instrument</param>
		/// <param name="resetAction">An Action to do when *RST is called by controller</param>
		[Obsolete("This is a temporary location for defining resetAction, and will likely move in the future")]
		public ScpiTree(ScpiStatusSystem statusSystem, string firmwareLevel, CommandUIAction resetAction)
			: this(statusSystem, firmwareLevel, resetAction, false)
		{
		}

		/// <summary>
		/// Creates a ScpiTree containing a Root node and all of the standard SCPI nodes, including
		/// GPIB common commands, optional GPIB commands (depending on capabilities), standard SCPI nodes,
		/// and optional SCPI nodes (depending on capabilities).
		/// </summary>
		/// <param name="statusSystem">The object to handle standard SCPI status reporting and registers</param>
		/// <param name="firmwareLevel">A string describing the firmware version for instrument</param>
		/// <param name="resetAction">An Action to do when *RST is called by controller</param>
		/// <param name="legacySystemErrorSendsPlusSign">Turn this on if you want SYSTEM:ERR? to send
		/// a '+' sign before the error number.</param>
		[Obsolete("This is a temporary location for defining resetAction, and will likely move in the future")]
		public ScpiTree(ScpiStatusSystem statusSystem, string firmwareLevel, CommandUIAction resetAction,
			bool legacySystemErrorSendsPlusSign)
			: this(statusSystem, firmwareLevel, resetAction, legacySystemErrorSendsPlusSign, true)
		{
		}

		/// <summary>
		/// createNodes is false only when copying, because the deep-copied children already hold
		/// the standard nodes and adding them again would duplicate them.
		/// </summary>
		ScpiTree(ScpiStatusSystem statusSystem, string firmwareLevel, CommandUIAction resetAction,
			bool legacySystemErrorSendsPlusSign, bool createNodes)
		{
			if (statusSystem == null)
			{
				throw new ArgumentNullException("statusSystem");
			}
			// An empty firmware level is rejected as well as null, with the same exception type.
			if (String.IsNullOrEmpty(firmwareLevel))
			{
				throw new ArgumentNullException("firmwareLevel");
			}
			if (resetAction == null)
			{
				throw new ArgumentNullException("resetAction");
			}
			m_root = new ScpiNode();
			m_statusSystem = statusSystem;
			// The root must know its tree before the standard nodes are built, since
			// StandardScpiCommands is given this tree and adds nodes to it.
			m_root.SetTree(this);
			m_firmwareLevel = firmwareLevel;
			if (createNodes)
			{
				m_standardScpiCommands = AddStandardScpiNodes(legacySystemErrorSendsPlusSign);
				// The reset action is attached only after the standard nodes exist.
				m_standardScpiCommands.ResetAction = resetAction;
			}
		}

		/// <summary>
		/// Switch between verbose mode (where the entire error string is returned) and terse mode
		/// (where only the error number is returned).  False by default, meaning terse mode.
		/// By default, one minus sign (-) precedes the error number in terse mode, and in SCPI-compliant
		/// instruments, the space character separates the error number from the error string in verbose
		/// mode.  If you want to insert a '+' sign before the integer part of the error number (for legacy
		/// instruments), supply "true" to a constructor with an input parameter, and you will also
		/// insert a comma as a delimiter between the error number and the error string in verbose mode.
		/// </summary>
		[ EditorBrowsable( EditorBrowsableState.Never )]
		public bool SystemErrorVerboseMode
		{
			get { return ScpiCommands.SystemErrorVerboseMode; }
			set { ScpiCommands.SystemErrorVerboseMode = value; }
		}
		internal StandardScpiCommands ScpiCommands
		{
			get { return m_standardScpiCommands; }
		}

		internal void OnTreeChanged()
		{
			if (TreeChangedEventHandler != null)
			{
				TreeChangedEventHandler(this, null);
			}
		}
		/// <summary>
		/// Gets the root node of the SCPI Tree.
		/// </summary>
		public ScpiNode Root
		{
			get { return m_root; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Writer access is taken by upgrade, so this works whether or not the calling
				// thread already holds the reader lock; the cookie lets the downgrade put back the
				// exact lock state the caller had.
				LockCookie cookie = new LockCookie();
				if (AutoLockingOn)
				{
					// Upgrade waits with no timeout, as do all lock calls with -1 in this class.
					cookie = m_treeLock.UpgradeToWriterLock(-1);
				}
				try
				{
					m_root = value;
					// The new root is told which tree owns it before listeners hear of the change,
					// so handlers see a fully attached root.
					m_root.SetTree(this);
					OnTreeChanged();
				}
				finally
				{
					if (AutoLockingOn)
					{
						m_treeLock.DowngradeFromWriterLock(ref cookie);
					}
				}
			}
		}

		/// <summary>
		/// This switch is static and so applies to every ScpiTree in the process, not just this
		/// instance.
		/// </summary>
		static bool s_autoLockingOn = true;
		internal static bool AutoLockingOn
		{
			get { return s_autoLockingOn; }
			set { s_autoLockingOn = value; }
		}
		/// <summary>
		/// Turns all thread-safe "auto-locking" functionality
		/// on the SCPI Tree off.  You are responsible for locking and unlocking
		/// the ScpiTree, ScpiNodes, and all related classes after this is called.
		/// </summary>
		public static void TurnOffAutoLocking()
		{
			AutoLockingOn = false;
		}
		/// <summary>
		/// Adds a node to the root node of the SCPI Tree.
		/// </summary>
		/// <param name="node">A ScpiNode to be added to the SCPI Tree.</param>
		/// <returns>The node added to the SCPI Tree.</returns>
		public ScpiNode AddNodeToRoot(ScpiNode node)
		{
			return m_root.AddChild(node);
		}
		/// <summary>
		/// Adds a node to the SCPI Tree.
		/// </summary>
		/// <param name="mnemonic">The SCPI Mnemonic for the new node.</param>
		/// <param name="command">The command handler, in the event the node can execute a command.</param>
		/// <param name="query">The query handler, in the event the node can execute a query.</param>
		/// <returns>The node added to the SCPI Tree.</returns>
		public ScpiNode AddNodeToRoot ( string mnemonic, ScpiCommand command, ScpiQuery query )
		{
			if ( mnemonic == null )
			{
				throw new ArgumentNullException ( "mnemonic" );
			}

			// The part after the last colon is the new mnemonic and the rest must name an existing
			// node, e.g. "SYST:COMM:NEWN" adds "NEWN" under "SYST:COMM".
			int ind = mnemonic.LastIndexOf ( ':' );
			if ( ind == -1 )
			{
				return m_root.AddChild ( mnemonic, command, query );
			}

			string path = mnemonic.Substring ( 0, ind );
			string newMnemonic = mnemonic.Substring ( ind + 1 );
			ScpiNode foundNode = FindNode ( path );
			if ( foundNode == null )
			{
				// Intermediate nodes are never created here; the parent path has to be in the tree
				// already.
				throw new ArgumentException ( "Path doesn't exist: " + path, mnemonic );
			}
			return foundNode.AddChild ( newMnemonic, command, query );
		}

		/// <summary>
		/// Adds a node to the SCPI Tree.
		/// </summary>
		/// <param name="mnemonic">The SCPI Mnemonic for the new node.</param>
		/// <param name="scpiParameter">The SCPI parameter that should be bound to a SCPI Node.</param>
		/// <returns>The node added to the SCPI Tree.</returns>
		public ScpiNode AddNodeToRoot ( string mnemonic, ScpiParameter scpiParameter )
		{
			if ( mnemonic == null )
			{
				throw new ArgumentNullException ( "mnemonic" );
			}

			int ind = mnemonic.LastIndexOf ( ':' );
			if ( ind == -1 )
			{
				return m_root.AddChild ( mnemonic, scpiParameter );
			}

			string path = mnemonic.Substring ( 0, ind );
			string newMnemonic = mnemonic.Substring ( ind + 1 );
			ScpiNode foundNode = FindNode ( path );
			if ( foundNode == null )
			{
				throw new ArgumentException ( "Path doesn't exist: " + path, mnemonic );
			}
			return foundNode.AddChild ( newMnemonic, scpiParameter );
		}

		/// <summary>
		/// Adds a node to the SCPI Tree.
		/// </summary>
		/// <param name="mnemonic">The SCPI Mnemonic for the new node.</param>
		/// <returns>The node added to the SCPI Tree.</returns>
		public ScpiNode AddNodeToRoot ( string mnemonic )
		{
			// The cast picks the ScpiParameter overload, since a bare null would match more than
			// one overload.
			return AddNodeToRoot ( mnemonic, ( ScpiParameter ) null );
		}

		/// <summary>
		/// Gets the SCPI Status System used by this Tree
		/// </summary>
		public ScpiStatusSystem StatusSystem
		{
			get { return m_statusSystem; }
		}

		/// <summary>
		/// This method removes the node and returns it in the event the user wishes to keep the node parameters.
		/// </summary>
		/// <param name="path">The SCPI Command path to the node.</param>
		/// <returns>The node removed from the SCPI Tree or NULL in the event the node was not found</returns>
		public ScpiNode RemoveNode(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			ScpiNode returnValue = FindNode(path);
			if (returnValue != null)
			{
				// A null result means no node matched the path.
				returnValue = RemoveNode(returnValue);
			}
			return returnValue;
		}

		/// <summary>
		/// This method removes the node and returns it in the event the user wishes to keep the node parameters.
		/// </summary>
		/// <param name="node">The SCPI node to remove.</param>
		/// <returns>The node removed from the SCPI Tree or NULL in the event the node was not found</returns>
		public ScpiNode RemoveNode(ScpiNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ScpiNode returnValue = m_root.DeleteGrandchild(node);
			return returnValue;
		}

		/// <summary>
		/// Removes all of the child nodes that were added by the string
		/// supplied to the groupName parameter of a child Scpi Node.
		/// </summary>
		/// <param name="groupName">The name of the group to be removed.</param>
		public void RemoveGroup(string groupName)
		{
			// A null group name removes nothing and raises no error.
			if (groupName != null)
			{
				_RemoveGroup(m_root, groupName);
			}
		}

		void _RemoveGroup(ScpiNode parentNode, string groupName)
		{
			// Each recursion level upgrades again; the writer lock can be re-entered by the owning
			// thread and each cookie restores the level beneath it.
			LockCookie cookie = new LockCookie();
			if (AutoLockingOn)
			{
				cookie = m_treeLock.UpgradeToWriterLock(-1);
			}
			try
			{
				ScpiNodeCollection children = parentNode.Children;
				for (int i = 0; i < children.Count; i++)
				{
					ScpiNode node = children[i];
					if (node.GroupName == groupName)
					{
						parentNode.DeleteGrandchild(node);
						// Deleting shifts the later children down by one, so the index steps back
						// to visit the child that moved into this slot.
						i--;
					}
					else
					{
						// Only nodes kept in the tree are searched further; a removed node takes
						// its whole subtree with it.
						_RemoveGroup(node, groupName);
					}
				}
			}
			finally
			{
				if (AutoLockingOn)
				{
					m_treeLock.DowngradeFromWriterLock(ref cookie);
				}
			}
		}

		/// <summary>
		/// This method returns a copy of the SCPI Tree.
		/// </summary>
		/// <returns>The tree</returns>
		public ScpiTree Copy()
		{
			// Status system, firmware level and reset action are shared with the source tree
			// rather than copied.
			ScpiTree returnValue = new ScpiTree ( m_statusSystem, m_firmwareLevel,
				m_standardScpiCommands.ResetAction, this.ScpiCommands.LegacySystemErrorSendsPlusSign, false );
			foreach (ScpiNode scpiNode in m_root.Children)
			{
				returnValue.AddNodeToRoot(scpiNode.DeepCopy());
			}
			// This next line is necessary to get the reset to point to the correct tree!
			returnValue.m_standardScpiCommands = this.ScpiCommands;
			return returnValue;
		}
		
		/// <summary>
		///<para> While attempting to submit commands, the user or firmware may run into an invalid
		///command or a command not allowed in a particular state of the instrument. This Find method
		///can be used to find commands in the ScpiTree.</para>
		///<para> Note: It is not advisable to use Find the node and replace anchor's implementation it could
		///cause a memory leak.</para> 
		/// </summary>
		/// <param name="anchor">argument to find a child node with</param>
		/// <returns>returns first child node or if not found null</returns>
		public ScpiNode FindNode(string anchor)
		{
			if (anchor == null)
			{
				throw new ArgumentNullException("anchor");
			}
			// Square brackets mark optional mnemonics, so they are stripped and the text inside is
			// matched like any other, e.g. "[:SOURce]:VOLT" becomes ":SOURce:VOLT".
			string realAnchor = anchor;
			realAnchor = realAnchor.Replace("[", "").Replace("]", "");
			// A single leading colon means "from the root", which is where this search starts
			// anyway.
			if (realAnchor.StartsWith(":"))
			{
				realAnchor = realAnchor.Substring(1);
			}
			ScpiNode newContextNode = this.Root;
			EnabledEventArgs commandDisabledState = new EnabledEventArgs();
			EnabledEventArgs queryDisabledState = new EnabledEventArgs();
			return FindNode(realAnchor, m_root, ref newContextNode, new StringBuilder(),
				new ListDictionary(), commandDisabledState, queryDisabledState);
		}

		/// <summary>
		/// internal method: don't use
		/// </summary>
		internal ScpiNode FindNode(string anchor, ScpiNode startNode, ref ScpiNode newContextNode,
			StringBuilder contextPath, IDictionary numericSuffixValues, EnabledEventArgs commandDisabled, EnabledEventArgs queryDisabled)
		{
			ScpiNode node;
			string mnemonic;
			string anchorLeftoverString;

			// Only the first mnemonic is handled per call; the rest is passed to the next level,
			// e.g. "SYST:ERR" gives mnemonic "SYST" and leftover "ERR".
			int firstColon = anchor.IndexOf(':');
			if (firstColon == -1)
			{
				mnemonic = anchor;
				anchorLeftoverString = "";
			}
			else
			{
				mnemonic = anchor.Substring(0, firstColon);
				anchorLeftoverString = anchor.Substring(firstColon + 1);
			}
			// A reader lock is taken at every recursion level and released in the finally; reader
			// locks can be re-entered, so the nesting is balanced.
			if ( AutoLockingOn)
			{
				m_treeLock.AcquireReaderLock(-1);
			}
			try
			{
				node = startNode.FindChild(mnemonic, true, numericSuffixValues);
				if (node == null)
				{
					// With no explicit match, the search descends into the default child and
					// retries the same anchor there, so an omitted optional mnemonic still
					// resolves.
					node = startNode.FindDefaultChild(numericSuffixValues);
					if (node == null)
					{
						return null;
					}
					else
					{
						// Enabled state is checked on every node passed through, so the two event
						// args gather the disabled state of the whole path, not just the final
						// node.
						node.FindCommandDisabler(numericSuffixValues).IsEnabled( commandDisabled );
						node.FindQueryDisabler(numericSuffixValues).IsEnabled( queryDisabled );
						return FindNode(anchor, node, ref newContextNode, contextPath, numericSuffixValues, commandDisabled, queryDisabled);
					}
				}
				else
				{
					node.FindCommandDisabler(numericSuffixValues).IsEnabled( commandDisabled );
					node.FindQueryDisabler(numericSuffixValues).IsEnabled( queryDisabled );
					if (anchorLeftoverString.Length == 0)
					{
						return node;
					}
					else
					{
						// Context path and context node move only on an explicit match, never when
						// passing through a default child.
						newContextNode = node;
						contextPath.Append(":" + node.Mnemonic);
						return FindNode(anchorLeftoverString, node, ref newContextNode, contextPath, numericSuffixValues, commandDisabled, queryDisabled);
					}
				}
			}
			finally
			{
				if (AutoLockingOn)
				{
					m_treeLock.ReleaseReaderLock();
				}
			}
		}

		internal string HeaderString()
		{
			return _ToString(false);
		}

		/// <summary>
		/// This method returns a string representation of the SCPI Tree.
		/// </summary>
		/// <returns>The tree as a string</returns>
		public override string ToString()
		{
			StringBuilder returnValue = new StringBuilder("\nSCPI Tree\n");
			returnValue.Append("---------\n");
			returnValue.Append(_ToString(true));
			return returnValue.ToString();
		}

		/// <summary>
		/// With ignoreCustomerVisible false only customer-visible nodes are listed; ToString passes
		/// true and lists every node.
		/// </summary>
		string _ToString(bool ignoreCustomerVisible)
		{
			StringBuilder returnValue = new StringBuilder("");
			ScpiNode[] array = new ScpiNode[m_root.Children.Count];
			m_root.Children.CopyTo(array, 0);
			// Children are sorted at every level so the listing order does not depend on the order
			// nodes were added.
			Array.Sort(array, 0, array.Length, ScpiNode.Comparer);

			foreach (ScpiNode node in array)
			{
				returnValue.Append(_GetHeaders(node, "", ignoreCustomerVisible));
			}
			string totalReturnValue = returnValue.ToString();
			// Each header line ends in a newline; only the final one is trimmed so the result has
			// no trailing blank line.
			if (totalReturnValue.EndsWith("\n"))
			{
				totalReturnValue = totalReturnValue.Substring(0, totalReturnValue.Length - 1);
			}
			return totalReturnValue;
		}

		/// <summary>
		/// Produces the "{min:max}" range of a numeric suffix, e.g. "{1:4}", formatted with
		/// Scpi.CultureInfo so the digits do not depend on the machine's culture.
		/// </summary>
		static string NumericSuffixSyntax(NumericSuffixDataElement numericSuffix)
		{
			StringBuilder result = new StringBuilder();
			result.Append('{');
			result.Append(numericSuffix.MinValue.ToString(Scpi.CultureInfo));
			result.Append(':');
			result.Append(numericSuffix.MaxValue.ToString(Scpi.CultureInfo));
			result.Append('}');
			return result.ToString();
		}

		string _GetHeaders(ScpiNode node, string path, bool ignoreCustomerVisible)
		{
			StringBuilder returnValue = new StringBuilder("");
			if (ignoreCustomerVisible || node.CustomerVisible)
			{
				string mnemonic = node.ToString();
				// Common commands such as "*RST" at the top level are listed without a leading
				// colon.
				if (path.Length == 0 && mnemonic[0].Equals('*'))
				{
					path = mnemonic;
				}
				else if (mnemonic[0].Equals('['))
				{
					// An optional mnemonic gets its colon inside the bracket, e.g. ":OUTP" plus
					// "[SOURce]" gives ":OUTP[:SOURce]".
					path = path + "[:" + mnemonic.Substring(1);
				}
				else
				{
					path = path + ":" + mnemonic;
				}
				if (node.AcceptNumericSuffix)
				{
					// For an optional mnemonic the range goes inside the bracket, e.g. "[:SOURce]"
					// becomes "[:SOURce{1:4}]".
					if ( path[path.Length - 1].Equals(']')) 
					{
						path = path.Substring(0, path.Length - 1) + NumericSuffixSyntax(node.NumericSuffix) + "]";
					}
					else 
					{
						path += NumericSuffixSyntax(node.NumericSuffix);
					}
				}
				// Only this node's own line hides the suffix; children still build on the full
				// path that includes it.
				string p = path;
				if (!node.NumericSuffixCustomerVisible)
				{
					// Only the first "{...}" found in the path is removed.
					int suffixStart = path.IndexOf('{');
					int suffixEnd = path.IndexOf('}');
					if (suffixStart >= 0 && suffixEnd > suffixStart)
					{
						p = p.Remove(suffixStart, suffixEnd - suffixStart + 1);
					}
				}
				
				// Nodes without a command or query add no line of their own but still give their
				// mnemonic to their children's paths.
				if (node.HasFunction)
				{
					returnValue.Append(p);
					// "/nquery/" marks command-only nodes and nodes whose command is also the
					// query; "?/qonly/" marks query-only nodes.
					if ( (( node.AcceptCommand && !node.AcceptQuery ) ) ||
						(node.AcceptQuery && node.CommandIsQuery)) 
						returnValue.Append("/nquery/");
					else if ( node.AcceptQuery && !node.AcceptCommand)
						returnValue.Append("?/qonly/");
					returnValue.Append("\n");
				}
			}
			// Children are visited even when this node is hidden; in that case they build on the
			// parent's path, because path was not extended.
			ScpiNode[] array = new ScpiNode[node.Children.Count];
			node.Children.CopyTo(array, 0);
			Array.Sort(array, 0, array.Length, ScpiNode.Comparer);
			foreach (ScpiNode child in array)
			{
				returnValue.Append(_GetHeaders(child, path, ignoreCustomerVisible));
			}
			return returnValue.ToString();
		}

		/// <summary>
		/// Adds mass memory, network, security, and startup/shutdown nodes to the tree
		/// </summary>
		/// <param name="addSystemHelpHeadersNode">Decides whether or not :SYSTem:HELP:HEADers? gets added to the tree.</param>
		/// <param name="addOptionIdentificationNode">Decides whether or not *OPT? gets added to the tree.</param>
		/// <param name="addPowerOnStatusClearNode">Decides whether or not *PSC gets added to the tree.</param>
		public void AddAllOptionalNodes(bool addSystemHelpHeadersNode,
											 bool addOptionIdentificationNode,
											 bool addPowerOnStatusClearNode)
		{
			// The four node groups are always added; only the three single nodes depend on the
			// flags.
			AddMassMemoryNodes();
			AddNetworkNodes();
			AddSecurityNodes();
			AddStartupShutdownNodes();
			if (addSystemHelpHeadersNode) AddSystemHelpHeadersNode();
			if (addOptionIdentificationNode) AddOptionIdentificationNode();
			if (addPowerOnStatusClearNode) AddPowerOnStatusClearNode();
		}

		/// <summary>
		/// Add an Option to the SCPI Tree so it gets returned from *OPT? and :SYST:HELP:HEAD?
		/// </summary>
		/// <param name="optionToAdd"></param>
		public void AddOption(string optionToAdd)
		{
			ScpiCommands.AddOption(optionToAdd);
		}

		/// <summary>
		/// Remove an Option to the SCPI Tree so it no longer gets returned from *OPT? and :SYST:HELP:HEAD?
		/// </summary>
		/// <param name="optionToRemove"></param>
		public void RemoveOption(string optionToRemove)
		{
			ScpiCommands.RemoveOption(optionToRemove);
		}

		/// <summary>
		/// This method adds the following SCPI nodes to the message processor:
		/// CLS, ESE, ESR?, IDN?, OPC, OPC?, RST, SRE, *STB?, SYSTem etc ... 
		/// </summary>
		/// <returns>A StandardScpiCommands DataStructure, containing all of the pointers to the SCPI nodes just added</returns>
		StandardScpiCommands AddStandardScpiNodes(bool legacySystemErrorSendsPlusSign)
		{
			return new StandardScpiCommands(this, m_firmwareLevel, legacySystemErrorSendsPlusSign);
		}

		/// <summary>
		/// This method adds the :SYSTem:HELP:HEADers node to the SCPI tree.
		/// This command is an optional command that can be added to the ScpiTree.
		/// It is a query-only command.  It returns an ALL of the commands currently in the SCPI tree as a comma delimited string.
		/// Can be useful if there is a problem with the equipment and you need to see what the command tree looks like,
		/// but can also be an annoyance it the equipment you are working with and you just want to see the error(s) that the equipment is reporting.
		/// Can cause the user to be deluged with needless/annoying information.
		/// There are several variations of this query:
		/// :SYSTem:HELP:HEADers?
		/// :SYSTem:HELP:HEADers? 32000
		/// :SYSTem:HELP:HEADers? APP
		/// :SYSTem:HELP:HEADers? USER
		/// :SYSTem:HELP:HEADers? OTHER
		/// etc..
		/// </summary>
		public void AddSystemHelpHeadersNode()
		{
			StandardScpiCommands.AddSystemHelpCommands(this);
		}


		/// <summary>
		/// Adds the *OPT? command to the ScpiTree. This method should be called after this object has been populated
		/// by files specific to the HI Module.
		/// </summary>
		public void AddOptionIdentificationNode()
		{
			ScpiCommands.AddOptionIdentificationQuery(this);
		}

		/// <summary>
		/// Adds the *PSC command to the ScpiTree. This method should be called after this object has been populated
		/// by files specific to the HI Module.
		/// </summary>
		public void AddPowerOnStatusClearNode()
		{
			StandardGpibCommands.AddPowerOnStatusClearNode(this);
		}

		/// <summary>
		/// Adds the mass memory nodes to the tree, including:
		/// :MMEMory:CDIRectory?
		/// :MMEMory:CDIRectory
		/// </summary>
		public void AddMassMemoryNodes()
		{
			MassMemoryCommands.AddMassMemoryNodes(this);
		}
		public static string MassMemoryCurrentDirectory
		{
			get { return MassMemoryCommands.CurrentDirectory; }
		}

		/// <summary>
		/// Implements :System:Communicate:Network.
		/// </summary>
		public void AddNetworkNodes()
		{
			NetworkCommands.AddNetworkNodes(this);
		}
		/// <summary>
		/// Printing is not supported; this method always throws a NotImplementedException.
		/// </summary>
		public void AddPrintNodes()
		{
			throw new NotImplementedException("Cannot print on Windows CE");
		}
		/// <summary>
		/// This command is used to create a password that protects
		/// LAN configuration from being altered when the instrument is
		/// being controlled over the LAN. This command is intended
		/// for system administrators to set the initial password.
		/// :SYST:COMM:LAN:CPAS (@<chan>)"<password>","<password>"
		/// Can also be turned off by calling method: :SYST:COMM:LAN:CPAS
		/// Can also be unlocked by calling method: :SYST:COMM:LAN:CPAS (@<chan>)"<password>" (or passsword not added, then it isn't unlocked)
		/// </summary>
		public void AddSecurityNodes()
		{
			SecurityCommands.AddSecurityNodes(this);
		}
		/// <summary>
		/// Adds the startup and shutdown nodes to the tree.
		/// </summary>
		public void AddStartupShutdownNodes()
		{
			StartupShutdownCommands.AddStartupShutdownNodes(this);
		}
	}
}
