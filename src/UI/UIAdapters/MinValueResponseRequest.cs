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

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class MinValueResponseRequest : ResponseRequest
	{
		internal MinValueResponseRequest(DoubleDataElement dataElement)
			: base(dataElement)
		{
		}
		/// <summary>
		/// An int element reports its own MinValue, and any other element is treated as a
		/// DoubleDataElement.
		/// </summary>
		internal override void BuildResponse(UITransaction t)
		{
			if (DataElement is IntDataElement)
			{
				Response = ((IntDataElement)DataElement).MinValue;
			}
			else
			{
				Response = ((DoubleDataElement)DataElement).MinValue;
			}
		}
	}
}
