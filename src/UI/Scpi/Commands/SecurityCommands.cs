namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
    using System;
    using Agilent.Cdf.Api.Lxi;
    using Agilent.Cdf.Api.UI.UIAdapters;

    /// <summary>
    /// :SYSTem:COMMunicate:LAN:CPASsword, the password that protects the LAN configuration. It is
    /// the password of the LXI LAN configuration pages.
    /// </summary>
    internal sealed class SecurityCommands : ScpiCommands
    {
        private SecurityCommands(ScpiTree scpiTree)
            : base(scpiTree, "SYSTem:COMMunicate:LAN")
        {
        }

        /// <summary>
        /// Adds :SYSTem:COMMunicate:LAN:CPASsword ["&lt;password&gt;"[,"&lt;password&gt;"]] to the tree.
        /// </summary>
        internal static void AddSecurityNodes(ScpiTree scpiTree)
        {
            SecurityCommands instance = new SecurityCommands(scpiTree);

            StringParameter password = new StringParameter(new StringDataElement(string.Empty));
            password.IsOptional = true;
            StringParameter confirmation = new StringParameter(new StringDataElement(string.Empty));
            confirmation.IsOptional = true;
            CommandUIAction action = new CommandUIAction(new PasswordHandler(ChangePassword), null,
                new DataElement[] { password.DataElement, confirmation.DataElement });
            ScpiCommand command = new ScpiCommand(new ScpiParameter[] { password, confirmation }, action);
            instance.ParentNode.AddChild(new ScpiNode("CPASsword", command, null));
        }

        private delegate void PasswordHandler(string password, string confirmation);

        /// <summary>
        /// With the password given twice, the LAN configuration gets that password and is locked.
        /// With no password the protection is turned off. With one password that matches, the
        /// LAN configuration is unlocked; a wrong one leaves it as it is.
        /// </summary>
        private static void ChangePassword(string password, string confirmation)
        {
            if (password.Length == 0)
            {
                LxiRequired.PasswordCheck = false;
            }
            else if (confirmation.Length == 0)
            {
                if (password != LxiRequiredSupport.Password)
                {
                    throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue);
                }
                LxiRequired.PasswordCheck = false;
            }
            else
            {
                if (password != confirmation)
                {
                    throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue);
                }
                LxiRequiredSupport.Password = password;
                LxiRequired.PasswordCheck = true;
                LxiRequiredSupport.SaveLxiSettings();
            }
        }
    }
}
