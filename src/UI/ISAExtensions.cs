using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Extensions of the data elements for the instrument application: they change settings that
	/// are otherwise fixed at construction.
	/// </summary>
	public interface ISAExtensions
	{
		/// <summary>
		/// Lowers the minimum of a numeric suffix to zero.
		/// </summary>
		void SetNumericSuffixMinimumToIllegalValueOfZero();

		/// <summary>
		/// Constrains a value, reporting to <paramref name="sessionId"/>.
		/// </summary>
		object Constrain(object valueToConstrain, SessionId sessionId, bool hack);

		/// <summary>
		/// Constrains and stores a value, returning the value stored.
		/// </summary>
		object ConstrainAndSetValue(object value);

		/// <summary>
		/// Replaces the internal unit of a fixed-unit element.
		/// </summary>
		void SetInternalUnit(Enum unit);

		/// <summary>
		/// Replaces the accuracy (and the precision) of a numeric element.
		/// </summary>
		void SetAccuracy(Accuracy accuracy);

		/// <summary>
		/// Replaces the precision of a numeric element.
		/// </summary>
		void SetPrecision(Precision precision);
	}
}
