using System.Globalization;
using System.Resources;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// A resource manager whose resources are their own names, so a message text registered as a
	/// resource id is its own message.
	/// </summary>
	internal class FakeResourceManager : ResourceManager
	{
		private static ResourceManager s_resourceManager = new FakeResourceManager();

		/// <summary>Gets the one instance.</summary>
		public static ResourceManager ResourceManager
		{
			get { return s_resourceManager; }
		}

		/// <summary>Returns the name itself, in every culture.</summary>
		public override string GetString(string name, CultureInfo culture)
		{
			return name;
		}
	}
}
