/*
 * A response request whose response is its data element's current value, read from the transaction
 * passed in.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class ValueResponseRequest : ResponseRequest
	{
        internal ValueResponseRequest(DataElement dataElement): base(dataElement)
		{
			
		}

        override internal void BuildResponse(UITransaction t)
		{
            Response = t.GetValue(this.DataElement);
        }
    }
}
