namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A list data element holding a nondecimal (#H, #Q or #B) number, as wide as its default
	/// value.
	/// </summary>
	public class NondecimalDataElement : ListDataElement
	{
		/// <summary>
		/// Creates an element whose value is <paramref name="defaultValue"/>; its element type
		/// and length fix the width of every value.
		/// </summary>
		public NondecimalDataElement(NondecimalValue defaultValue)
			: base(defaultValue)
		{
		}

		/// <summary>
		/// The stored factory default value.
		/// </summary>
		internal new NondecimalValue FactoryDefaultValue
		{
			get { return (NondecimalValue)base.FactoryDefaultValue; }
		}
	}
}
