/*
 * Tests network configuration, power management, the LXI server with its web page data, the
 * navigation bar and time conversions. The device's state lives in a per-test temporary directory
 * named by environment variables. Each instance records the environment variables and registry
 * values it changes, and Dispose puts them back and deletes the directory. Power calls and server
 * warnings return nothing to check, so the tests read the lines an event log file gained after a
 * count taken beforehand. The collection attribute stops these tests from running alongside other
 * classes in the same collection, since they share the registry and flash.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Agilent.Cdf.Api.Lxi;
using Agilent.Cdf.Api.Security;
using Agilent.Cdf.Api.SystemManagement;
using Agilent.Cdf.Core.Lxi.Web.ComServer.Interop;
using Microsoft.Win32;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    /// <summary>Network settings, power management and the LXI back end, on a fresh stand-in device and flash each.</summary>
    [Collection("Registry and flash")]
    public class LxiTests : IDisposable
    {
        /// <summary>
        /// A fresh directory per test instance; the flash directory and the network settings file
        /// both point inside it.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "cdf-lxi-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor, so these fields capture the values in
        /// place before this test changes them.
        /// </summary>
        readonly string m_previousFlashDir = Environment.GetEnvironmentVariable("CDF_FLASH_DIR");
        readonly string m_previousNetworkFile = Environment.GetEnvironmentVariable("CDF_NETWORK_FILE");
        readonly object m_previousDescription = Value("Ident", "Desc");
        readonly object m_previousWebPageInformation = Value(@"SOFTWARE\Agilent", "WebPageInformation");
        readonly object m_previousIsEmulator = Value(@"SOFTWARE\Agilent", "IsEmulator");

        public LxiTests()
        {
            Environment.SetEnvironmentVariable("CDF_FLASH_DIR", Path.Combine(m_dir, "flash"));
            Environment.SetEnvironmentVariable("CDF_NETWORK_FILE", Path.Combine(m_dir, "NetworkSettings.txt"));
            Directory.CreateDirectory(m_dir);
            // Clears the scratch pad stream, so any stored settings found later come from this
            // test.
            SecureStorage.Clear(SecureStreamId.Scratch1Pad);
        }

        public void Dispose()
        {
            SetValue("Ident", "Desc", m_previousDescription);
            SetValue(@"SOFTWARE\Agilent", "WebPageInformation", m_previousWebPageInformation);
            SetValue(@"SOFTWARE\Agilent", "IsEmulator", m_previousIsEmulator);
            Environment.SetEnvironmentVariable("CDF_FLASH_DIR", m_previousFlashDir);
            Environment.SetEnvironmentVariable("CDF_NETWORK_FILE", m_previousNetworkFile);
            // The recursive delete removes the flash and settings files the test created.
            Directory.Delete(m_dir, true);
        }

        static object Value(string key, string name)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
                return k.GetValue(name);
        }

        static void SetValue(string key, string name, object value)
        {
            // Opened writable; the values written here are put back in Dispose.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key, true))
                k.SetValue(name, value);
        }

        static string[] EventLogLinesAfter(int count)
        {
            // Skips the lines that were present before the action, leaving only what it logged.
            return File.ReadAllLines(Environment.GetEnvironmentVariable("CDF_EVENT_LOG")).Skip(count).ToArray();
        }

        static int EventLogCount()
        {
            string log = Environment.GetEnvironmentVariable("CDF_EVENT_LOG");
            Assert.False(string.IsNullOrEmpty(log), "the test command names the stand-in event log");
            // A log that does not exist yet counts as empty, so every line read after 0 is new.
            return File.Exists(log) ? File.ReadAllLines(log).Length : 0;
        }

        static void WaitUntil(Func<bool> condition)
        {
            // Polls every 10 ms for up to 500 tries, about five seconds, then checks the condition
            // once more so that a timeout fails the test.
            for (int i = 0; i < 500 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        static NetworkConfiguration Retrieved()
        {
            NetworkConfiguration config = new NetworkConfiguration();
            // Retrieve must succeed before any field is read.
            Assert.True(config.Retrieve());
            return config;
        }

        [Fact]
        public void NetworkSettingsChangeIsKeptAndSavedInSecureStorageUnlessEmulator()
        {
            NetworkConfiguration config = Retrieved();
            Assert.Equal(System.Net.Dns.GetHostName(), config.HostName);
            // The MAC address is twelve uppercase hex digits with no separators.
            Assert.Matches("^[0-9A-F]{12}$", config.MacAddress);

            config.Dhcp = false;
            config.IPAddress = "192.0.2.40";
            config.Subnet = "255.255.255.0";
            config.Gateway = "192.0.2.1";
            config.DnsServer1 = "192.0.2.53";
            config.HostName = "bench-tester";
            // Address, subnet and gateway are all set for static addressing, so Update accepts the
            // change.
            config.Update();

            NetworkConfiguration again = Retrieved();
            // A new configuration reads back every field set above, and the MAC address is
            // unchanged.
            Assert.Equal(new[] { "192.0.2.40", "255.255.255.0", "192.0.2.1", "192.0.2.53", "bench-tester", config.MacAddress },
                new[] { again.IPAddress, again.Subnet, again.Gateway, again.DnsServer1, again.HostName, again.MacAddress });
            Assert.False(again.Dhcp);

            // The stream is read before Retrieve returns the stored configuration as its first
            // object.
            SecureStorage.Read(SecureStreamId.Scratch1Pad, true);
            NetworkConfiguration stored = (NetworkConfiguration)SecureStorage.Retrieve(typeof(NetworkConfiguration), SecureStreamId.Scratch1Pad)[0];
            Assert.Equal("192.0.2.40", stored.IPAddress);
            Assert.Equal("bench-tester", stored.HostName);

            // On the emulator nothing goes to secure storage; the settings themselves still change.
            SetValue(@"SOFTWARE\Agilent", "IsEmulator", 1);
            again.IPAddress = "192.0.2.41";
            again.Update();
            Assert.Equal("192.0.2.41", Retrieved().IPAddress);
            SecureStorage.Read(SecureStreamId.Scratch1Pad, true);
            stored = (NetworkConfiguration)SecureStorage.Retrieve(typeof(NetworkConfiguration), SecureStreamId.Scratch1Pad)[0];
            // Still the earlier address, since the update made on the emulator did not write
            // secure storage.
            Assert.Equal("192.0.2.40", stored.IPAddress);
        }

        [Fact]
        public void StaticAddressingNeedsAddressSubnetAndGatewayAndSettingsNotStoredFail()
        {
            NetworkConfiguration config = new NetworkConfiguration();
            config.Dhcp = false;
            config.IPAddress = "192.0.2.40";
            // Static addressing with only an address is refused; a subnet and a gateway are needed
            // as well.
            Assert.Throws<InvalidOperationException>(() => config.Update());

            // The device cannot store its settings file, so the change is not applied.
            config.Subnet = "255.255.255.0";
            config.Gateway = "192.0.2.1";
            // Pointing the settings file at a directory makes it impossible to write.
            Environment.SetEnvironmentVariable("CDF_NETWORK_FILE", m_dir);
            Assert.Throws<InvalidOperationException>(() => config.Update());
        }

        [Fact]
        public void ShutdownAndRebootReachThePowerStandInWithTheirFlags()
        {
            int count = EventLogCount();
            // Force and Normal appear as force=1 and force=0; each call adds its own log line,
            // told apart by the flags written for shutdown and reboot.
            PowerManagement.ShutdownSystem(PowerManagement.ShutdownForceFlag.Force);
            PowerManagement.RebootSystem(PowerManagement.ShutdownForceFlag.Normal);

            string[] lines = EventLogLinesAfter(count);
            Assert.Contains(lines, l => l.Contains("SetSystemPowerState state=(none) flags=0x00020000 (Off) options=0x00001000 force=1"));
            Assert.Contains(lines, l => l.Contains("SetSystemPowerState state=(none) flags=0x00800000 (Reset) options=0x00000000 force=0"));
        }

        [Fact]
        public void LxiServerWithoutPlugInLogsTheWarningAndDoesNotListen()
        {
            SetValue(@"SOFTWARE\Agilent", "WebPageInformation", "");
            // Reset first, so a value still at 0 afterwards means no listener thread was started.
            LxiRequiredSupport.comThreadID = 0;
            int count = EventLogCount();

            LxiRequiredSupport.StartLxiServer();

            // With an empty plug-in path, the server logs a warning that names the value as empty.
            Assert.Contains(EventLogLinesAfter(count), l => l.Contains("Warning") && l.Contains("WebPageInformation") && l.Contains("is empty"));
            // Gives any thread that might have started time to set its ID before the check.
            Thread.Sleep(100);
            Assert.Equal(0, LxiRequiredSupport.comThreadID);
        }

        [Fact]
        public void LxiServerTakesThePlugInsValuesListensAndStops()
        {
            // The plug-in path comes from the registry; here it is the assembly that holds the
            // test page information.
            SetValue(@"SOFTWARE\Agilent", "WebPageInformation", typeof(LxiWebPageData.TestWebpageInformation).Assembly.Location);
            LxiRequiredSupport.comThreadID = 0;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Synchronized because the listener thread writes to the console while the test reads
            // the output.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                LxiRequiredSupport.StartLxiServer();
                WaitUntil(() => LxiRequiredSupport.comThreadID != 0);
                // Still no "Done listening" after a short wait, which shows the server keeps
                // listening until it is stopped.
                Thread.Sleep(100);
                Assert.DoesNotContain("Done listening", output.ToString());

                LxiRequiredSupport.StopLxiServer();
                WaitUntil(() => output.ToString().Contains("Done listening for requests"));
            }
            finally
            {
                // The console is restored even when an assertion fails.
                Console.SetOut(console);
            }

            // The static properties hold the values taken from the plug-in when the server
            // started.
            Assert.Equal(new[] { "A.01.02", "C", "6025", "6024", "18", "images/tester.png" },
                new[] { LxiRequiredSupport.RevisionNumber, LxiRequiredSupport.LXIclass, LxiRequiredSupport.ScpiSocketPort,
                    LxiRequiredSupport.ScpiTelnetPort, LxiRequiredSupport.GpibAddress, LxiRequiredSupport.InstrumentImage });
            Assert.True(LxiRequiredSupport.PtpV2Enabled && LxiRequiredSupport.SupportsGPIB && !LxiRequiredSupport.SupportsUSB);

            // The page data the web server asks for.
            ILxiRequired lxi = new LxiRequired(LxiDioMngr.Instance);
            object[] top = lxi.TopPageData();
            Assert.StartsWith("<a href=\"http://support.example/\"", (string)top[0]);
            Assert.Equal("Tester Banner", top[1]);
            Assert.Equal("Tester Model 1", lxi.IndexPageData()[0]);

            object tabStrip = null, script = null, buttons = null;
            // Navigation data comes back through three ref arguments: the tab strip, the script
            // and the buttons.
            lxi.NavigationPageData(ref tabStrip, ref script, ref buttons);
            Assert.Contains("new Tab(\"A0\", \"navbar/welcome.gif\", \"navbar/welcome-over.gif\", \"navbar/welcome-down.gif\", Tab.Selectable)", (string)tabStrip);
            Assert.Contains("new Tab(\"A2\", \"navbar/help.gif\", \"navbar/help-over.gif\", \"navbar/help-down.gif\", Tab.Doit)", (string)tabStrip);
            Assert.Contains("function ATwo()", (string)script);
            Assert.Contains("window.parent.content.getHelp", (string)script);
            // The protected script's text appears in neither the script nor the buttons sent to
            // the page.
            Assert.DoesNotContain("calibrate", (string)script + buttons);
            Assert.Contains("href=\"home.asp\" target=\"content\"", (string)buttons);

            // The protected script button's text stays on the server, behind its index.
            string index = Regex.Match((string)buttons, "PasswordFront.asp\\?page=nothing&amp;functype=3&amp;scriptindex=(\\d+)").Groups[1].Value;
            Assert.Equal("alert('calibrate');", lxi.ScriptValue(index));
            // An index the server does not hold gives an alert script instead of throwing.
            Assert.Equal("alert('Invalid key');", lxi.ScriptValue("0"));
        }

        [Fact]
        public void LxiRequiredSettingsPasswordIdentifyAndFactoryDefaults()
        {
            ILxiRequired lxi = new LxiRequired(LxiDioMngr.Instance);
            lxi.Password = "s3cret";
            lxi.PasswordCheck = true;
            Assert.Equal("s3cret", lxi.Password);
            Assert.True(lxi.PasswordCheck);
            lxi.PasswordCheck = false;

            // Positional settings as this test uses them: DHCP, address, subnet, gateway, dynamic
            // DNS, two DNS servers, host name, description, three null slots, a use-password flag
            // and the password.
            object settings = new object[] { false, "192.0.2.40", "255.255.255.0", "192.0.2.1", false, "192.0.2.53", "192.0.2.54",
                "lxi-tester", "Bench tester", null, null, null, true, "pw2" };
            lxi.ModifyConfigSettings(ref settings);
            NetworkConfiguration config = Retrieved();
            // Description, password, address, gateway, second DNS server and host name each read
            // back as given.
            Assert.Equal(new[] { "Bench tester", "pw2", "192.0.2.40", "192.0.2.1", "192.0.2.54", "lxi-tester" },
                new[] { LxiRequiredSupport.Description, lxi.Password, config.IPAddress, config.Gateway, config.DnsServer2, config.HostName });
            Assert.False(config.Dhcp);

            // Dynamic DNS clears the servers; without "use password" the password stays.
            settings = new object[] { true, "", "", "", true, "192.0.2.53", "", "lxi-tester", "Bench tester", null, null, null, false, "other" };
            lxi.ModifyConfigSettings(ref settings);
            config = Retrieved();
            Assert.True(config.Dhcp);
            Assert.Equal("", config.DnsServer1);
            Assert.Equal("pw2", lxi.Password);

            int notifications = 0;
            // Counts LAN status notifications; two identify changes give two notifications, so
            // each set notifies once.
            LanStatusDetect counter = () => notifications++;
            LanStatusManager.AddLanStatusNotifications(counter);
            lxi.IdentState = true;
            Assert.True(lxi.IdentState);
            lxi.IdentState = false;
            Assert.False(lxi.IdentState);
            // Removed before the count is checked, so later tests do not call into this counter.
            LanStatusManager.RemoveLanStatusNotifications(counter);
            Assert.Equal(2, notifications);

            object[] staticAgain = { false, "192.0.2.40", "255.255.255.0", "192.0.2.1", false, "192.0.2.53", "", "lxi-tester", "Bench tester", null, null, null, false, "" };
            settings = staticAgain;
            lxi.ModifyConfigSettings(ref settings);
            // Factory defaults restore the default password, turn DHCP back on and clear the first
            // DNS server, overriding the static settings just applied.
            lxi.DoFactoryDefaults();
            config = Retrieved();
            Assert.Equal("agilent", lxi.Password);
            Assert.True(config.Dhcp);
            Assert.Equal("", config.DnsServer1);
        }

        [Fact]
        public void NavigationBarKeepsWelcomeFirstWebControlSecondAndHelpLast()
        {
            NavigationBar bar = new NavigationBar();
            // GetButtons refuses a bar that has only what it starts with.
            Assert.Throws<InvalidOperationException>(() => bar.GetButtons());
            bar.AddButton(new NavigationBarButton("control.asp", "navbar/control", "Control", NavigationBarButtonType.WebControl, NavigationBarButtonFunction.None));
            // A second WebControl button is refused.
            Assert.Throws<InvalidOperationException>(() => bar.AddButton(
                new NavigationBarButton("control2.asp", "navbar/control", "Control", NavigationBarButtonType.WebControl, NavigationBarButtonFunction.None)));
            bar.AddButton(new NavigationBarButton("help.htm", "navbar/help", "Help", NavigationBarButtonType.Help, NavigationBarButtonFunction.NewWindow));
            // Only one Help button is allowed, and no button can follow it.
            Assert.Throws<InvalidOperationException>(() => bar.AddButton(
                new NavigationBarButton("help2.htm", "navbar/help", "Help", NavigationBarButtonType.Help, NavigationBarButtonFunction.NewWindow)));
            Assert.Throws<InvalidOperationException>(() => bar.AddButton(
                new NavigationBarButton("late.asp", "navbar/late", "Late", NavigationBarButtonType.Custom, NavigationBarButtonFunction.None)));

            // Welcome is never added, yet it comes first in the result, so the bar starts with it.
            Assert.Equal(new[] { NavigationBarButtonType.Welcome, NavigationBarButtonType.WebControl, NavigationBarButtonType.Help },
                bar.GetButtons().Select(b => b.Type).ToArray());
        }

        [Fact]
        public void MiddlewareTimeAndTimeZonesConvertAndDifferencesRead()
        {
            // A negative offset makes both the hours and the minutes negative.
            Assert.Equal(new TimeSpan(-5, -30, 0), LxiLanUtilities.TimeZoneToTimeSpan("-05:30:00"));

            // Microseconds are cut to whole milliseconds, so .351426 becomes 351 ms.
            DateTime time = LxiLanUtilities.MiddlewareTimeToDateTime("2005/11/02,19:53:21.351426");
            Assert.Equal(new DateTime(2005, 11, 2, 19, 53, 21, 351), time);
            // Formatting writes six fractional digits, so 351 ms comes back as 351000.
            Assert.Equal("2005/11/02,19:53:21.351000", LxiLanUtilities.DateTimeToMiddlewareTime(time));
            // A single fractional digit reads as tenths: .5 is 500 ms.
            Assert.Equal(new DateTime(2005, 11, 2, 19, 53, 21, 500), LxiLanUtilities.MiddlewareTimeToDateTime("2005/11/02,19:53:21.5"));

            // The times are 25 days, 2 hours, 1 minute and 17.101 seconds apart, written as 3
            // weeks and 4 days, with singular unit names for counts of one; the quotes round the
            // first time are accepted.
            Assert.Equal("3 weeks, 4 days, 2 hours, 1 minute, 17.101 seconds",
                LxiLanUtilities.DifferenceBetweenPtpAndOtherTime("\"2005/11/27,21:54:38.452\"", "2005/11/02,19:53:21.351"));
            // When the first time is one day earlier, the difference is negative.
            Assert.Equal("-1 day", LxiLanUtilities.DifferenceBetweenPtpAndOtherTime("2005/11/01,19:53:21.351", "2005/11/02,19:53:21.351"));
            Assert.Equal("None", LxiLanUtilities.DifferenceBetweenPtpAndOtherTime("2005/11/02,19:53:21.351", "2005/11/02,19:53:21.351"));
            // A date that does not parse gives a message instead of an exception.
            Assert.Equal("Unable to calculate the offset.", LxiLanUtilities.DifferenceBetweenPtpAndOtherTime("2005/xx/02,19:53:21.351", "2005/11/02,19:53:21.351"));
        }
    }
}
