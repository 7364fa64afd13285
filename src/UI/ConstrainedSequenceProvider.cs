using System;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// Implements a enumeration strategy comprised of a sequence modifier and a (constraining) sequence terminator.
    /// </summary>

    public class ConstrainedSequenceProvider : INumericSequenceProvider, INumericStepProvider, INumericQuantizationProvider
    {
        private INumericSequenceProvider m_sequenceProvider;
        private DoubleDataElement m_constraintsProvider;


        /// <summary>
        /// Constructs a provider from a "base" sequence provider, whose values are then
        /// constrained by a "terminating" data element.
        /// </summary>
        /// <param name="sequenceProvider">the base sequence provider</param>
        /// <param name="constraintsProvider">the data element whose constraints are applied</param>
        public ConstrainedSequenceProvider(INumericSequenceProvider sequenceProvider, 
                DoubleDataElement constraintsProvider)
        {
            if (sequenceProvider == null)
            {
                throw new ArgumentNullException("sequenceProvider");
            }
            if (constraintsProvider == null)
            {
                throw new ArgumentNullException("constraintsProvider");
            }
            m_sequenceProvider = sequenceProvider;
            m_constraintsProvider = constraintsProvider;
        }


        /// <summary>
        /// Returns the next value in the comprised sequence, given the current value and the number of steps.
        /// </summary>
        /// <param name="currentValue">the current value, the starting point of the</param>
        /// <param name="stepCount">the number of steps from the <i>currrentValue</i>
        /// to the next value</param>
        /// <returns>the next value</returns>
        public double GetNextValue(double currentValue, int stepCount)
        {
            double returnValue = m_sequenceProvider.GetNextValue(currentValue, stepCount);
            // Constrain runs with the discard session, so the limits are applied without a calling
            // session.
            returnValue = m_constraintsProvider.Constrain(returnValue, SessionId.DiscardSessionId);
            return returnValue;
        }

        /// <summary>
        /// A base provider that knows how to quantize is used directly and its result is then constrained;
        /// otherwise the value goes through a zero-length step and is then constrained.
        /// </summary>
        public double AdjustValue(double currentValue)
        {
            INumericQuantizationProvider iAdjuster = m_sequenceProvider as INumericQuantizationProvider;
            if (iAdjuster != null)
            {
                return m_constraintsProvider.Constrain(iAdjuster.AdjustValue(currentValue), SessionId.DiscardSessionId);
            }
            return GetNextValue(currentValue, 0);
        }
    }
}
