using System.Resources;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// Data Element class for electrical resistance in Ohms.
    /// </summary>
    public class ImpedanceDataElement : FixedUnitDataElement
    {

        #region CTOR

        /// <summary>
        /// This constructor defines an impedance data element with constraints, NaN handling and the specified accuracy.
        /// </summary>
        /// <param name="defaultValue">Default value</param>
        /// <param name="accuracy">Number of places after the decimal.</param>
        /// <param name="nanAllowed">Can NaN (invalid number) be the data base value?</param>
        /// <param name="minConstraint">Minimum value constraint in base units</param>
        /// <param name="maxConstraint">Maximum value constraint in base units</param>
        public ImpedanceDataElement(double defaultValue, Accuracy accuracy,
                                bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : base(defaultValue, typeof(ImpedanceUnit), accuracy, nanAllowed, minConstraint, maxConstraint)
        {
        }

        /// <summary>
        /// This constructor defines an impedance data element with constraints and the specified accuracy.
        /// </summary>
        /// <param name="defaultValue">Default value</param>       
        /// <param name="accuracy">Number of places after the decimal.</param>
        /// <param name="minConstraint">Minimum value constraint in base units</param>
        /// <param name="maxConstraint">Maximum value constraint in base units</param>
        public ImpedanceDataElement(double defaultValue, Accuracy accuracy,                                    
            NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : this(defaultValue, accuracy, false , minConstraint, maxConstraint)
        {
        }

        /// <summary>
        /// This constructor defines an impedance data element without constraints and with the specified accuracy.
        /// </summary>
        /// <param name="defaultValue">Default value</param>        
        /// <param name="accuracy">Number of places after the decimal.</param>
        public ImpedanceDataElement(double defaultValue, Accuracy accuracy)
            : this(defaultValue, accuracy, false , double.NegativeInfinity, double.PositiveInfinity)
        {
        }

        #endregion
    }
}
