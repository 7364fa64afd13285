/*
 * Pairs the public properties of a snapshot class, by position, with a list of entries that are
 * data elements, data element arrays, nested groups or group arrays, and copies values between
 * them in both directions. GetSettings and GetData build a new snapshot object from current
 * element values, with optional per-element overrides; GetDataAndValues flattens a snapshot or the
 * live tree into element/value pairs. SetSettings writes a snapshot back through InnerSetSettings
 * while every element is locked, records what changed, and only after unlocking invalidates the
 * changed elements and raises GroupChanged. Populate, directly or through the two-argument
 * constructor, must run before any of these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// 
	/// </summary>
	public class DataElementGroup
	{
		/// <summary>
		/// 
		/// </summary>
		protected void OnGroupChanged()
		{
			// The delegate is copied to a local so that a handler removed between the null check
			// and the call cannot cause a null invocation.
			EventHandler e = GroupChanged;
			if (e != null)
				e(this, EventArgs.Empty);
		}
        /// <summary>
        /// 
        /// </summary>
        public event EventHandler GroupChanged;

		/// <summary>
		/// Entry i is matched with property i of the snapshot type, so the order of this array and
		/// the property order returned by GetProperties must agree.
		/// </summary>
		object[] m_data;
		/// <summary>
		/// For internal use only!!
		/// </summary>
		internal object[] Data
		{
			get { return m_data; }
		}
		System.Type m_snapshotClassType;
		/// <summary>
		/// Filled once by Populate; its length must equal the length of m_data, which GetSettings
		/// and the snapshot form of GetDataAndValues check before doing any work.
		/// </summary>
		System.Reflection.PropertyInfo[] m_snapshotProperties;

		/// <summary>
		/// 
		/// </summary>
		public DataElementGroup()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="snapshotClassType"></param>
		/// <param name="data"></param>
		public DataElementGroup(Type snapshotClassType, params Object[] data)
		{
			Populate(snapshotClassType, data);
		}

		/// <summary>
		/// For internal use only!!
		/// </summary>
		internal Type SnapshotClassType
		{
			get { return m_snapshotClassType; }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="snapshotClassType"></param>
		/// <param name="data"></param>
		public void Populate(Type snapshotClassType, params Object[] data)
		{
			if (snapshotClassType == null)
				throw new ArgumentNullException("snapshotClassType");
			// The array is stored as given: entry kinds and the count against the properties are
			// checked only later, when a snapshot is built or read.
			this.m_data = data;
			this.m_snapshotClassType = snapshotClassType;
			this.m_snapshotProperties = snapshotClassType.GetProperties();
		}

		/// <summary>
		/// Returns an object (normally of some type specific to the instrument) with the values of the data elements in this group at the time this method was called.
		/// </summary>
		/// <returns></returns>
		public object GetData()
		{
			// Passing no overrides makes the snapshot hold the current value of every element.
			return GetSettings(null, null);
		}

		/// <summary>
		/// Adds each non-transient element in the tree, with its current value, to the cache,
		/// recursing into nested groups and group arrays; transient elements are left out because
		/// their values are not read.
		/// </summary>
		internal void GetDataAndValues(ref IDictionary cache)
		{
			// The lock is released in the finally block even when reading a value throws.
			DataElement.LockAll();
			try
			{
				for (int i = 0; i < m_data.Length; i++)
				{
					DataElement de = m_data[i] as DataElement;
					DataElementGroup deg = m_data[i] as DataElementGroup;
					DataElement[] arr = m_data[i] as DataElement[];
					DataElementGroup[] degarr = m_data[i] as DataElementGroup[];

					if (de != null || deg != null)
					{
						object value = null;
						if (de != null)
						{
							if (!(m_data[i] is TransientDataElement))
							{
								value = ((IArgument)m_data[i]).Value;
								cache.Add(de, value);
							}
							else
								value = 1;
						}
						else
							deg.GetDataAndValues(ref cache);
					}
					else if (arr != null || degarr != null)
					{
						int length = 0;
						if (arr != null)
							length = arr.Length;
						else
							length = degarr.Length;

						for (int j = 0; j < length; j++)
						{
							if (arr != null)
							{
								if (arr[j] is TransientDataElement == false)
								{
									object oval = ((IArgument[])m_data[i])[j].Value;
									cache.Add(arr[j], oval);
								}
							}
							else
								degarr[j].GetDataAndValues(ref cache);
						}
					}
				}
			}
			finally
			{
				DataElement.UnlockAll();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public List<DataElement> GetDataElements()
		{
			// Flattens the tree depth first in entry order, so nested groups' elements appear
			// where the group sits; transient elements are included, and an element that appears
			// twice is listed twice.
			List<DataElement> list = new List<DataElement>();
			GetDataElementArrayInternal(list);
			return list;
		}

		private void GetDataElementArrayInternal(List<DataElement> list)
		{
			for (int i = 0; i < m_data.Length; i++)
			{
				if (m_data[i] is DataElementGroup)
				{
					((DataElementGroup)m_data[i]).GetDataElementArrayInternal(list);
				}
				else if (m_data[i] is DataElementGroup[])
				{
					foreach (DataElementGroup g in m_data[i] as DataElementGroup[])
						g.GetDataElementArrayInternal(list);
				}
				else if (m_data[i] is DataElement)
				{
					list.Add((DataElement)m_data[i]);
				}
				else if (m_data[i] is DataElement[])
				{
					DataElement[] curray = m_data[i] as DataElement[];
					for (int j = 0; j < curray.Length; j++)
						list.Add(curray[j]);
				}
			}
		}

		/// <summary>
		/// This method will query the current values of the data elements from the instrument(if necessarry) and create an object with the m_snapshotClassType.  If passed dataElementsToSet and
		/// newValues, this method will create the same object but will return the values that it contains, instead, to what is contained in newValues for any DataElements in dataElementsToSet.
		/// </summary>
		/// <param name="dataElementsToSet"></param>
		/// <param name="newValues"></param>
		/// <returns></returns>
		internal object GetSettings(DataElement[] dataElementsToSet, object[] newValues)
		{
			// Builds the snapshot under the lock. For example, with dataElementsToSet = [a, b] and
			// newValues = [5, 7], the property paired with a gets 5 and b's gets 7, while all
			// others get their current values.
			DataElement.LockAll();
			object snapshot = null;
			try
			{
				// A null type means neither Populate nor the two-argument constructor has run for
				// this group.
				if (m_snapshotClassType == null)
					throw new ArgumentException("The DataElementGroup " + ToString() + " has no snapshot class type - you must call the populate method or pass the type to the constructor (maybe the constructor hasn't been called yet?)");
				try
				{
					// The snapshot type needs a parameterless constructor; a missing one is
					// rethrown with that explanation and the original as inner exception.
					snapshot = Activator.CreateInstance(m_snapshotClassType);
				}
				catch (MissingMethodException e)
				{
					throw new MissingMethodException("you must make sure your snapshot class (" + m_snapshotClassType.ToString() + ") has a parameterless contstructor. See the inner exception for more details", e);
				}
				// For example, three properties against two entries throws here, before any value
				// is read.
				if (m_snapshotProperties.Length != this.m_data.Length)
				{
					throw new ArgumentException("different number of settings properties on the snapshot class class "
						+ m_snapshotClassType.ToString() + " (" + m_snapshotProperties.Length + ")  vs data in the dataElementGroup "
						+ this.GetType().ToString() + " (" + m_data.Length.ToString() + ")");
				}

				for (int i = 0; i < m_snapshotProperties.Length; i++)
				{
					Type t = m_snapshotProperties[i].PropertyType;

					if (m_data[i] == null)
						throw new ArgumentException("item number " + i.ToString() + " in the dataElementGroup is null");

					IArgument de = m_data[i] as IArgument;
					DataElementGroup degr = m_data[i] as DataElementGroup;
					IArgument[] arr = m_data[i] as IArgument[];
					DataElementGroup[] degarr = m_data[i] as DataElementGroup[];

					if (de != null || degr != null)
					{
						object val = null;
						if (de != null)
						{
							// Transient elements are not read; the placeholder 1 is used as their
							// value instead.
							if (!(m_data[i] is TransientDataElement))
							{
								val = ((IArgument)m_data[i]).Value;
							}
							else
								val = 1;

							// Overrides are matched by reference, not by Equals, and newValues is
							// indexed in parallel with dataElementsToSet; if an element is listed
							// twice, the later value wins.
							if (dataElementsToSet != null)
							{
								for (int sa = 0; sa < dataElementsToSet.Length; sa++)
								{
									if ((object)dataElementsToSet[sa] == (object)de)
									{
										// A boolean element whose override is AutoValue.Once is
										// put into the snapshot as true.
										if (dataElementsToSet[sa] is BooleanDataElement && newValues[sa].Equals(AutoParameter.AutoValue.Once))
											val = true;
										else
											val = newValues[sa];
									}
								}
							}
						}
						else
							val = degr.GetSettings(dataElementsToSet, newValues);

						// Read-only properties are skipped for single elements and nested groups,
						// whereas array properties are always set.
						if (m_snapshotProperties[i].CanWrite)
						{
							try
							{
								m_snapshotProperties[i].SetValue(snapshot, val, null);
							}
							catch (Exception e)
							{
								throw new ArgumentException("Trying to set the property " + m_snapshotProperties[i].ToString() + " on " + m_snapshotClassType.Name + " to " + val.GetType().ToString() + " " + val.ToString()
						+ " are you sure that data element " + i.ToString() + " in the DataElementGroup (type " + this.GetType().ToString() + " " + ToString()
						+ " is the right type. (see the inner exception for more information)", e);
							}
						}
					}
					else if (arr != null || degarr != null)
					{
						int length = 0;
						if (arr != null)
							length = arr.Length;
						else
							length = degarr.Length;

						// The property type must be an array type; an array of its element type is
						// created with one slot per entry.
						IList list = Array.CreateInstance(t.GetElementType(), length);
						for (int j = 0; j < list.Count; j++)
						{
							if (arr != null)
							{
								if (arr[j] is TransientDataElement == false)
								{
									list[j] = ((IArgument[])m_data[i])[j].Value;

									if (dataElementsToSet != null)
									{
										for (int sa = 0; sa < dataElementsToSet.Length; sa++)
										{
											if ((object)dataElementsToSet[sa] == (object)arr[j])
											{
												list[j] = newValues[sa];
											}
										}
									}
								}
								else
									list[j] = 1;
							}
							else
								list[j] = degarr[j].GetSettings(dataElementsToSet, newValues);
						}
						try { m_snapshotProperties[i].SetValue(snapshot, list, null); }
						catch (Exception e)
						{
							throw new ArgumentException("The property " + m_snapshotProperties[i].ToString() + " on " + m_snapshotClassType.Name + " does not match element " + i.ToString() + " in the DataElementGroup (type "
								+ this.GetType().ToString() + " " + ToString(), e);
						}
					}
					else throw new ArgumentException("Actions cannot handle types of  " + t.ToString() + " in snapshot classes");
				}
			}
			finally
			{
				DataElement.UnlockAll();
			}
			return snapshot;
		}

		/// <summary>
		/// Reads values out of a snapshot and appends them to the two lists in tree order, so
		/// values[k] belongs to dataElements[k]; a nested group is given its property value as its
		/// own snapshot.
		/// </summary>
		internal void GetDataAndValues(object snapshot, ref List<DataElement> dataElements, ref List<object> values)
		{
			DataElement.LockAll();
			try
			{
				if (m_snapshotProperties.Length != m_data.Length)
					throw new ArgumentException("different number of snapshot properties vs data");
				for (int i = 0; i < m_snapshotProperties.Length; i++)
				{
					DataElement de = m_data[i] as DataElement;
					DataElement[] arr = m_data[i] as DataElement[];
					DataElementGroup deg = m_data[i] as DataElementGroup;
					DataElementGroup[] degarr = m_data[i] as DataElementGroup[];
					if (de != null || deg != null)
					{
						object val = m_snapshotProperties[i].GetValue(snapshot, null);
						if (de != null)
						{
							dataElements.Add(de);
							values.Add(val);
						}
						else
							deg.GetDataAndValues(val, ref dataElements, ref values);
					}
					else if (arr != null || degarr != null)
					{
						int length = 0;
						if (arr != null)
							length = arr.Length;
						else
							length = degarr.Length;
						// The list read from the property must have at least as many items as the
						// matching entry array.
						IList list = (IList)m_snapshotProperties[i].GetValue(snapshot, null);
						if (arr != null)
						{
							for (int j = 0; j < length; j++)
							{
								dataElements.Add(arr[j]);
								values.Add(list[j]);
							}
						}
						else
						{
							for (int j = 0; j < length; j++)
							{
								degarr[j].GetDataAndValues(list[j], ref dataElements, ref values);
							}
						}
					}
				}
			}
			finally
			{
				DataElement.UnlockAll();
			}
		}

		/// <summary>
		/// This method reads in the data element group, executes the command necessarry to change all it's DataElements to what is in the snapshot,
		///  fires events on all of the data elements (including invalidating them) and then fires group notificaitons on all DataElementGroups within
		///  this DataElementGroup)
		/// </summary>
		/// <param name="snapshot"></param>
		/// <param name="sessionId"></param>
		/// <returns></returns>
		internal bool SetSettings(object snapshot, DataElement autoOnceDataElement, SessionId sessionId)
		{
			// Changes are gathered while the lock is held, and the events are raised after it is
			// released, so handlers run without the lock held.
			List<object> changedThings = new List<object>();
			DataElement.LockAll();
			try
			{
				InnerSetSettings(snapshot, autoOnceDataElement, sessionId, changedThings);
			}
			finally
			{
				DataElement.UnlockAll();
			}
			return CallChangedEvents(changedThings);
		}

		/// <summary>
		/// Invalidates each changed element and raises GroupChanged on each changed nested group,
		/// skipping this group so that its own event fires once at the end. For example, [de1, sub,
		/// this] gives de1.Invalidate(), sub's event, then this group's event and true.
		/// </summary>
		internal bool CallChangedEvents(List<object> changedThings)
		{
			for (int i = 0; i < changedThings.Count; i++)
			{
				DataElement de = changedThings[i] as DataElement;
				if (de != null)
				{
					de.Invalidate();
				}
				else
				{
					DataElementGroup deg = changedThings[i] as DataElementGroup;
					if (deg != null && deg != this)
					{
						deg.OnGroupChanged();
					}
				}
			}
			// This group raises its event whenever anything below it changed, even if none of its
			// own direct elements did.
			if (changedThings.Count > 0)
			{
				this.OnGroupChanged();
				return true;
			}
			return false;
		}

		/// <summary>
		/// set DataElements to the values passed in in the object, then call all Changed events.
		/// </summary>
		/// <param name="snapshot"></param>
		/// <param name="sessionId"></param>
		public void SetData(object snapshot, SessionId sessionId)
		{
			// InnerSetSettings publishes instrument errors to the session, so a session is
			// required.
			if (sessionId == null)
				throw new ArgumentNullException("sessionId");

			this.SetSettings(snapshot, null, sessionId);
		}

		/// <summary>
		/// set DataElements to the values passed in in the object, then call all Changed events and throw away the session id.
		/// </summary>
		/// <param name="snapshot"></param>
		public void SetData(object snapshot)
		{
			this.SetData(snapshot, SessionId.DiscardSessionId);
		}

		internal void InnerSetSettings(object snapshot, DataElement autoOnceDataElement, SessionId sessionId, List<object> changedThings)
		{
			// The values from before the update are captured first, so that each element's value
			// read back after the write can be compared with them.
			object oldSnapshot = this.GetData();
			int numChanged = 0;
			for (int i = 0; i < m_snapshotProperties.Length; i++)
			{
				DataElement de = m_data[i] as DataElement;
				DataElementGroup deg = m_data[i] as DataElementGroup;
				DataElement[] arr = m_data[i] as DataElement[];
				DataElementGroup[] degArr = m_data[i] as DataElementGroup[];
				if (de != null || deg != null)
				{
					object newVal = m_snapshotProperties[i].GetValue(snapshot, null);
					// A null property value leaves that element or nested group unchanged.
					if (newVal == null)
						continue;

					if (de != null)
					{
						object curVal = m_snapshotProperties[i].GetValue(oldSnapshot, null);
						// The element named as auto-once is always written as false, whatever
						// value the snapshot holds.
						if (autoOnceDataElement == de)
						{
							newVal = false;
						}
						// if newVal differs from the old value and de is a DoubleDataElement, round the new value
						DoubleDataElement ddde = de as DoubleDataElement;
						if (ddde != null)
						{
							// Rounding is done only when the requested value differs from the
							// current one, by converting to double, applying the element's Round,
							// then converting back.
							if (newVal.Equals(curVal) == false)
							{
								newVal = ddde.Downcast(ddde.Round((double)ddde.Upcast(newVal)));
							}
						}
						try
						{
							de.SetValue(newVal, sessionId);
						}
						catch (InstrumentException e)
						{
							sessionId.Publish(e);
						}

						// An element counts as changed when its value read back after the write
						// differs from the old snapshot; transient elements are never counted.
						if (de is TransientDataElement == false)
						{
							object val = ((IArgument)de).Value;
							if (!val.Equals(curVal))
							{
								changedThings.Add(de);
								numChanged++;
							}
						}
					}
					else
						deg.InnerSetSettings(newVal, autoOnceDataElement, sessionId, changedThings);
				}
				else if (arr != null || degArr != null)
				{
					// Rounded values are written back into the list returned by the snapshot
					// property, not into a copy.
					IList vals = (IList)m_snapshotProperties[i].GetValue(snapshot, null);

					int length = 0;
					if (arr != null)
						length = arr.Length;
					else
						length = degArr.Length;

					if (arr != null)
					{
						IList curVals = (IList)m_snapshotProperties[i].GetValue(oldSnapshot, null);
						for (int j = 0; j < length; j++)
						{

							DoubleDataElement ddde = arr[j] as DoubleDataElement;
							if (ddde != null)
							{
								if (vals[j].Equals(curVals[j]) == false)
								{
									vals[j] = ddde.Downcast(ddde.Round((double)ddde.Upcast(vals[j])));
								}
							}

							try
							{
								arr[j].SetValue(vals[j], sessionId);
							}
							catch (InstrumentException e)
							{
								sessionId.Publish(e);
							}
							if (arr[j] is TransientDataElement == false)
							{
								object val = ((IArgument)arr[j]).Value;
								if (!val.Equals(curVals[j]))
								{
									changedThings.Add(arr[j]);
									numChanged++;
								}
							}
						}
					}
					else
					{
						for (int j = 0; j < length; j++)
							degArr[j].InnerSetSettings(vals[j], autoOnceDataElement, sessionId, changedThings);
					}
				}
			}
			// The group lists itself only when one of its own direct elements changed; nested
			// groups list themselves in their own calls.
			if (numChanged > 0)
				changedThings.Add(this);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public GroupResponseRequest CreateGroupResponseRequest()
		{
			return new GroupResponseRequest(this);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public GroupSetRequest CreateGroupSetRequest(object o)
		{
			return new GroupSetRequest(this, o, true);
		}
	}
}
