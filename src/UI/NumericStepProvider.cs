using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// The base class from which all NumericStepProviders should be derived.  
    /// This provides basic support for accuracy and provides a base 
    /// implementation of the INumericStepProvider interface.
    /// </summary>
    public abstract class NumericStepProvider : INumericStepProvider
    {
        /// <summary>
        /// The accuracy for the provider.
        /// </summary>
        private Accuracy m_accuracy;
        
        /// <summary>
        /// This method must be overridden in derived classes to provide the 
        /// specific stepping behavior required.
        /// </summary>
        /// <param name="currentValue">The current value of the primitive.</param>
        /// <param name="stepCount">The direction and number of steps to go from the 
        /// current value.</param>
        /// <returns>The new value.</returns> 
        public abstract double GetNextValue(double currentValue, int stepCount);
            
        /// <summary>
        /// Creates a new INumericStepProvider of the specified accuracy.
        /// </summary>
		/// <param name="accuracy">The accuracy of the provider.</param>
        protected NumericStepProvider(Accuracy accuracy)
        {
            // A null accuracy is allowed and means values pass through Adjust unchanged.
            m_accuracy = accuracy;
        }

        /// <summary>
        /// Returns a value representing the closest mathematical representation 
        /// of the value given the currently specified Accuracy for this instance
        /// or the original value if no accuracy is specified for this instance.
        /// </summary>
        /// <param name="currentValue">The value to be adjusted for its 
        /// mathematical closeness to the Accuracy for this instance.</param>
        /// <returns>Either a closest mathematically represented value in 
        /// relation to this instance's Accuracy or the original value if no 
        /// Accuracy has been specified for the instance.</returns>
        protected double Adjust(double currentValue)
        {
            if (m_accuracy != null)
            {
				// The invariant culture keeps the decimal form the same whatever the thread
				// culture, so rounding does not depend on the machine's locale.
				DecimalString ds = new DecimalString(currentValue, CultureInfo.InvariantCulture);
                // Rounding works on the decimal form, not the binary double, so a value such as
                // 0.1 stays 0.1 rather than being rounded from its nearest binary value.
                ds.Round(m_accuracy);
                currentValue = ds.ToDouble();
            }
            return currentValue;
        }
            
        /// <summary>
        /// Accuracy defines the level at which a value will be kept during 
        /// stepping.
        /// </summary>
        public Accuracy Accuracy
        {
            get { return m_accuracy; }
            set
            {
                // Reference comparison: assigning the same instance again raises no event, while a
                // different but equal Accuracy instance still does.
                if (!object.ReferenceEquals(value, m_accuracy))
                {
                    m_accuracy = value;
                    OnAccuracyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the <see cref="Accuracy"/> is changed.
        /// </summary>
        public event EventHandler AccuracyChanged;

        /// <summary>
        /// Called when the <see cref="AccuracyChanged"/> event is raised.
        /// </summary>
        /// <param name="e">The event args for the <see cref="AccuracyChanged"/>
        /// event.</param>
        protected virtual void OnAccuracyChanged(EventArgs e)
        {
            // With no subscribers the event field is null, so it is checked before raising.
            if (AccuracyChanged != null)
            {
                AccuracyChanged(this, e);
            }
        }
    }
}
