/*
 * Narrows ListValue to non-empty data with an integral element type. The base constructor builds
 * the buffer first, and then ValidateInitialValue rejects empty data or other element types with
 * ArgumentException.
 */
using System;

namespace Agilent.Cdf.Api.UI {
    /// <summary>
    /// Derives from ListValue for usage as an integral type.
    /// </summary>
    [Serializable]
    public class NondecimalValue : ListValue {
        public NondecimalValue(Array array)
            : base(array) {
            ValidateInitialValue();            
        }

        public NondecimalValue(ValueType integralValue)
            : base(integralValue) {
            ValidateInitialValue();
        }

        /// <summary>
        /// Type.GetTypeCode returns an enum's underlying type code, so enums with an integral
        /// underlying type pass. Char is accepted as well, while bool and floating-point types are
        /// rejected.
        /// </summary>
        private void ValidateInitialValue() {
            if (Length == 0) {
                throw new ArgumentException("NondecimalValue cannot be an empty array.");
            }
            switch (Type.GetTypeCode(ElementType)) {
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // OK
                    break;
                default:
                    throw new ArgumentException("NondecimalValue must be an integral type.");
            }
        }

        public static implicit operator NondecimalValue(ValueType integralValue) {
            return NondecimalValue.FromValueType(integralValue);
        }

        public static NondecimalValue FromValueType(ValueType integralValue) {
            return new NondecimalValue(integralValue);
        }

        /// <summary>
        /// Hides the base indexer so callers receive a ValueType without casting; bounds behave as
        /// in the base indexer.
        /// </summary>
        public new ValueType this[int index] {
            get { return (ValueType)base[index]; }
        }
    }
}
