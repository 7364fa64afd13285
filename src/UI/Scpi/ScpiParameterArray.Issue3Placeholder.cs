// TEMPORARY placeholder, to be deleted when issue 6 builds src/UI/Scpi/ScpiParameterArray.cs (the two then
// clash, CS0101). UIAction.cs:542 tests "is ScpiParameterArray.ParameterDataElement", a class of the SCPI
// engine (issue 6), which the data-element issue (3) must build before; this empty type lets that test
// compile and be false until then. It holds no logic.
namespace Agilent.Cdf.Api.UI.Scpi
{
	public class ScpiParameterArray
	{
		internal abstract class ParameterDataElement : DataElement
		{
			private ParameterDataElement() : base(new object()) { }
		}
	}
}
