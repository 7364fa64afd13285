using System;

namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
    /// <summary>
    /// Base class for a group of commands that live under one path of the tree, such as
    /// "SYSTem:COMMunicate:LAN". Each segment of the path is found, or created as a branch node
    /// when the tree does not have it yet.
    /// </summary>
    internal abstract class ScpiCommands
    {
        private ScpiNode m_parentNode;

        protected ScpiCommands(ScpiTree tree, string path)
        {
            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            ScpiNode node = tree.Root;
            foreach (string mnemonic in path.Split(':'))
            {
                ScpiNode child = node.FindChild(mnemonic);
                node = child != null ? child : node.AddChild(new ScpiNode(mnemonic));
            }
            m_parentNode = node;
        }

        /// <summary>
        /// The node at the end of the path; the commands of the group are added under it.
        /// </summary>
        internal ScpiNode ParentNode
        {
            get { return m_parentNode; }
        }
    }
}
