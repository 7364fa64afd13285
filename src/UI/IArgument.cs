namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The view of a data element that actions and transactions use: the value in its external
	/// (downcast) form, and the conversions between that form and the stored one.
	/// </summary>
	internal interface IArgument
	{
		/// <summary>
		/// The current value in its downcast form.
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Converts a downcast value into the stored form.
		/// </summary>
		object Upcast(object value);

		/// <summary>
		/// Converts a stored value into its downcast form.
		/// </summary>
		object Downcast(object value);
	}
}
