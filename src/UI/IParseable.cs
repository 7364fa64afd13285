namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Tells a parser whether a character can start the text of a value.
	/// </summary>
	internal interface IParseable
	{
		/// <summary>
		/// True if <paramref name="ch"/> can be the first character of a value.
		/// </summary>
		bool IsValidFirstChar(char ch);
	}
}
