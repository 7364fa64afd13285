namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// What a navigation bar button does when clicked.
    /// </summary>
    public enum NavigationBarButtonFunction
    {
        /// <summary>Shows the page in the content frame of the LXI web pages.</summary>
        None = 0,
        /// <summary>Shows the page in the content frame of the LXI web pages (the same as None).</summary>
        MainWindow = None,
        /// <summary>Opens the page in a separate window.</summary>
        NewWindow,
        /// <summary>Runs the button's functionality as JavaScript.</summary>
        JavaScript
    }
}
