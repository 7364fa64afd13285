/*
 * Pairs an event id with its event arguments, exposing both through read-only properties as one
 * item.
 */
using System;
	
namespace Agilent.Cdf.Api.Physics.Server
{
	internal class EventItem
	{
		private EventID m_id;
		private EventArgs m_eventArgs;

		public EventItem(EventID id, EventArgs e)
		{
			m_id = id;
			m_eventArgs = e;
		}
		public EventID Id
		{
			get { return m_id; }
		}
		public  EventArgs EventArgs
		{
			get { return m_eventArgs; }
		}
	}
}
