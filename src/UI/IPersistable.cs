namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The view of a data element that save and recall use.
	/// </summary>
	internal interface IPersistable
	{
		/// <summary>
		/// The stored value, read while saving and written while recalling.
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// The stored factory default value.
		/// </summary>
		object FactoryDefaultValue { get; }
	}
}
