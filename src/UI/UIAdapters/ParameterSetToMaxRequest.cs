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
	public class ParameterSetToMaxRequest : ParameterSetRequest
	{
		private DoubleDataElement m_dataElement;
		internal ParameterSetToMaxRequest(DoubleDataElement dataElement, bool continueOnFail)
			: base(continueOnFail)
		{
			this.m_dataElement = dataElement;
		}

		/// <summary>
		/// Always proposes the element's MaxValue, so the request is marked successful without
		/// checking the current value.
		/// </summary>
		internal override void AddProposedValue(UITransaction t)
		{
			t.AddValue(m_dataElement, m_dataElement.MaxValue);
			m_setOk = true;
		}
	}
}
