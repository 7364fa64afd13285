/*
 * Defines a base data element that holds no value: reading or writing Value through DataElement,
 * IArgument or IPersistable, and reading FactoryDefaultValue, throw NotImplementedException, while
 * Downcast and Upcast return their argument unchanged.
 */
using System;

namespace Agilent.Cdf.Api.UI {
	public abstract class TransientDataElement :  DataElement, IArgument, IPersistable {
		/// <summary>
		/// Each instance passes its own new object to the base constructor.
		/// </summary>
		protected TransientDataElement() : base(new object()) { }

		internal override object Downcast(object value) {
			return value;
		}

		internal override object Upcast(object value) {
			return value;
		}

		#region IArgument Members

		/// <summary>
		/// Forwards to the sealed Value property below, so access through IArgument throws as well.
		/// </summary>
		object IArgument.Value {
			get {
				return this.Value;
			}

			set {
				this.Value = value;
			}
		}

		#endregion

		#region DataElement Members

		internal sealed override object Value	{
			get {
				throw new NotImplementedException("TransientDataElements can't have a value.");
			}

			set {
				throw new NotImplementedException("TransientDataElements can't have a value.");
			}
		}

		#endregion

		#region IPersistable Members

		object IPersistable.Value {
			get {
				throw new NotImplementedException("TransientDataElements can't have a value.");
			}

			set {
				throw new NotImplementedException("TransientDataElements can't have a value.");
			}
		}

		object IPersistable.FactoryDefaultValue {
			get {
				throw new NotImplementedException("TransientDataElements can't have a value.");
			}
		}

		#endregion
	}
}
