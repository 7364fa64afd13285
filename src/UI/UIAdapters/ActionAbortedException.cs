using System;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Thrown by an action that was cancelled. The SCPI parser drops the rest of the program
    /// message unit and reports no error.
    /// </summary>
    public class ActionAbortedException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public ActionAbortedException()
        {
        }

        /// <summary>Creates the exception with a message.</summary>
        public ActionAbortedException(string message)
            : base(message)
        {
        }
    }
}
