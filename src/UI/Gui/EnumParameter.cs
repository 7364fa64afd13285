using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Gui parameter class for exposing/using an EnumDataElement.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The Enumeration parameter is for use when you have discrete values to present to the user,
	/// and is better than using overlapped text strings.  Unlike doubles, which come with units,
	/// an EnumParameter can represent a very specific unit.  For example, some analyzers
	/// may provide a specific list of possible trigger types.  In this case, using an enumeration
	/// makes sense.  In contrast, the IF Bandwidth for the 89xx typically
	/// is from 1 Hz to 8 MHz, and most importantly this range varies slightly from 
	/// model to model.  In this case it may make sense to use a double parameter and simply
	/// constrain the set of values to some legal model-specific range.
	/// </para>
	/// <para>An EnumParameter is a synchrononous representation of a data element's state.
	/// It provides a method for communicating directly with a connected instrument.
	/// </para>
	/// </remarks>
	public class EnumParameter : GuiParameter
	{
		/// <summary>
		/// The base constructor runs first and registers the parameter, so every rejection below
		/// must dispose to undo that before throwing.
		/// </summary>
		internal EnumParameter(EnumDataElement dataElement, SessionId sessionId, DisableGroup disableGroup, AsynchronousDisableGroupMember disableGroupMember) :
			base(dataElement, sessionId, disableGroup, disableGroupMember)
		{
			// BooleanDataElement is an EnumDataElement, so the type check is needed here to reject
			// it.
			if (dataElement is BooleanDataElement)
			{
				this.Dispose();
				throw new ArgumentException("You can't pass a BooleanDataElement to an EnumParameter, " + "use a BooleanParameter instead", "dataElement");
			}
			// The adapter uses the "G" format and the culture captured by the base constructor; it
			// is created last, so it only exists on a successfully constructed object.
			Adapter = new EnumUIAdapter(dataElement, "G", Culture);
		}
		/// <summary>
		/// Creates a Gui enumeration parameter object for communicating with an instrument.
		/// </summary>
		/// <param name="dataElement">An EnumDataElement (or an IntegerDataElement)</param>
		/// <param name="sessionId">A Gui Session Id object</param>
		/// <remarks>
		/// <para>
		/// Creates a Gui enumeration parameter.  An enum parameter allows for one of a list
		/// of given fixed values, which can be indexed either by an integer position in the list
		/// or by and enum type that defines the available values in the enumeration data element.
		/// </para>
		/// <para>
		/// A Gui enumeration parameter can only refer to a EnumDataElement.  It is often used with a ListBox or ComboBox,
		/// since both of those controls can accept a list of values, and manage highlighting the
		/// selected value.</para>
		/// <para>
		/// <example>The Trigger Source enumeration in an analyzer has values of Free Run, Line,
		/// External 1, External 2, and Video.  The enumeration, and the IListSource
		/// versions of this parameter (found in <c>EnumUIAdapter.cs</c>) have those
		/// values, so you can display combo boxes with those values.
		/// </example>
		/// </para>
		/// <para>Adheres fully to the GUI data element pattern - See <c>DataElement.cs</c> for more
		/// information about that pattern.</para>
		/// <para>
		/// Relays actions to a DataElement, just like the command property
		/// and the query property.
		/// </para>
		/// </remarks>
		public EnumParameter(EnumDataElement dataElement, SessionId sessionId) : this(dataElement, sessionId, null, null)
		{}
		/// <summary>
		/// Create an enumeration parameter for Gui that has a <see cref="DisableGroup">DisableGroup</see>
		/// </summary>
		/// <param name="dataElement">an instance of <see cref="EnumDataElement"/> or an <see cref="IntegerDataElement"/></param>
		/// <param name="sessionId">The <see cref="SessionId"/> associated with this parameter</param>
		/// <param name="disableGroup">The <see cref="DisableGroup">DisableGroup</see> to which this enumeration parameter belongs</param>
		/// <remarks>
		/// <para>An enumeration parameter with a DisableGroup is the same as a normal enumeration parameter, with the 
		/// additional attribute of Disabling either itself, or, more commonly, other parameters, when its value
		/// is changed to a particular value.
		/// </para>
		/// <example>
		/// <para>In the 8562 ResBw parameter, setting the value of RESBW Auto to true actually allows for the setting
		/// of multiple other enumeration parameters.  Those parameters are also disabled when this parameter
		/// is changed.  The 8562 uses DisableGroups for that, as do most analyzers.</para>
		/// </example>
		/// </remarks>
		public EnumParameter(EnumDataElement dataElement, SessionId sessionId, DisableGroup disableGroup) : this(dataElement, sessionId, disableGroup, null)
		{
			// This overload requires a group; the chained constructor already subscribed and
			// registered, so the object is disposed before throwing.
			if (disableGroup == null)
			{
				this.Dispose();
				throw new ArgumentNullException("disableGroup");
			}
		}
		/// <summary>
		/// Create an enumeration parameter for GUI that has an <see cref="AsynchronousDisableGroupMember">AsynchronousDisableGroupMember</see>
		/// </summary>
		/// <param name="dataElement">an instance of <see cref="EnumDataElement"/> or an <see cref="IntegerDataElement"/></param>
		/// <param name="sessionId">The <see cref="SessionId"/> associated with this parameter</param>
		/// <param name="disableGroupMember">The <see cref="AsynchronousDisableGroupMember">AsynchronousDisableGroupMember</see> to which this enumeration parameter belongs</param>
		/// <remarks>
		/// <para>An enumeration parameter with an AsynchronousDisableGroupMember has all the features of a normal enumeration parameter, but
		/// is disabled by an AsynchronousDisableGroup that has set <c>IsEnabled</c> to <c>false</c> for the
		/// <c>disableGroupMember</c> passed to the constructor.
		/// </para>
		/// <example>
		/// The 89xx <c>SwpSpclFreqSpcl</c> property is Disabled when the <c>SwpSpcl</c> property is set to
		/// On.  This is implemented with the AsynchronousDisableGroup and AsynchronousDisableGroupMember classes.
		/// </example>
		/// </remarks>
		public EnumParameter(EnumDataElement dataElement, SessionId sessionId, AsynchronousDisableGroupMember disableGroupMember) : this(dataElement, sessionId, null, disableGroupMember)
		{
			// Same rule as the group overload: a null member is rejected only after construction,
			// hence the Dispose.
			if (disableGroupMember == null)
			{
				this.Dispose();
				throw new ArgumentNullException("disableGroupMember");
			}
		}
		/// <summary>
		/// Returns a string[] of exposed data element values.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Returns an array of strings representing a list of the data element value(s).
		/// Should be used as an IListSource source to each of the enumerations possible
		/// values.
		/// </para>
		/// </remarks>
		public string[] GetValues()
		{
			CheckDisposed();
			// The adapter is always an EnumUIAdapter because this class's constructor sets it.
			EnumUIAdapter adapter = this.Adapter as EnumUIAdapter;
			return adapter.GetValues();
		}

		/// <summary>
		/// Returns the ParameterSetRequest for the specified enum value
		/// </summary>
		/// <param name="e">The enum that will be set.</param>
		/// <returns></returns>
		public ParameterValueSetRequest CreateValueSetRequest(Enum e)
		{
			this.CheckDisposed();
			// Unlike the string overload, the enum value is passed straight through without
			// parsing, and continueOnFail is always true.
			return new ParameterValueSetRequest(base.DataElement, e, true);
		}

	}
}
