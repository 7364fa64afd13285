using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Gui parameter class for exposing/using a DoubleDataElement, such as a frequency or a power.
	/// </summary>
	/// <remarks>
	/// Besides setting a typed value, a numeric parameter steps the value and sets it to its maximum,
	/// minimum or default; <see cref="NumericTextBoxBridge"/> binds these to a text box.
	/// </remarks>
	public class NumericParameter : GuiParameter
	{
		internal NumericParameter(DoubleDataElement dataElement, SessionId sessionId, DisableGroup disableGroup, AsynchronousDisableGroupMember disableGroupMember) :
			base(dataElement, sessionId, disableGroup, disableGroupMember)
		{
			Adapter = new NumericUIAdapter(dataElement, "G", Culture);
		}

		/// <summary>
		/// Creates a Gui numeric parameter object for communicating with an instrument.
		/// </summary>
		/// <param name="dataElement">A DoubleDataElement</param>
		/// <param name="sessionId">A Gui Session Id object</param>
		public NumericParameter(DoubleDataElement dataElement, SessionId sessionId) : this(dataElement, sessionId, null, null)
		{}

		/// <summary>
		/// Creates a numeric parameter for Gui that has a <see cref="DisableGroup">DisableGroup</see>.
		/// </summary>
		public NumericParameter(DoubleDataElement dataElement, SessionId sessionId, DisableGroup disableGroup) : this(dataElement, sessionId, disableGroup, null)
		{
			if (disableGroup == null)
			{
				this.Dispose();
				throw new ArgumentNullException("disableGroup");
			}
		}

		/// <summary>
		/// Creates a numeric parameter for Gui that has an <see cref="AsynchronousDisableGroupMember">AsynchronousDisableGroupMember</see>.
		/// </summary>
		public NumericParameter(DoubleDataElement dataElement, SessionId sessionId, AsynchronousDisableGroupMember disableGroupMember) : this(dataElement, sessionId, null, disableGroupMember)
		{
			if (disableGroupMember == null)
			{
				this.Dispose();
				throw new ArgumentNullException("disableGroupMember");
			}
		}

		/// <summary>
		/// Returns the request that steps the value by n steps of the data element's step provider.
		/// </summary>
		public ParameterSetRequest CreateValueStepRequest(int n)
		{
			CheckDisposed();
			return new ParameterSetBySteppingRequest((NumericUIAdapter)Adapter, n, true);
		}

		/// <summary>
		/// Returns the request that sets the value to the data element's maximum.
		/// </summary>
		public ParameterSetRequest CreateSetToMaxRequest()
		{
			CheckDisposed();
			return new ParameterSetToMaxRequest((DoubleDataElement)DataElement, true);
		}

		/// <summary>
		/// Returns the request that sets the value to the data element's minimum.
		/// </summary>
		public ParameterSetRequest CreateSetToMinRequest()
		{
			CheckDisposed();
			return new ParameterSetToMinRequest((DoubleDataElement)DataElement, true);
		}
	}
}
