// Stand-in for OpenNETCF's Enum2 (served by no registry): the members src/ calls, handed on to System.Enum.
using System;

namespace OpenNETCF
{
    /// <summary>
    /// Enum helpers that the Compact Framework lacked.
    /// </summary>
    public static class Enum2
    {
        /// <summary>Names of the members of an enum.</summary>
        public static string[] GetNames(Type enumType)
        {
            return Enum.GetNames(enumType);
        }

        /// <summary>Values of the members of an enum.</summary>
        public static Array GetValues(Type enumType)
        {
            return Enum.GetValues(enumType);
        }

        /// <summary>Parses a member name or value.</summary>
        public static object Parse(Type enumType, string value, bool ignoreCase)
        {
            return Enum.Parse(enumType, value, ignoreCase);
        }

        /// <summary>The name of a member, or null.</summary>
        public static string GetName(Type enumType, object value)
        {
            return Enum.GetName(enumType, value);
        }
    }
}
