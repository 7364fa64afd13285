using System;

using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI
{
    #region ExplicitSequence
    /// <summary>
    /// Represents a set of values to be used in constructing an
    /// ExplicitSequenceProvider.
    /// </summary>
    /// <remarks>
    /// An ExplicitSequence is a sorted list of numbers; each value must not be less than the previous value.
    /// 
    /// A value is quantized to the list entry whose midpoint range contains it.  If the values appear
    /// logarithmically distributed, the midpoints are geometric, otherwise they are arithmetic.
    /// 
    /// For a non-stepped move (that is, stepCount==0), a value outside the list's bounds is returned unchanged.
    /// </remarks>
    public class ExplicitSequence
    {
        private bool m_wrap;
        private double[] m_values;
        private double[] m_midPoints;
        private readonly int m_length;

        /// <summary>
        /// skip keeps every skip-th value, and the length must be a multiple of skip. An empty
        /// array makes m_values[0] throw IndexOutOfRangeException, and a skip of 0 throws
        /// DivideByZeroException.
        /// </summary>
        private ExplicitSequence(double[] values, bool wrap, int skip)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (values.Length % skip != 0)
            {
                throw new ArgumentOutOfRangeException("skip");
            }
            m_length = values.Length / skip;
            m_values = new double[m_length];
            for (int i = 0; i < m_length; i++)
            {
                m_values[i] = values[i * skip];
                if (i > 0 && m_values[i - 1] > m_values[i])
                {
                    throw Agilent.Cdf.Api.Portability.Utilities.CreateArgumentOutOfRangeException("values", values[i],
                                                                                                  "Each value must be greater than the previous value");
                }
            }
            values = null;

            double lowVal = m_values[0];
            double highVal = m_values[m_length - 1];

            double thisHighVal;
            if (wrap)
            {
                // With wrap set, the point above the last entry is ten times the first entry, a
                // decade, and the list must reach at least that far.
                thisHighVal = 10.0 * lowVal;
                if (thisHighVal > highVal)
                {
                    throw new ArgumentOutOfRangeException("wrap");
                }
            }
            else
            {
                thisHighVal = double.PositiveInfinity;
            }

            m_wrap = wrap;

            // If the values appear logarithmic, use geometric midpoints.
            m_midPoints = new double[m_length];
            // The test for a logarithmic list is whether the middle entry sits below 45% of the
            // span. For example, 1, 10 and 100 gives 9/99 ≈ 0.09, which counts as logarithmic,
            // while 1, 2 and 3 gives 0.5, which does not. A list whose values are all equal
            // divides 0 by 0, and NaN < 0.45 is false, so it is treated as arithmetic.
            bool logarithmic = (m_values[m_length / 2] - lowVal) / (highVal - lowVal) < 0.45;
            // The loop walks from the top down, so that each midpoint lies between an entry and
            // the entry above it. The last entry pairs with +infinity, which gives an infinite
            // midpoint, so every finite value is caught by the last entry at the latest. For
            // example, entries 1 and 10 with geometric midpoints give a boundary of about 3.16
            // between them.
            for (int i = m_length - 1; i >= 0; i--)
            {
                double thisVal = m_values[i];
                if (logarithmic)
                {
                    if (thisVal <= 0.0)
                    {
                        // This check sits in the logarithmic branch only, after values has been
                        // set to null, so the value reported here is null.
                        throw Agilent.Cdf.Api.Portability.Utilities.CreateArgumentOutOfRangeException("values", values,
                                                                                                      "All values in a logarithmic sequence must be >= 0.");
                    }
                    m_midPoints[i] = Math.Exp((Math.Log(thisVal) + Math.Log(thisHighVal)) / 2.0);
                }
                else
                {
                    m_midPoints[i] = (thisVal + thisHighVal) / 2.0;
                }
                thisHighVal = thisVal;
            }
        }

        /// <summary>
        /// Construct an ExplicitSequence.
        /// </summary>
        /// <param name="values">values to be included in the sequence</param>
        public ExplicitSequence(double[] values) : this(values, false, 1) { }

        /// <summary>
        /// Returns the next value the sequence, given the current value and the number of steps.
        /// </summary>
        /// <param name="currentValue">the starting point of the calculation</param>
        /// <param name="stepCount">the nuber of steps from the <i>currrentValue</i>
        /// to the next value</param>
        /// <returns>the next value the sequence</returns>
        internal double GetNextValue(double currentValue, int stepCount)
        {
            return ComputeNextValue(currentValue, stepCount);
        }


        /// <summary>
        /// Returns the next value in the sequence, given the current value and the number of steps.
        /// </summary>
        /// <param name="currentValue">the starting point of the calculation</param>
        /// <param name="stepCount">the number of steps from the <i>currrentValue</i>
        /// to the next value</param>
        /// <returns>the next value the sequence</returns>
        private double ComputeNextValue(double currentValue, int stepCount)
        {
            #region Special case - stepCount == 0
            if (stepCount == 0)
            {
                // A value outside the list with no step is returned unchanged; any nonzero step
                // first snaps the value into the list.
                if (currentValue < m_values[0] || currentValue > m_values[m_length - 1])
                {
                    // NON-OBVIOUS! For stepCount == 0, do not do any modify currentValue, if it is outside the bounds.
                    return (currentValue);
                }
            } 
            #endregion

            int i = 0;
            for (; i < m_length; i++)
            {
                if (currentValue < m_midPoints[i])
                {
                    break;
                }
            }

            // Index i is the entry whose midpoint range holds currentValue. The step is added and
            // the result clamped to the list, so from entry 2 of 5 a step of +10 lands on entry 4
            // and a step of -10 lands on entry 0.
            long idxToReturn = checked(i + stepCount);
            idxToReturn = Math.Min(idxToReturn, (long)checked(m_length - 1));
            idxToReturn = Math.Max(idxToReturn, 0);
            return m_values[idxToReturn];

        }
    } 
    #endregion

    #region ExplicitSequenceProvider
    /// <summary>
    /// Provides an enumerator for an explicit, sorted sequence of values.
    /// </summary>
    public class ExplicitSequenceProvider : INumericSequenceProvider, INumericStepProvider, INumericQuantizationProvider
    {
        #region Fields
        private ExplicitSequence m_table;
        #endregion

        #region Constructor
        public ExplicitSequenceProvider(ExplicitSequence table)
        {
            m_table = table;
        }
        #endregion

        #region INumericSequenceProvider Members
        public double GetNextValue(double currentValue, int stepCount)
        {
            return m_table.GetNextValue(currentValue, stepCount);
        }

        #endregion

        #region INumericQuantizationProvider Members

        /// <summary>
        /// Quantizes a value by asking for a zero-length step, so values outside the list come back
        /// unchanged.
        /// </summary>
        public double AdjustValue(double currentValue)
        {
            return GetNextValue(currentValue, 0);
        } 

        #endregion
    }
    #endregion
}
