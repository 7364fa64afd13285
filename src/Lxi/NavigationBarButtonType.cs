namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// What type of link a navigation bar button represents.
    /// </summary>
    public enum NavigationBarButtonType
    {
        /// <summary>The welcome page, always the first button.</summary>
        Welcome,
        /// <summary>The web control page, only as the second button.</summary>
        WebControl,
        /// <summary>The help, always the last button.</summary>
        Help,
        /// <summary>A standard LAN/LXI page.</summary>
        Standard,
        /// <summary>A code page.</summary>
        Code,
        /// <summary>A manufacturer page.</summary>
        Manufacturer,
        /// <summary>A custom page.</summary>
        Custom
    }
}
