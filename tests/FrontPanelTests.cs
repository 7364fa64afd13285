/*
 * Exercises the front panel object and its configuration reader against a panel that each test
 * reaches through a FIFO path set in an environment variable. Tests write text lines to that path
 * to play key presses and knob turns. The panel's input events are collected in a blocking
 * collection, so a test can wait for them one by one, in order. Other tests check identification
 * bytes, memory writes next to each other, key-map entries, and a key map built from an XML
 * configuration and written to the panel.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.Cdf.Api.UI.Gui;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    /// <summary>
    /// The front panel through FrontPanelObject on the stand-in panel (stubs/native/Agilent.Cdf.Api.Unmanaged/hid.c),
    /// which takes its input as text lines on the FIFO that CDF_FRONTPANEL_INPUT names; and FrontPanelXmlReader.
    /// </summary>
    public class FrontPanelTests : IDisposable
    {
        /// <summary>
        /// The exact message the constructor's IOException carries when no panel can be opened; the
        /// failure test compares it in full.
        /// </summary>
        const string NotConnected = "Can not open Agilent Front Panel DataIo interface - is front panel connected?";
        /// <summary>
        /// A new GUID per test instance gives each test its own channel path, so input from one
        /// test cannot reach another; xUnit builds a new instance for every test.
        /// </summary>
        readonly string m_channel = Path.Combine(Path.GetTempPath(), "cdf-panel-" + Guid.NewGuid().ToString("N"));

        public FrontPanelTests()
        {
            // Set before any panel is opened in the test, so the panel picks up this test's
            // channel path.
            Environment.SetEnvironmentVariable("CDF_FRONTPANEL_INPUT", m_channel);
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so tests that never used the
            // channel still end cleanly.
            File.Delete(m_channel);
        }

        /// <summary>Sends input lines to the panel, as a key press or knob turn would.</summary>
        void Send(string lines)
        {
            // FileMode.Open never creates the path, so the channel must already exist when Send
            // runs; the stream is closed again after each call.
            using (FileStream channel = new FileStream(m_channel, FileMode.Open, FileAccess.Write))
            {
                // Several events go in one call by separating lines with newlines, as the lockout
                // test does with three.
                byte[] bytes = Encoding.ASCII.GetBytes(lines);
                channel.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>The panel's input events, each as "kind byte2 byte3" of its report.</summary>
        static BlockingCollection<string> Listen(FrontPanelObject panel)
        {
            // Handlers run on whichever thread raises the events, so a thread-safe collection lets
            // the test thread block until they arrive.
            BlockingCollection<string> events = new BlockingCollection<string>();
            // Bytes 2 and 3 of each report are written as decimal numbers, so a report carrying 2
            // and 5 reads as "key 2 5".
            panel.InstrumentKeyPress += (s, e) => events.Add("key " + e.GetInputReport()[2] + " " + e.GetInputReport()[3]);
            panel.RawKeyPress += (s, e) => events.Add("raw " + e.GetInputReport()[2] + " " + e.GetInputReport()[3]);
            panel.UniqueReport += (s, e) => events.Add("unique " + e.GetInputReport()[2] + " " + e.GetInputReport()[3]);
            // The knob's step count is byte 2 read as signed: casting to sbyte turns 253 into -3,
            // so a turn the other way reads back negative.
            panel.RpgSpin += (s, e) => events.Add("rpg " + (sbyte)e.GetInputReport()[2]);
            return events;
        }

        static string Next(BlockingCollection<string> events)
        {
            string e;
            // Waits at most 5000 ms for the next event, then fails the test rather than hanging.
            Assert.True(events.TryTake(out e, 5000), "no input event");
            return e;
        }

        [Fact]
        public void OpenReadsFirmwareInformationAndIdentification()
        {
            using (FrontPanelObject panel = new FrontPanelObject())
            {
                byte[] info = new byte[63];
                Assert.True(panel.GetFirmwareInformation(info));
                Assert.Equal(3, info[3]);
                Assert.True(panel.IsMicrochipFrontPanel);
                Assert.Equal(32768, panel.EepromSize);
                Assert.Equal(32128, panel.IdentificationAddress);
                // The key map address is bytes 7 and 8 taken as a little-endian 16-bit value plus
                // 13; bytes 0x00 and 0x01 would give 256 + 13 = 269.
                Assert.Equal(info[7] + (info[8] << 8) + 13, panel.KeyMapAddress);

                byte[] id = new byte[64];
                // The first two identification bytes come back as the hardware revision 3 + 1 ×
                // 256 = 259; the part number text starts at byte 2.
                id[0] = 3;
                id[1] = 1;
                Encoding.ASCII.GetBytes("N9912-60001").CopyTo(id, 2);
                Assert.True(panel.WriteIdentificationBytes(id));
                byte[] back = new byte[64];
                Assert.True(panel.ReadIdentificationBytes(back));
                // The whole 64-byte block reads back unchanged, while the part number reader
                // returns only the text, without the zero bytes after it.
                Assert.Equal(id, back);
                Assert.Equal(259, panel.ReadHardwareRevision());
                Assert.Equal("N9912-60001", panel.ReadHardwarePartNumber());
                // 65 bytes is one more than the identification block holds and is rejected with
                // ArgumentException, not with a false return.
                Assert.Throws<ArgumentException>(() => panel.WriteIdentificationBytes(new byte[65]));
            }
        }

        [Fact]
        public void MemoryWritesKeepTheirNeighboursAndReadBack()
        {
            using (FrontPanelObject panel = new FrontPanelObject())
            {
                byte[] data = new byte[100];
                for (int i = 0; i < data.Length; i++)
                {
                    // The value (i*7+1) wraps past 255 and differs from each neighbour, so a
                    // shifted or misplaced write shows up in the comparison.
                    data[i] = (byte)(i * 7 + 1);
                }
                // Single bytes beside the block: the 64-byte padding must keep them.
                Assert.True(panel.WriteEeprom(new byte[] { 0x5A }, 999, 1));
                Assert.True(panel.WriteEeprom(new byte[] { 0xA5 }, 1100, 1));
                // The block covers addresses 1000 through 1099, leaving 999 and 1100 as the single
                // bytes on either side of it.
                Assert.True(panel.WriteEeprom(data, 1000, data.Length));
                byte[] back = new byte[102];
                // Reading 102 bytes from 999 takes in both neighbours: back[0] is address 999 and
                // back[101] is address 1100.
                Assert.True(panel.ReadEeprom(back, 999, back.Length));
                Assert.Equal(0x5A, back[0]);
                Assert.Equal(0xA5, back[101]);
                Assert.Equal(data, back.Skip(1).Take(100).ToArray());
                // A 100-byte write that starts 10 bytes before the end would run past EepromSize,
                // so it throws instead of writing.
                Assert.Throws<ArgumentException>(() => panel.WriteEeprom(data, panel.EepromSize - 10, data.Length));

                Assert.True(panel.SetKeyMap(2, 5, KeyType.RowColumn, 0, 0x3A));
                byte[] entry = new byte[3];
                // Entries follow a 3-byte header, 3 bytes each, in a grid eight columns wide, so
                // row 2, column 5 is entry 2 × 8 + 5 = 21.
                Assert.True(panel.ReadEeprom(entry, panel.KeyMapAddress + 3 + 21 * 3, 3));
                Assert.Equal(new byte[] { 2, 0, 0x3A }, entry);
            }
        }

        [Fact]
        public void SettingsAreAcknowledgedAndLockoutAndRawInputSwitch()
        {
            using (FrontPanelObject panel = new FrontPanelObject())
            {
                BlockingCollection<string> events = Listen(panel);
                Assert.True(panel.DisplayOn(true));
                Assert.True(panel.BacklightOn(true));
                Assert.True(panel.DisplayIntensity(80));
                Assert.True(panel.AudioMute(true));
                Assert.True(panel.SetMiscLedState(true));
                byte led;
                // Reading the LED back after SetMiscLedState(true) gives 1, which shows that the
                // setting reached the panel.
                Assert.True(panel.ExecuteReadCycle(5, IOSpace.IO, out led));
                Assert.Equal(1, led);

                // With raw input on, a key line comes back through RawKeyPress rather than
                // InstrumentKeyPress.
                Assert.True(panel.SetSendRawFrontPanelInput(true));
                Send("key 1 2\n");
                Assert.Equal("raw 1 2", Next(events));
                Assert.True(panel.SetSendRawFrontPanelInput(false));

                Assert.True(panel.SetKeyLockout(Lockout.AllButLocal));
                // Under this lockout the key press and the knob turn raise nothing, so the first
                // event the test receives is the unique key sent after them.
                Send("key 0 0\nrpg 1\nunique 1 0\n");
                Assert.Equal("unique 1 0", Next(events));
                Assert.True(panel.SetKeyLockout(Lockout.None));
            }
        }

        [Fact]
        public void KeyPressAndRpgTurnRaiseTheirEvents()
        {
            using (FrontPanelObject panel = new FrontPanelObject())
            {
                BlockingCollection<string> events = Listen(panel);
                // Both lines go in one write and arrive as two events, in the order they were
                // sent.
                Send("key 2 5\nrpg -3\n");
                Assert.Equal("key 2 5", Next(events));
                Assert.Equal("rpg -3", Next(events));
            }
        }

        [Fact]
        public void AClosedDataChannelOpensAgainAndDisposeClosesIt()
        {
            int[] productIds = { 0x210A, 0x220A };
            DataIOInterface channel = new DataIOInterface();
            BlockingCollection<byte[]> reports = new BlockingCollection<byte[]>();
            channel.DataIOInReportReceived += (s, e) => reports.Add(e.GetInputReport());
            Assert.True(channel.OpenSession(true, productIds));
            // Closing and reopening the same object must succeed, and input sent after the reopen
            // must still arrive as a report.
            channel.CloseSession();
            Assert.True(channel.OpenSession(true, productIds));
            Send("key 2 5\n");
            byte[] report;
            Assert.True(reports.TryTake(out report, 5000), "no input report");
            channel.Dispose();
            // A new panel object opens only after Dispose, which shows that the data channel
            // released its session.
            new FrontPanelObject().Dispose();
        }

        [Fact]
        public void OpenFailsWithTheCodesMessageWithoutAPanelAndWhileItIsOpen()
        {
            // With this variable at 0 the panel counts as absent; finally clears it so later tests
            // see a panel even if the assertion fails.
            Environment.SetEnvironmentVariable("CDF_FRONTPANEL_ATTACHED", "0");
            try
            {
                Assert.Equal(NotConnected, Assert.Throws<IOException>(() => new FrontPanelObject()).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CDF_FRONTPANEL_ATTACHED", null);
            }
            // The stand-in serves one session: a second open fails until Dispose closes the first.
            FrontPanelObject first = new FrontPanelObject();
            // The second open fails with the same message as the missing-panel case.
            Assert.Equal(NotConnected, Assert.Throws<IOException>(() => new FrontPanelObject()).Message);
            first.Dispose();
            // Opening again after Dispose succeeds, so the failure above came from the session
            // still being open.
            new FrontPanelObject().Dispose();
        }

        /// <summary>
        /// Two rows by eight columns with four keys, one of each kind. Keys are indexed row ×
        /// Columns + column, so these are keys 0, 1, 8 and 15.
        /// </summary>
        const string Configuration = @"<?xml version='1.0' encoding='utf-8'?>
<FrontPanelConfiguration xmlns='http://tempuri.org/FrontPanelConfiguration.xsd'>
  <LoggingLevel>0</LoggingLevel><Rows>2</Rows><Columns>8</Columns>
  <hubSpec><idVendor>1060</idVendor><idProduct>9492</idProduct><portNumberAttachedToFrontPanelProcessor>2</portNumberAttachedToFrontPanelProcessor></hubSpec>
  <hubSpec><idVendor>1133</idVendor><idProduct>2578</idProduct><portNumberAttachedToFrontPanelProcessor>4</portNumberAttachedToFrontPanelProcessor></hubSpec>
  <rpg>
    <rpgMultiplier>1</rpgMultiplier><rpgDigitallyFilter>true</rpgDigitallyFilter>
    <rpgClockwiseKeyCode>82</rpgClockwiseKeyCode><rpgClockwiseModifier>0</rpgClockwiseModifier><rpgClockwiseScanCode>72</rpgClockwiseScanCode>
    <rpgCounterclockwiseKeyCode>81</rpgCounterclockwiseKeyCode><rpgCounterclockwiseModifier>0</rpgCounterclockwiseModifier><rpgCounterclockwiseScanCode>80</rpgCounterclockwiseScanCode>
    <SendRpgViaDataIo>true</SendRpgViaDataIo><SendRpgViaKeyboard>false</SendRpgViaKeyboard><SendRpgViaMouse>false</SendRpgViaMouse>
    <RpgInterruptsOnlyOnINT0>false</RpgInterruptsOnlyOnINT0><RpgViaMouseRightShift>0</RpgViaMouseRightShift>
    <RpgViaKeyboardClockwiseKey>43</RpgViaKeyboardClockwiseKey><RpgViaKeyboardCounterclockwiseKey>45</RpgViaKeyboardCounterclockwiseKey>
  </rpg>
  <boot><BootHidModifier>0</BootHidModifier><BootHidKeycode>58</BootHidKeycode><MinimizePowerAtStart>false</MinimizePowerAtStart></boot>
  <keys>
    <rowColSpec><row>0</row><column>0</column><buttonLabel>Preset</buttonLabel><EmitBootKeyIfBooting>true</EmitBootKeyIfBooting>
      <qwertyKey><hidModifier>0</hidModifier><hidKeycode>58</hidKeycode></qwertyKey></rowColSpec>
    <rowColSpec><row>0</row><column>1</column>
      <rowColumnKey><isMapped>true</isMapped><mapSpec><VirtualModifier>0</VirtualModifier><VirtualKeycode>112</VirtualKeycode>
        <scanCode>59</scanCode><applicationSet>RowColumnKey Applications</applicationSet></mapSpec></rowColumnKey></rowColSpec>
    <rowColSpec><row>1</row><column>0</column><volumeKey><LSB>233</LSB><MSB>0</MSB></volumeKey></rowColSpec>
    <rowColSpec><row>1</row><column>7</column><buttonLabel>Local</buttonLabel><uniqueKey><LSB>1</LSB><MSB>0</MSB></uniqueKey></rowColSpec>
  </keys>
  <ApplicationSet><applicationSetName>RowColumnKey Applications</applicationSetName><applicationName>Instrument.exe</applicationName></ApplicationSet>
  <ApplicationSet><applicationSetName>RPG Equals MouseWheel Applications</applicationSetName><applicationName>iexplore.exe</applicationName></ApplicationSet>
</FrontPanelConfiguration>";

        static FrontPanelXmlReader Reader(string xml)
        {
            // The reader takes a file path, so the XML goes through a temporary file; the schema
            // is looked up beside the reader's assembly.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            string schema = Path.Combine(Path.GetDirectoryName(typeof(FrontPanelXmlReader).Assembly.Location), "FrontPanelConfiguration.xsd");
            try
            {
                FrontPanelXmlReader reader = new FrontPanelXmlReader(path, schema);
                // Only a configuration with "two" in it is expected to fail validation; every
                // other one must validate.
                Assert.Equal(!xml.Contains(">two<"), reader.ValidateXmlFile());
                return reader;
            }
            finally
            {
                // The file is gone before the reader is used, so later calls on it depend on the
                // document having been read by then.
                File.Delete(path);
            }
        }

        [Fact]
        public void ConfigurationBuildsTheKeyMapThatIsWrittenToThePanel()
        {
            FrontPanelXmlReader reader = Reader(Configuration);
            AgilentFrontPanelKey[] keys = reader.GetKeys();
            Assert.True(keys[0].IsQwertyKey && keys[0].EmitBootKeyIfBooting && keys[1].IsRowColumnKey && keys[8].IsVolumeKey && keys[15].IsUniqueKey);
            Assert.Equal("Local", keys[15].ButtonLabel);
            // A key that leaves out its label and boot flag has neither, whatever the key before it had.
            Assert.Null(keys[1].ButtonLabel);
            byte[] map = reader.ConstructDesiredKeyMap(keys);
            // 243 bytes is a 3-byte header plus 80 entries of 3 bytes, so the map holds far more
            // slots than the 16 keys configured.
            Assert.Equal(243, map.Length);
            // The first nine bytes are the header followed by the entries for key 0 and key 1.
            Assert.Equal("02-00-00-81-00-3A-02-00-01", BitConverter.ToString(map, 0, 9));
            // Entry 8 starts at 3 + 8 × 3 = 27 and holds the volume key, whose LSB 233 is E9.
            Assert.Equal("04-E9-00", BitConverter.ToString(map, 3 + 8 * 3, 3));
            // With fewer columns, the grid's further columns have no key.
            reader = Reader(Configuration.Replace("<Columns>8</Columns>", "<Columns>4</Columns>").Replace("<column>7</column>", "<column>3</column>"));
            map = reader.ConstructDesiredKeyMap(reader.GetKeys());
            // In the map, entry 4 is row 0, column 4 of an eight-wide grid, which the four-column
            // configuration leaves without a key.
            Assert.Equal("00-00-04", BitConverter.ToString(map, 3 + 4 * 3, 3));
            // Row 1, column 0 still lands at entry 8, so map rows stay eight entries apart
            // whatever Columns says.
            Assert.Equal("04-E9-00", BitConverter.ToString(map, 3 + 8 * 3, 3));
            reader = Reader(Configuration);
            // Hub specs come back in document order, as HubSpec objects in an ArrayList.
            ArrayList hubs = reader.GetHubSpecs();
            Assert.Equal(1060, ((HubSpec)hubs[0]).idVendor);
            Assert.Equal(4, ((HubSpec)hubs[1]).portNumberAttachedToFrontPanelProcessor);

            using (FrontPanelObject panel = new FrontPanelObject())
            {
                // The built map is written at the key map address and read back whole.
                Assert.True(panel.WriteEeprom(map, panel.KeyMapAddress, map.Length));
                byte[] back = new byte[map.Length];
                Assert.True(panel.ReadEeprom(back, panel.KeyMapAddress, back.Length));
                Assert.Equal(map, back);
            }
        }

        [Fact]
        public void PrefixedConfigurationGivesItsApplicationSetsAndAnInvalidOneIsRefused()
        {
            // Binds the namespace to the prefix mstns and prefixes every opening and closing tag
            // name; the XML declaration is left alone because "?" is not a word character.
            string prefixed = Regex.Replace(Configuration.Replace("xmlns=", "xmlns:mstns="), @"<(/?)(\w)", "<$1mstns:$2");
            FrontPanelXmlReader reader = Reader(prefixed);
            Assert.Equal(2, reader.NumberOfRows);
            // The row-column set and the mouse-wheel set each hold the one application named for
            // them; no set is named for the RPG-as-key case, so that list is empty.
            ApplicationSet rowColumn = (ApplicationSet)reader.RowColumnKeyApplicationSets()[0];
            Assert.Equal(new object[] { "Instrument.exe" }, rowColumn.Applications.Cast<object>());
            Assert.Equal(new object[] { "iexplore.exe" }, ((ApplicationSet)reader.RpgAsMouseWheelApplicationSets()[0]).Applications.Cast<object>());
            Assert.Empty(reader.RpgAsKeyApplicationSets());

            // "two" is not a valid row count, so the assertion inside Reader expects
            // ValidateXmlFile to return false.
            Reader(Configuration.Replace("<Rows>2</Rows>", "<Rows>two</Rows>"));
        }
    }
}
