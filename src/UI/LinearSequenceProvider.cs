/*
 * Snaps a value to the nearest multiple of StepValue, then moves it by whole steps; AdjustValue is
 * the zero-step case, so quantizing and stepping round alike.
 */
using System;

namespace Agilent.Cdf.Api.UI
{
	public class LinearSequenceProvider : NumericStepProvider, INumericSequenceProvider, INumericStepProvider, INumericQuantizationProvider
	{
		private double m_stepValue;
		public LinearSequenceProvider(double stepValue, Accuracy accuracy)
			: base(accuracy)
		{
			m_stepValue = stepValue;
		}
		public LinearSequenceProvider(double stepValue)
			: this(stepValue, null)
		{
		}
		public virtual double StepValue
		{
			get
			{
				return m_stepValue;
			}
			set
			{
				m_stepValue = value;
			}
		}

		public override double GetNextValue(double currentValue, int stepCount)
		{
			double v = currentValue;
			v /= StepValue;
			// A half step rounds up when stepping up or by zero, and down when stepping down: with
			// step 0.5, 1.25 gives 2.0 for +1, 1.5 for 0 and 0.5 for -1.
			v = stepCount >= 0 ? Math.Floor(v + 0.5) : Math.Ceiling(v - 0.5);
			v += stepCount;
			v *= StepValue;
			return Adjust(v);
		}

		public double AdjustValue(double currentValue)
		{
			return GetNextValue(currentValue, 0);
		}
	}
}
