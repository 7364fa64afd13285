using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>Custom attribute to specify a SCPI parameter's mixed case name in code.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class ScpiNameAttribute : EnumNameAttribute
    {
        /// <summary>
        /// The mixed name is kept as passed; the base class gets no short name, only the mixed
        /// form.
        /// </summary>
        string m_mixedName;

        /// <summary>Constructor: mixed case name is uppercase parameter and optional lower case part.</summary>
        public ScpiNameAttribute(string mixedName) : base(null, mixedName)
        {
            m_mixedName = mixedName;
        }

        /// <summary>Mixed case name is uppercase parameter and optional lower case part.</summary>
        public string MixedName
        {
            get { return m_mixedName; }
        }
    }
}
