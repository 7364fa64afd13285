using System;

namespace Agilent.Cdf.Api.UI.UIAdapters {
    /// <summary>
    /// Collection of non-standard command delegates available within this assembly.
    /// </summary>
    public static class WDExtensions {

        /// <summary>
        /// NonstandardRemoteCommand: Represents a method that evaluates a non-standard SCPI assignment/command 
        /// that returns void.
        /// </summary>
        /// <param name="objs">An array of parsed parameters.</param>
        public delegate void NonstandardRemoteCommand( Object [] objs );

        /// <summary>
        /// NonstandardRemoteQuery: Represents a method that evaluates a non-standard SCPI query
        /// command.
        /// </summary>
        /// <param name="objs">An array of parsed parameters.</param>
        /// <returns>The value which should be returned for this query.</returns>
        public delegate object NonstandardRemoteQuery( Object [] objs);
    }
}
