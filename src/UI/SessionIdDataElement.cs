/*
 * Provides one shared transient data element, kept unique by its private constructor and static
 * field.
 */
namespace Agilent.Cdf.Api.UI {
	public sealed class SessionIdDataElement : TransientDataElement {
		private SessionIdDataElement() { }

		public static SessionIdDataElement Instance {
			get { return m_instance; }
		}

		private static SessionIdDataElement m_instance = new SessionIdDataElement();
	}
}
