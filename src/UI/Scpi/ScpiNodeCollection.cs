using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// The children of a <see cref="ScpiNode"/>, in the order they were added.
    /// </summary>
    public class ScpiNodeCollection : Collection<ScpiNode>
    {
    }
}
