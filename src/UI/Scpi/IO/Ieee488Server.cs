using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.Scpi;
using StatusCodes = Agilent.Cdf.Api.UI.Scpi.IO.LdsIoAdapter.StatusCodes;
using Agilent.Cdf.Api.UI.Scpi.IO;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// All ScpiServers that handle input from Ieee488 devices should inherit from 
	/// this class in order to share common Ieee488 errors.
	/// 
	/// @since Agilent VISA Library 4.0
	/// </summary>
	public abstract class Ieee488Server : ScpiServer
	{
		/// <summary>
		/// Adds no members of its own. It exists as the common base type for IEEE 488 style
		/// servers.
		/// </summary>
		protected Ieee488Server()
		{
		}
	}
}
