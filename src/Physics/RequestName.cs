using System;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// The name of a kind of request, under which the physics server finds the algorithm that
    /// runs it. An instrument names its own requests with <see cref="RequestName(string)"/>;
    /// names with the same text are equal.
    /// </summary>
    public struct RequestName
    {
        /// <summary>
        /// The request that answers the names of all requests the server can run.
        /// </summary>
        public static readonly RequestName RequestCapabilityAction = new RequestName("RequestCapabilityAction");

        private string m_name;

        /// <summary>
        /// Creates a request name.
        /// </summary>
        /// <param name="name">The text of the name.</param>
        public RequestName(string name)
        {
            m_name = name;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is RequestName && this == (RequestName)obj;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return m_name == null ? 0 : m_name.GetHashCode();
        }

        /// <summary>
        /// Two names are equal when their texts are equal.
        /// </summary>
        public static bool operator ==(RequestName left, RequestName right)
        {
            return String.Equals(left.m_name, right.m_name);
        }

        /// <summary>
        /// Two names differ when their texts differ.
        /// </summary>
        public static bool operator !=(RequestName left, RequestName right)
        {
            return !(left == right);
        }
    }
}
