namespace Agilent.Cdf.Api.UI.Scpi
{
	/// Used only within ScpiOptionalCommands.  There is usually a colliding path below.
	/// 
	///	@since Agilent VISA Library 4.0
	public class RepeatedOptionalScpiNode : ScpiNode
	{
		/// <summary>
		/// Calls the base constructor, which names the node ROOT.
		/// </summary>
		public RepeatedOptionalScpiNode()
			: base()
		{
		}


		public RepeatedOptionalScpiNode(string mnemonic, ScpiParameter scpiParameter)
			: base(mnemonic, scpiParameter)
		{
		}

		public RepeatedOptionalScpiNode(string mnemonic, ScpiCommand command, ScpiQuery query)
			: base(mnemonic, command, query)
		{
		}

        public RepeatedOptionalScpiNode(string mnemonic, ScpiCommand command, ScpiQuery query,bool commandIsQuery)
            : base(mnemonic, command, query, commandIsQuery)
        {
        }

        /// <summary>
        /// RepeatedOptionalScpiNode doesn't use this method for ambiguity checking
        /// so that it can be disabled unless they really really want it.
        /// </summary>
        protected override void AddNodeToHash(System.Collections.Generic.Dictionary<string, ScpiNode> hash)
        {
        }
    }
}
