using System;

namespace Agilent.Cdf.Api.Portability
{
	/// <summary>
	/// Value type that pairs a handle with the object it was derived from,
	/// for constructing PInvoke calls on the Compact Framework.
	/// </summary>
    internal struct HandleRef
    {
		#region Fields
		/// <summary> Contained object this handle was derived from </summary>
		internal object m_wrapper;

		/// <summary> The contained handle </summary>
		internal IntPtr m_handle;
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="wrapper">The wrapped object</param>
		/// <param name="handle">The handle</param>
		public HandleRef(object wrapper, System.IntPtr handle)
		{
			// A struct copy keeps both fields, so every copy refers to the same wrapper and
			// handle.
			m_wrapper = wrapper;
			m_handle = handle;
		}
		#endregion

		#region Properties
		/// <summary> Contained object this handle was derived from </summary>
		public object Wrapper
		{
			get { return m_wrapper; }
		}

		/// <summary> The contained handle </summary>
		public System.IntPtr Handle
		{
			get { return m_handle; }
		}
		#endregion

		#region Operators
		/// <summary> Explicit conversion from HandleRef to return only handle </summary>
		/// <param name="value">HandleRef to convert</param>
		/// <returns>Handle that HandleRef type was holding</returns>
        public static explicit operator System.IntPtr(Agilent.Cdf.Api.Portability.HandleRef value)
		{
			// Only the handle is returned; the wrapper is dropped, so a caller converting must
			// keep the wrapper reachable on its own.
			return value.m_handle;
		}
		#endregion
	}
}
