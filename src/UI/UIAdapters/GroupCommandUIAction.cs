using System;
using System.Collections.Generic;
using System.Collections;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// This class is used to set a group of parameters based on their current values (taken from a snapshot).
	/// </summary>
	public class GroupCommandUIAction : CommandUIAction
	{

		#region Private Members

		private GroupUIAction m_operation;
		private DataElementGroup m_group;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructs an instance of the <see cref="Agilent.Cdf.Api.UI.UIAdapters.GroupCommandUIAction"/> class with a specified coupling, device action, group, and if the device action is always run. 
		/// </summary>
		/// <param name="couplingMethod">
		/// A delegate that designates the coupling method to use.
		/// </param>
		/// <param name="deviceActionMethod">
		/// A delegate that designates the device action method to use. 
		/// Device action methods assume that all of the action's inputs have already been set, and should prepare the action's outputs for retrieval via a query action.
		/// </param>
		/// <param name="dataElementGroup">
		/// A <see cref="Agilent.Cdf.Api.UI.DataElementGroup"/> to use in the UIAction.
		/// </param>
		/// <param name="storeAfterDeviceActionMethodCalled">
		/// A bool that says if the UIAction should store the new value of a parameter in any snapshot used with the UITransaction.
		/// </param>
		public GroupCommandUIAction(Delegate couplingMethod, Delegate deviceActionMethod, DataElementGroup dataElementGroup
            , bool storeAfterDeviceActionMethodCalled) : base(new DataElement [0])
		{
			// The base gets an empty element list. The elements to set come from the group and
			// from the parameter cache at execution time, not from the base constructor.
			m_operation = new GroupUIAction(couplingMethod, deviceActionMethod, dataElementGroup, storeAfterDeviceActionMethodCalled);
			m_group = dataElementGroup;
		}

		/// <summary>
		/// Constructs an instance of the <see cref="Agilent.Cdf.Api.UI.UIAdapters.GroupCommandUIAction"/> class with a specified coupling, device action, and group.
		/// </summary>
		/// <param name="couplingMethod">A delegate that designates the coupling method to use.</param>
		/// <param name="deviceActionMethod">
		/// A delegate that designates the device action method to use. 
		/// Device action methods assume that all of the action's inputs have already been set, 
		/// and should prepare the action's outputs for retrieval via a query action.
		/// </param>
		/// <param name="dataElementGroup">A <see cref="Agilent.Cdf.Api.UI.DataElementGroup"/> to use in the UIAction.</param>
		public GroupCommandUIAction(Delegate couplingMethod, Delegate deviceActionMethod, DataElementGroup dataElementGroup)
            : this(couplingMethod, deviceActionMethod, dataElementGroup, false)
		{}

		#endregion

		#region Public Methods

		/// <summary>
		/// Performs the operation within the context of an instrument session.
		/// </summary>
		/// <param name="sessionId">
		/// Id of the session this operation should be executed in.
		/// </param>
		/// <param name="group">
		/// Group of data elements that will be set with values from the snapshot passed in.
		/// </param>
		/// <param name="snapshot">
		/// Object that stores the values the group of data elements will be set to.
		/// </param>
		/// <returns>
		/// True if the device action was called.
		/// </returns>
		public bool Execute(SessionId sessionId, DataElementGroup group, object snapshot)
		{
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}

			// A single group set request is built from the snapshot. No response requests are
			// made, so the return value only says whether the device action ran.
			return Execute(sessionId, new ParameterSetRequest[] { group.CreateGroupSetRequest(snapshot) }, new ResponseRequest[0]);
        }

        #endregion

        #region Internal Methods

        internal override bool Execute(IDictionary parameterCache, UITransaction transaction)
		{
			// Two passes are made over the keys: the first sizes the arrays, the second fills
			// them. Keys that are not DataElements, if any, are skipped in both passes. The cache
			// must not change between the passes, or the counts and contents will disagree.
			int arrayCount = 0;
			foreach (object key in parameterCache.Keys)
			{
				if (key is DataElement)
				{
					arrayCount++;
				}
			}

			DataElement [] elements = new DataElement[arrayCount];
			object [] values = new object[arrayCount];
			int counter = 0;
			foreach (object key in parameterCache.Keys)
			{
				DataElement element = key as DataElement;
				if (element != null)
				{
					elements[counter] = element;
					// values[i] is always the cached value for elements[i]; the group operation
					// relies on this pairing by index.
					values[counter] = parameterCache[key];
					counter++;
				}
			}

            //Execute the operation for these elements.
			return m_operation.Execute(elements, values, parameterCache, transaction, RunDeviceActionOnlyIfSomethingChanged);
		}
        #endregion

	}
}
