namespace Agilent.Cdf.Api.UI.UIAdapters {
    /// <summary>
    /// IListableUIAdapter should be used as the base of all UIAdapters that can be expressed
    /// with a fixed number of string values that are mapped to integers. A single string 
    /// value is all that is needed because there is an identifier (Writer) to indicate 
    /// the caller (SCPI or GUI description files) as well as the type of parameter for 
    /// which we need the conversion.
    /// </summary>
    interface IListableUIAdapter {
        /// <summary>
        /// Retrieves an array of values that correspond to the string values
        /// associated with the specific ListableUIAdapter. The enumeration index
        /// of the string values correspond to the standard numerical value each 
        /// should equal.
        /// </summary>
        /// <returns>An array of string values to use with the ListableUIAdapter.</returns>
        string[] GetValues( );
    }
}
