using Agilent.Cdf.Api.UI;
using System;

namespace Agilent.Cdf.Api
{
    /// <summary>
    /// The severity of an error status.
    /// </summary>
    [Obsolete("Obseleted March 16th, 2007 for CDF3.1D6.  Please use StatusSeverity instead.")]
    public struct ErrorSeverity
    {
        /// <summary>
        /// Error status.
        /// </summary>
        public const StatusSeverity Error = StatusSeverity.Error;

        /// <summary>
        /// Warning status.
        /// </summary>
        public const StatusSeverity Warning = StatusSeverity.Warning;

        /// <summary>
        /// Informational behaviour status.
        /// </summary>
        public const StatusSeverity Information = StatusSeverity.Information;

        private StatusSeverity m_severity;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="severity">The error severity.</param>
        public ErrorSeverity(StatusSeverity severity)
        {
            m_severity = severity;
        }

        /// <summary>
        /// Converts a status severity to an error severity.
        /// </summary>
        /// <param name="severity">The error severity.</param>
        public static implicit operator ErrorSeverity(StatusSeverity severity)
        {
            return new ErrorSeverity(severity);
        }

        /// <summary>
        /// Converts an error severity to a status severity.
        /// </summary>
        /// <param name="severity">The error severity.</param>
        public static implicit operator StatusSeverity(ErrorSeverity severity)
        {
            return severity.m_severity;
        }
    }
}
