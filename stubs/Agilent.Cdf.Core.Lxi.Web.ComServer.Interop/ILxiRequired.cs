// Stand-in for the LXI web COM server's interop interface ILxiRequired: the page data the server's
// pages ask for, with the members src/Lxi/LxiRequired.cs implements.
namespace Agilent.Cdf.Core.Lxi.Web.ComServer.Interop
{
    /// <summary>
    /// The LXI required pages' data and settings.
    /// </summary>
    public interface ILxiRequired
    {
        /// <summary>The password of the LAN configuration pages.</summary>
        string Password { get; set; }

        /// <summary>Whether the LAN configuration pages ask for the password.</summary>
        bool PasswordCheck { get; set; }

        /// <summary>Whether the instrument shows its LAN identify indication.</summary>
        bool IdentState { get; set; }

        /// <summary>Restores the factory network settings and password.</summary>
        void DoFactoryDefaults();

        /// <summary>The navigation bar's tab strip, script and buttons.</summary>
        void NavigationPageData(ref object navigationTabStrip, ref object navigationJavaScript, ref object navigationButtons);

        /// <summary>The welcome page's values.</summary>
        object[] HomePageData();

        /// <summary>The configuration page's values.</summary>
        object[] ViewConfigPageData();

        /// <summary>Applies the values of the configuration page.</summary>
        void ModifyConfigSettings(ref object modifyConfigSettings);

        /// <summary>The top banner's links and text.</summary>
        object[] TopPageData();

        /// <summary>The index page's values.</summary>
        object[] IndexPageData();

        /// <summary>The script a password-protected button stands for.</summary>
        string ScriptValue(string key);
    }
}
