using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A stepping strategy for sequences that are Logarithmic in nature.  This 
	/// includes sequences that are linear when plotted on a Logarithmic graph, 
	/// such as Frequency.
	/// </summary>
	public class LogarithmicSequenceProvider : NumericStepProvider, INumericSequenceProvider, INumericStepProvider, INumericQuantizationProvider
	{
		/// <summary>
		/// The number of points per decade in the sequence.  This could also 
		/// represent the number of values for each integer multiple for a 
		/// Logarithmic scale.
		/// </summary>
		private int m_pointsPerDecade;

		/// <summary>
		/// Creates a new instance of a LogarithmicSequenceProvider.
		/// </summary>
		/// <param name="pointsPerDecade">The number of points per decade in the 
		/// sequence.</param>
		/// <param name="accuracy">The accuracy to use in this sequence.  If this 
		/// is specified, it will cause the stepping to not occur if the first 
		/// step yeilds the same value in this accuracy, or to round bumps to the 
		/// nearest normalized value when the current value is no longer accurate 
		/// to this accuracy.</param>
		public LogarithmicSequenceProvider(int pointsPerDecade, Accuracy accuracy) : base(accuracy)
		{
			// Not validated; zero or a negative count gives a division by zero or a reversed
			// sequence in GetNextValue.
			m_pointsPerDecade = pointsPerDecade;
		}

		/// <summary>
		/// Creates a new instance of a LogarithmicSequenceProvider.
		/// </summary>
		/// <param name="pointsPerDecade">The number of points per decade in the 
		/// sequence.</param>
		public LogarithmicSequenceProvider(int pointsPerDecade) : this(pointsPerDecade, null)
		{
		}

		/// <summary>
		/// Gets or sets the number of points per decade in the 
		/// <see cref="LogarithmicSequenceProvider"/> sequence.  This could also 
		/// represent the number of values for each integer multiple for a 
		/// Logarithmic scale.
		/// </summary>
		public int PointsPerDecade
		{
			get { return m_pointsPerDecade; }
			set
			{
				// The event fires only on a real change, so setting the same count twice notifies
				// once.
				if (value != m_pointsPerDecade)
				{
					m_pointsPerDecade = value;
					OnPointsPerDecadeChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raised when the <see cref="PointsPerDecade"/> has changed.
		/// </summary>
		public event EventHandler PointsPerDecadeChanged;

		/// <summary>
		/// Called when <see cref="PointsPerDecadeChanged"/> is raised.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event 
		/// data.</param>
		protected virtual void OnPointsPerDecadeChanged(EventArgs e)
		{
			if (PointsPerDecadeChanged != null)
			{
				PointsPerDecadeChanged(this, e);
			}
		}
		
		/// <summary>
		/// Gets the next value in the sequence based on the current value and 
		/// number of steps to take.  The sign of the step count determines the 
		/// step direction.
		/// </summary>
		/// <param name="currentValue">The current value of the primitive.</param>
		/// <param name="stepCount">The direction and number of steps to go from 
		/// the current value.</param>
		/// <returns>The new value.</returns>
		public override double GetNextValue(double currentValue, int stepCount)
		{
			// Test for positive/negative infinity and NaN.  Do not step if the 
			// number is infinite or not a number to.
			if (Double.IsInfinity(currentValue) || Double.IsNaN(currentValue))
			{
				// Infinity and NaN come back unchanged, because Log10 and Pow would not give a
				// usable point for them.
				return currentValue;
			}

			// Get the sign for the number.
			bool isNegative = currentValue < 0;
			
			// Convert the number to its absolute value (take the sign out).
			if (isNegative)
			{
				// Stepping works on the magnitude and the sign is put back at the end, so negative
				// values step symmetrically about zero. Zero gives Log10 of negative infinity and
				// comes back unchanged.
				currentValue = Math.Abs(currentValue);
			}

		    // Convert the value to its Log10 representation.
			double nextPosition = Math.Log10(currentValue);

			// Adjust for the number of points per order of magnitude.
			nextPosition *= PointsPerDecade;

			// Determine factor value to account for when rounding to the nearest
			// point.
			if ((stepCount == 0) || ((Accuracy != null) && (currentValue == Adjust(currentValue)))) 			
			{
				// Rounding to the nearest point is used for a zero step, or when the value already
				// sits on the accuracy grid. For example, with 10 points per decade 1.99 gives
				// position 2.99, which rounds to 3, so a step of +1 lands on 4, about 2.51,
				// instead of repeating a point.
				nextPosition = (stepCount >= 0) ?
					Math.Floor(nextPosition + 0.5) :
					Math.Ceiling(nextPosition - 0.5);
			}
			else
			{
				// A value off the accuracy grid is first moved to the sequence point on the side
				// of the step, Floor going up and Ceiling going down, so the step is measured from
				// that point and never jumps past it.
				nextPosition = (stepCount >= 0) ? 
					Math.Floor(nextPosition) : Math.Ceiling(nextPosition);
			}

			// Perform the step.
			nextPosition += stepCount;

			// Convert the stepped value back into the normalized form.
			nextPosition /= PointsPerDecade;
			
			// Raise the value to the power of 10.
			nextPosition = Math.Pow(10, nextPosition);

			// Round the value based on the current accuracy.
			nextPosition = Adjust(nextPosition);

			// Restore the original sign.
			if (isNegative)
			{
				nextPosition = -nextPosition;
			}

			// With stepCount 0 this is the value rounded to the nearest sequence point, which is
			// what AdjustValue returns.
			return nextPosition;
		}

		/// <summary>
		/// Adjusts the specified double value to adhere to accuracy standards.
		/// </summary>
		/// <param name="currentValue">The value to be adjusted.</param>
		/// <returns>The adjusted value or the original value if no adjustments 
		/// were necessary.</returns>
		public double AdjustValue(double currentValue)
		{
			// Quantizing is a zero-length step: the value moves to the nearest sequence point and
			// is then rounded to the accuracy.
			return GetNextValue(currentValue, 0);
		}
	}
}
