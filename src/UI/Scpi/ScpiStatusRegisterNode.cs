using Agilent.Cdf.Api.UI.Scpi.Commands;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// Represents a node for a status register.
	/// 
	///	@since Agilent VISA Library 4.0
	public class ScpiStatusRegisterNode : ScpiNode
	{
		/// Constructs a status register node with commands automatically created.
		/// @param mnemonic A string containing the mnemonic
		/// @param scpiStatusRegister A status register to be associated with the node
        public ScpiStatusRegisterNode(string mnemonic, ScpiStatusRegister scpiStatusRegister)
            : base(mnemonic, (ScpiParameter)null)
        {
            // Fills in the standard status register command children for this node as soon as it
            // is built.
            StandardScpiCommands.AddScpiStatusRegisterCommands(this, scpiStatusRegister);
        }
	}
}
