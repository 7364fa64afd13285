namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Represents a request for the factory default value of a DataElement.
    /// </summary>
    public class DefValueResponseRequest : ResponseRequest
    {
        internal DefValueResponseRequest(DataElement dataElement)
            : base(dataElement)
        {
            // Do nothing.
        }

        internal override void BuildResponse(UITransaction t)
        {
            // The stored factory default is passed through Downcast to get the argument's own
            // type.
            Response = ((IArgument)DataElement).Downcast(((IPersistable)DataElement).FactoryDefaultValue);
        }
    }
}
