namespace Agilent.Cdf.Api.Diagnostics
{
	/// <summary>
	/// A trace source for the framework's debug output.
	/// </summary>
	public class DebugSource : TraceSource
	{
		bool m_displayNewlines ;

		public DebugSource( string name ) : base( name ) { }

		/// <summary>
		/// Gets or sets whether newlines in traced data are shown rather than acted on.
		/// </summary>
		public bool DisplayNewlines
		{
			get { return m_displayNewlines ; }
			set { m_displayNewlines = value ; }
		}
	}
}
