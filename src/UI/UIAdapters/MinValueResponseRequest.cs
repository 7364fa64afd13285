/*
 * Answers a query for a numeric element's lower limit, read from the element's MinValue as int or
 * double, not from the transaction.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class MinValueResponseRequest : ResponseRequest
	{
		internal MinValueResponseRequest(DoubleDataElement dataElement)
			: base(dataElement)
		{
		}
		internal override void BuildResponse(UITransaction t)
		{
			if (DataElement is IntDataElement)
			{
				Response = ((IntDataElement)DataElement).MinValue;
			}
			else
			{
				Response = ((DoubleDataElement)DataElement).MinValue;
			}
		}
	}
}
