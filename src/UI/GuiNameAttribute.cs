using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>Custom attribute to specify the name shown on the screen for an enum member.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public sealed class GuiNameAttribute : EnumNameAttribute
	{
		/// <summary>Constructor: the one name serves as both the short and the long form.</summary>
		public GuiNameAttribute(string name)
			: base(name, name)
		{
		}

		/// <summary>Constructor with a short and a long form.</summary>
		public GuiNameAttribute(string shortForm, string longForm)
			: base(shortForm, longForm)
		{
		}
	}
}
