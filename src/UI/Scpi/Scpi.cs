using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Xml.XPath;
using System.IO;
using System.Net;
using System.Resources;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI.Gui;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>Provides access to constants and general Scpi specified properties.</summary>
	public static class Scpi
	{
		/// <summary>The minimumerical value for Scpi error and event queue.</summary>
		public const int MinErrorValue = short.MinValue;
		/// <summary>The maximum numerical value for Scpi error and event queue.</summary>
		public const int MaxErrorValue = 32767;
		/// <summary>The invariant Scpi specified <see cref='CultureInfo'/>.</summary>
		public static CultureInfo CultureInfo = CultureInfo.InvariantCulture;
	}
}
