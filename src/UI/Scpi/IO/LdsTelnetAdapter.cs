/*
 * Hands the given driver handle straight to the base adapter, which does all the work.
 */
namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	internal class LdsTelnetAdapter : LdsIoAdapter
	{
		public LdsTelnetAdapter(int handle) : base(handle)
		{
		}
	}
}
