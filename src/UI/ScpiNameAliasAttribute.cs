using System;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// This attribute is attached to enums to provide SCPI attribute information to a client.
    /// This attribute is applied on an enum's fields like this:
    /// 
    /// <code>
    /// [Flags, ScpiIgnoreParameters("For Agilent SA.")]
    /// public enum MyEnum
    /// {
    ///     None = 0,
    ///     [ScpiNameAlias("AGE")]
    ///     AgEverything = 0xFFFF
    /// }
    /// </code>
    /// 
    /// Obviously, it makes more sense to place the attribute in cases where a mixed
    /// case name is already given using its Name property (and then this class is unnecessary.)
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Field,
        AllowMultiple = true,
        Inherited = true)]
    [SuppressMessage("Microsoft.Design", "CA1019:DefineAccessorsForAttributeArguments", Justification = "Customers never need this Attribute except to put onto a field in an Enum, they don't need an accessor property for 'mixedName'")]
    public sealed class ScpiNameAliasAttribute
        : EnumNameAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScpiNameAliasAttribute"/> class
        /// with the specified mixed-case name.
        /// </summary>
        /// 
        /// <param name="mixedName">
        ///     The (optional) mixed-case name to replace the default mixed-case name.
        /// </param>
        public ScpiNameAliasAttribute(String mixedName)
            : base(null, mixedName) { }
    }
}
