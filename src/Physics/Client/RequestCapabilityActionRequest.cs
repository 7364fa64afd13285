/*
 * Defines an action request whose Settings is always null, created under the
 * RequestCapabilityAction name.
 */
namespace Agilent.Cdf.Api.Physics.Client
{
	public class RequestCapabilityActionRequest : ActionRequest
	{
		#region C'tor/D'tor

		public RequestCapabilityActionRequest() : base( RequestName.RequestCapabilityAction )
		{
		}

		#endregion C'tor/D'tor

		public override ISettings Settings
		{
			get { return null; }
		}
	}
}
