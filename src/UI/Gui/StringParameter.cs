using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>Represents a GUI parameter of type <see cref='StringDataElement'/>.</summary>
	public class StringParameter : GuiParameter
	{
		internal StringParameter(StringDataElement dataElement, SessionId sessionId, DisableGroup disableGroup, AsynchronousDisableGroupMember disableGroupMember)
			: base(dataElement, sessionId, disableGroup, disableGroupMember)
		{

			// Strings are shown with the G format in the parameter's culture.
			Adapter = new TextUIAdapter(dataElement, "G", Culture);
		}

		/// <summary>Creates a new parameter with a given StringDataElement.</summary>
		/// <param name='dataElement'>The associated data element</param>
		public StringParameter(StringDataElement dataElement, SessionId sessionId)
			: this(dataElement, sessionId, null, null)
		{
		}

		/// <summary>Creates a new parameter with a given StringDataElement and a <see cref='DisableGroup'/>.  Adds the dataElement
		/// to the disable group as a standard <see cref='DisableGroupMember'/></summary>
		/// <param name='dataElement'>The associated data element</param>
		/// <param name='disableGroup'>The disable group the data element belongs to</param>
		public StringParameter(StringDataElement dataElement, SessionId sessionId, DisableGroup disableGroup)
			: this(dataElement, sessionId, disableGroup, null)
		{
			// The chained constructor has already built the base parameter, so it is disposed
			// before throwing to release whatever the base set up.
			if (disableGroup == null)
			{
				Dispose();
				throw new ArgumentNullException("disableGroup");
			}
		}

		/// <summary>Creates a new parameter with a given StringDataElement and a <see cref='AsynchronousDisableGroupMember'/></summary>
		/// <param name='dataElement'>The associated data element</param>
		/// <param name='disableGroupMember'>The <see cref='AsynchronousDisableGroupMember'/> </param>
		public StringParameter(StringDataElement dataElement, SessionId sessionId, AsynchronousDisableGroupMember disableGroupMember)
			: this(dataElement, sessionId, null, disableGroupMember)
		{
			// Same as above: dispose the partly built parameter before rejecting a null member.
			if (disableGroupMember == null)
			{
				Dispose();
				throw new ArgumentNullException("disableGroupMember");
			}
		}

		/// <summary>This method can be used to generate <see cref='ParameterValueSetRequest'/> values, which can be used
		/// with <see cref='GuiStatusSystem'/> class' <see cref='GuiStatusSystem.ProcessSets'/> method.</summary>
		/// <param name='s'>System string being set to the GUI parameter.</param>
		/// <returns>A <see cref='ParameterValueSetRequest'/> that can be used by the <see cref='GuiStatusSystem'/>
		/// for bulk processing</returns>
		public ParameterValueSetRequest CreateValueSetRequest(string s)
		{
			CheckDisposed();

			// The trailing true is passed to ParameterValueSetRequest. Through the base class it
			// is presumably the continueOnFail flag.
			return new ParameterValueSetRequest(DataElement, s, true);
		}
	}
}
