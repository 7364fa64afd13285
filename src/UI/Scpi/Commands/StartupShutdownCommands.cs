/*
 * Adds two SCPI commands, PDOWn and PUP, that cannot be queried and that shut down or reboot the
 * system through PowerManagement. Each command takes one optional enumerated force flag whose data
 * element is created holding Normal. The command action hands that element's value to the handler.
 */
using System;

using Agilent.Cdf.Api.SystemManagement;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
	internal sealed class StartupShutdownCommands : ScpiCommands
	{
		/// <summary>
		/// Instances are created only inside AddStartupShutdownNodes, and ParentNode comes from the
		/// base set up with "SYSTem".
		/// </summary>
		private StartupShutdownCommands(ScpiTree scpiTree)
			: base(scpiTree, "SYSTem")
		{
		}


		internal static void AddStartupShutdownNodes(ScpiTree scpiTree)
		{
			StartupShutdownCommands commands =
				new StartupShutdownCommands(scpiTree);
			AddEnumParameterNoQueryCommand(commands.ParentNode, "PDOWn",
				new ShutdownHandler(commands.DoShutdown));
			AddEnumParameterNoQueryCommand(commands.ParentNode, "PUP",
				new ShutdownHandler(commands.DoReboot));
		}


		/// <summary>
		/// The delegate must take a single ShutdownForceFlag, because the action binds it to this
		/// command's only parameter element.
		/// </summary>
		private static void AddEnumParameterNoQueryCommand(ScpiNode parentNode, 
			string nodeName, Delegate @delegate)
		{
			EnumParameter toUseParameter = new EnumParameter(
				new EnumDataElement(PowerManagement.ShutdownForceFlag.Normal));
			toUseParameter.IsOptional = true;
			CommandUIAction action = new CommandUIAction(@delegate, null,
				toUseParameter.DataElement);

			ScpiParameter[] commandParameters = new ScpiParameter[1];
			commandParameters[0] = toUseParameter;
			ScpiCommand command = new ScpiCommand(commandParameters,
				action);

			parentNode.AddChild(nodeName, command, null);
		}


		private delegate void ShutdownHandler(PowerManagement.ShutdownForceFlag force);


		private void DoShutdown(PowerManagement.ShutdownForceFlag force)
		{
			PowerManagement.ShutdownSystem(force);
		}


		private void DoReboot(PowerManagement.ShutdownForceFlag force)
		{
			PowerManagement.RebootSystem(force);
		}
	}
}
