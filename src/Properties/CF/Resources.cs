using System.Globalization;
using System.Resources;

namespace Agilent.Cdf.Api.Properties.CF
{
	/// <summary>
	/// The texts the SCPI engine reports when its servers start and stop.
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager s_resourceManager = new ResourceManager("Agilent.Cdf.Api.Properties.CF.Resources", typeof(Resources).Assembly);

		/// <summary>
		/// "{0}" is the connection's name.
		/// </summary>
		internal static string ScpiConnectionAvailableShort
		{
			get { return s_resourceManager.GetString("ScpiConnectionAvailableShort", CultureInfo.CurrentUICulture); }
		}

		/// <summary>
		/// "{0}" is the connection's name, "{1}" where it is reached.
		/// </summary>
		internal static string ScpiConnectionAvailable
		{
			get { return s_resourceManager.GetString("ScpiConnectionAvailable", CultureInfo.CurrentUICulture); }
		}

		/// <summary>
		/// "{0}" is the connection's name, "{1}" why it could not start.
		/// </summary>
		internal static string ScpiConnectionNotAvailableWithError
		{
			get { return s_resourceManager.GetString("ScpiConnectionNotAvailableWithError", CultureInfo.CurrentUICulture); }
		}

		/// <summary>
		/// "{0}" is the connection's name.
		/// </summary>
		internal static string ScpiConnectionNotAvailable
		{
			get { return s_resourceManager.GetString("ScpiConnectionNotAvailable", CultureInfo.CurrentUICulture); }
		}
	}
}
