using System;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// This type describes the syntax/semantics and values of a particular unit of a parameter.
    /// </summary>
    public class UnitParameter : EnumParameter
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitParameter"/> class.
        /// </summary>
        /// <param name="dataElement">The data element that stores the values of this parameter.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataElement"/> is <see langword="null"/>.</exception>
        public UnitParameter(EnumDataElement dataElement)
            : base(dataElement)
        {
        }
    }
}
