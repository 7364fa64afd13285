/*
 * Drives the SCPI command engine end to end, the way a remote client would. Each test gets a fresh
 * ScpiTree with its status system and optional subsystems, wrapped in a ScpiParser behind a
 * GenericScpiServer, and sends whole program messages over a session. Responses come back as
 * newline-terminated strings, and errors are read back through SYST:ERR?. Some tests add their own
 * nodes to the tree, open a second session to show per-session state, or change environment
 * variables, static LAN settings or a connection thread, restoring what they change in finally
 * blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Agilent.Cdf.Api.Lxi;
using Agilent.Cdf.Api.Security;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;
using Agilent.Cdf.Api.UI.UIAdapters;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    /// <summary>The engine as the program builds it, asked through GenericScpiServer as a client asks.</summary>
    [Collection("Registry and flash")]
    public class ScpiEngineTests : IDisposable
    {
        /// <summary>
        /// Signature of the *RST action: one SessionId argument, which matches the single
        /// SessionIdDataElement passed alongside it in the constructor.
        /// </summary>
        delegate void ResetHandler(SessionId sessionId);

        /// <summary>
        /// Counts calls to the reset handler; CommonCommandsAnswer sends *RST once and expects this
        /// to be exactly 1.
        /// </summary>
        int m_resets;
        readonly ScpiTree m_tree;
        readonly GenericScpiServer m_server;
        readonly SessionId m_session;

        /// <summary>
        /// xUnit builds a new instance for each fact, so every test gets its own tree, server and
        /// session, and nodes added by one test do not reach another.
        /// </summary>
        public ScpiEngineTests()
        {
            ScpiStatusSystem statusSystem = new ScpiStatusSystem(false, false);
            // "1.0" is the version string that *IDN? reports as its last field.
            m_tree = new ScpiTree(statusSystem, "1.0", new CommandUIAction(new ResetHandler(s => m_resets++), null,
                new DataElement[] { SessionIdDataElement.Instance }));
            // Adds the optional nodes with all three switches on; the tests below query MMEM,
            // SYST:COMM:LAN, SYST:PDOW and SYST:HELP headers through this tree.
            m_tree.AddAllOptionalNodes(true, true, true);
            m_server = new GenericScpiServer(new ScpiParser(m_tree));
            m_session = m_server.CreateConnection();
        }

        public void Dispose()
        {
            // Closes the session opened in the constructor once each test ends.
            m_server.CloseConnection(m_session);
        }

        /// <summary>
        /// Sends one program message on the test's own session and returns the full response text,
        /// which is empty when the message holds no query.
        /// </summary>
        string Ask(string message)
        {
            return m_server.Parse(m_session, message);
        }

        [Fact]
        public void CommonCommandsAnswer()
        {
            // The model and serial fields come from SecureStorage, so the expected string is built
            // from the same properties.
            Assert.Equal("Agilent Technologies," + SecureStorage.ModelNumber + "," + SecureStorage.SerialNumber + ",1.0\n", Ask("*IDN?"));
            // *SRE 255 reads back as 191 because bit 6 (64) of the service request enable mask
            // cannot be set: 255 - 64 = 191. *ESE 36 enables bits 32 and 4.
            Assert.Equal("36;191;0\n", Ask("*ESE 36;*SRE 255;*PSC 0;*ESE?;*SRE?;*PSC?"));
            // The undefined header queues an error and sets the command error bit (32) in the
            // event status register.
            Ask("FOO");
            // Error queue (4) and ESB (32), both enabled, so MSS (64) too.
            Assert.Equal("100\n", Ask("*STB?"));
            // MSS follows the enable mask both ways.
            Assert.Equal("36\n", Ask("*SRE 0;*STB?;*SRE 255"));
            // The trailing *SRE 255 in the previous message restored the mask, so MSS is set
            // again: 4 + 32 + 64 = 100.
            Assert.Equal("100\n", Ask("*STB?"));
            // Reading *ESR? returns the latched 32 and clears the register, so the second read
            // returns 0.
            Assert.Equal("32\n", Ask("*ESR?"));
            Assert.Equal("0\n", Ask("*ESR?"));
            // *CLS empties the queue and the registers but keeps the enable masks.
            Assert.Equal("0;191;36\n", Ask("*CLS;*STB?;*SRE?;*ESE?"));
            // With no operation pending, *OPC sets the operation complete bit (1) at once.
            Assert.Equal("1\n", Ask("*OPC;*ESR?"));
            Assert.Equal("1\n", Ask("*WAI;*OPC?"));
            m_tree.AddOption("EXT");
            Assert.Equal("EXT\n", Ask("*OPT?"));
            // *RST produces no response text, but it does run the reset handler once.
            Assert.Equal("", Ask("*RST"));
            Assert.Equal(1, m_resets);
            Assert.Equal("0,\"No error\"\n", Ask("SYST:ERR?"));
        }

        [Fact]
        public void ErrorQueueHoldsEachSessionsErrorsOldestFirst()
        {
            // The numeric suffix element allows suffixes up to 4, so TRAC4 is accepted and TRAC5
            // is refused with -114.
            ScpiNode trace = m_tree.AddNodeToRoot(new ScpiNode("TRACe", new DecimalNumericParameter(new IntDataElement(0))));
            trace.NumericSuffix = new NumericSuffixDataElement(4);
            SessionId other = m_server.CreateConnection();
            // Five faulty units in one message, in the order of the expected errors: unknown
            // header FOO (-113), a number where MMEM:CDIR wants a string (-151), *ESE without a
            // value (-109), suffix 5 (-114), and an extra value for *ESE (-108). The colon before
            // MMEM returns the header path to the root.
            Ask("FOO;:MMEM:CDIR 5;*ESE;TRAC5 1;TRAC4 1;*ESE 1,2");
            // The second session's queue is empty, so errors stay with the session that caused
            // them.
            Assert.Equal("0,\"No error\"\n", m_server.Parse(other, "SYST:ERR?"));
            m_server.CloseConnection(other);
            // Entries that end with ';' are followed by extra text in the actual error, which is
            // why the check is a prefix match.
            foreach (string error in new[] { "-113,\"Undefined header;", "-151,\"Invalid string data;", "-109,\"Missing parameter\"",
                "-114,\"Header suffix out of range", "-108,\"Parameter not allowed\"" })
            {
                Assert.StartsWith(error, Ask("SYST:ERR?"));
            }
            Assert.Equal("0,\"No error\"\n", Ask("SYST:ERR?"));

            // Thirty-one undefined headers: the first 29 are kept, and the 30th slot holds -350 in
            // place of the rest.
            Ask(string.Join(";", Enumerable.Repeat("FOO", 31).ToArray()));
            for (int i = 0; i < 29; i++)
            {
                Assert.StartsWith("-113,", Ask("SYST:ERR?"));
            }
            Assert.Equal("-350,\"Queue overflow\"\n", Ask("SYST:ERR?"));
        }

        [Fact]
        public void ACommandOfADisabledGroupIsASettingsConflict()
        {
            ScpiNode level = m_tree.AddNodeToRoot(new ScpiNode("LEVel", new DecimalNumericParameter(new IntDataElement(0))));
            DisableGroup locked = new DisableGroup("locked");
            // The node's disabler joins the group, so disabling the group blocks LEVel as a
            // command.
            locked.Add(level.CommandDisabler);
            locked.Disabled = true;
            // The set is refused and the value stays 0, but the query still answers while the
            // command is disabled.
            Assert.Equal("0\n", Ask("LEV 1;LEV?"));
            Assert.Equal("-221,\"Settings conflict\"\n", Ask("SYST:ERR?"));
        }

        [Fact]
        public void SystemAndStatusSubsystemsAnswer()
        {
            // SYST:VERS? reports the SCPI version the engine claims, 1999.0.
            Assert.Equal("1999.0\n", Ask("SYST:VERS?"));
            ScpiStatusRegister questionable = m_tree.StatusSystem.QuestionableStatusRegister;
            // After the first full header, ENAB, NTR and PTR resolve within STAT:QUES, following
            // the SCPI rule that later headers in a message stay on the last node's path.
            Assert.Equal("5;1;2\n", Ask("STAT:QUES:ENAB 5;ENAB?;NTR 1;PTR 2;NTR?;PTR?"));
            Assert.Equal("4;3\n", Ask("STAT:OPER:PTR 4;NTR 3;PTR?;NTR?"));
            // Setting bits 0 and 1 gives condition 3. PTR 2 latches only the rising edge of bit 1,
            // so the event register reads 2, and reading it clears it to 0.
            questionable.SetConditionBit(0, m_session, false);
            questionable.SetConditionBit(1, m_session, false);
            Assert.Equal("3;2;0\n", Ask("STAT:QUES:COND?;EVEN?;EVEN?"));
            // Clearing bit 1, then bit 0, produces falling edges. NTR 1 latches only bit 0, which
            // the enable mask 5 (bits 0 and 2) passes to the status byte.
            questionable.ClearConditionBit(1, m_session, false);
            questionable.ClearConditionBit(0, m_session, false);
            // The enabled event sets QUES (8) in the status byte until it is read.
            Assert.Equal("0;8;1;0\n", Ask("STAT:QUES:COND?;*STB?;:STAT:QUES?;*STB?"));

            // The answer is a definite-length block: '#', one digit n, n digits giving the byte
            // count, the data, then '\n'. For "#3123…", n is 3 and the data is 123 bytes, so the
            // length equals the total minus '#', the digit, the newline and n.
            string headers = Ask("SYST:HELP:HEAD?");
            int digits = headers[1] - '0';
            Assert.Equal(int.Parse(headers.Substring(2, digits)), headers.Length - 3 - digits);
            Assert.Contains("*IDN?", headers);
            Assert.Contains(":MMEMory:CDIRectory", headers);
        }

        [Fact]
        public void MassMemoryChangesDirectoryAndResetReturnsToTheDefault()
        {
            // A unique temporary directory keeps runs from seeing each other's files.
            string root = Path.Combine(Path.GetTempPath(), "cdf-mmem-" + Guid.NewGuid().ToString("N"));
            string previous = Environment.GetEnvironmentVariable("CDF_MMEM_DIRECTORY");
            // The engine takes its default mass-memory directory from this variable, and the *RST
            // below makes it read the new value.
            Environment.SetEnvironmentVariable("CDF_MMEM_DIRECTORY", root);
            try
            {
                Ask("*RST");
                Directory.CreateDirectory(Path.Combine(root, "data"));
                Assert.Equal("\"" + root + "\"\n", Ask("MMEM:CDIR?"));
                // A relative name is resolved against the current directory.
                Assert.Equal("\"" + Path.Combine(root, "data") + "\"\n", Ask("MMEM:CDIR 'data';CDIR?"));
                // Neither the missing directory nor the 300-character name changes the directory;
                // each queues one error, which is read back below in the same order.
                Ask("MMEM:CDIR 'missing'");
                Ask("MMEM:CDIR '" + new string('x', 300) + "'");
                Assert.Equal("-251,\"Missing mass storage;A volatile memory has not been enabled.\"\n", Ask("SYST:ERR?"));
                Assert.StartsWith("-257,\"File name error;Path too long", Ask("SYST:ERR?"));
                Assert.Equal("\"" + Path.Combine(root, "data") + "\"\n", Ask("MMEM:CDIR?"));
                // *RST returns to the default directory taken from the environment variable.
                Assert.Equal("\"" + root + "\"\n", Ask("*RST;MMEM:CDIR?"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("CDF_MMEM_DIRECTORY", previous);
                // Deleting recursively removes the "data" subdirectory as well.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LanPowerAndPasswordCommandsReachTheirStandIns()
        {
            // The current LAN settings are saved so the finally block can put them back.
            string address = Ask("SYST:COMM:LAN:ADDR?");
            string mask = Ask("SYST:COMM:LAN:SMAS?");
            string gateway = Ask("SYST:COMM:LAN:DGAT?");
            try
            {
                // Three sets, then three queries in one message; the answers are joined with ';'
                // and each string is quoted.
                Assert.Equal("\"10.1.2.3\";\"255.255.0.0\";\"10.1.0.1\"\n", Ask(
                    "SYST:COMM:LAN:ADDR '10.1.2.3';SMAS '255.255.0.0';DGAT '10.1.0.1';ADDR?;SMAS?;DGAT?"));
                // The loopback address is refused with -232, and the settings made above stay in
                // place.
                Ask("SYST:COMM:LAN:ADDR '127.0.0.1'");
                Assert.Equal("-232,\"Invalid format;Invalid value: 127.0.0.1. Must be valid IP address.\"\n", Ask("SYST:ERR?"));
            }
            finally
            {
                // Trim drops only the trailing newline, so the saved answers keep their quotes and
                // are sent back as string parameters.
                Ask("SYST:COMM:LAN:ADDR " + address.Trim() + ";SMAS " + mask.Trim() + ";DGAT " + gateway.Trim());
            }
            Assert.Equal("\"" + Dns.GetHostName() + "\"\n", Ask("SYST:COMM:LAN:HNAM?"));
            Assert.NotEqual("\"\"\n", Ask("SYST:COMM:LAN:MAC?"));

            // The password and the password-check flag are static and process-wide, so they are
            // restored in the finally block.
            string password = LxiRequiredSupport.Password;
            try
            {
                // Two equal arguments set the password and turn password checking on.
                Ask("SYST:COMM:LAN:CPAS 'secret','secret'");
                Assert.Equal("secret", LxiRequiredSupport.Password);
                Assert.True(LxiRequired.PasswordCheck);
                // Neither a wrong single password nor a pair that does not match turns the check
                // off.
                Ask("SYST:COMM:LAN:CPAS 'wrong';CPAS 'a','b'");
                Assert.True(LxiRequired.PasswordCheck);
                Ask("SYST:COMM:LAN:CPAS 'secret'");
                Assert.False(LxiRequired.PasswordCheck);
                Ask("SYST:COMM:LAN:CPAS 'secret','secret';CPAS");
                Assert.False(LxiRequired.PasswordCheck);
                // Exactly two -224 errors are queued across these messages, and then the queue is
                // empty.
                Assert.StartsWith("-224,", Ask("SYST:ERR?"));
                Assert.StartsWith("-224,", Ask("SYST:ERR?"));
                Assert.Equal("0,\"No error\"\n", Ask("SYST:ERR?"));
            }
            finally
            {
                LxiRequiredSupport.Password = password;
                LxiRequired.PasswordCheck = false;
            }

            // The event log file is named by this variable; power-state calls are recorded in it.
            string log = Environment.GetEnvironmentVariable("CDF_EVENT_LOG");
            Ask("SYST:PDOW FORC;:SYST:PUP");
            // Only the power-state lines are kept, so the last two belong to PDOW FORC and PUP, in
            // that order.
            string[] lines = File.ReadAllLines(log).Where(line => line.Contains("SetSystemPowerState")).ToArray();
            Assert.Contains("(Off)", lines[lines.Length - 2]);
            Assert.Contains("force=1", lines[lines.Length - 2]);
            Assert.Contains("(Reset)", lines[lines.Length - 1]);
            Assert.Contains("force=0", lines[lines.Length - 1]);
        }

        [Fact]
        public void LanPasswordIsKeptAcrossARestart()
        {
            string password = LxiRequiredSupport.Password;
            // A temporary flash directory keeps the saved LAN settings out of the real storage
            // location.
            string previousFlashDir = Environment.GetEnvironmentVariable("CDF_FLASH_DIR");
            string flashDir = Path.Combine(Path.GetTempPath(), "cdf-flash-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("CDF_FLASH_DIR", flashDir);
            try
            {
                // The password is saved with the LAN settings in the flash directory named above.
                Ask("SYST:COMM:LAN:CPAS 'Bench#77','Bench#77'");

                // A restart begins with the default password; the LXI start reads the saved settings.
                LxiRequiredSupport.Password = LxiRequiredSupport.DefaultLxiPassword;
                // Reading the saved settings restores the password that was set over SCPI.
                LxiRequiredSupport.ReadLxiSettings();
                Assert.Equal("Bench#77", LxiRequiredSupport.Password);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CDF_FLASH_DIR", previousFlashDir);
                Directory.Delete(flashDir, true);
                LxiRequiredSupport.Password = password;
                LxiRequired.PasswordCheck = false;
            }
        }

        [Fact]
        public void AStartedConnectionIsServedOnItsOwnThreadUntilItsInputEnds()
        {
            int created = 0, closing = 0;
            // The events are static, so each handler counts only those raised by this test's
            // server.
            EventHandler<StreamLifetimeEventArgs> onCreated = (sender, e) => { if (sender == m_server) created++; };
            EventHandler<StreamLifetimeEventArgs> onClosing = (sender, e) => { if (sender == m_server) closing++; };
            ScpiServer.StreamCreated += onCreated;
            ScpiServer.StreamClosing += onClosing;
            MemoryStream output = new MemoryStream();
            try
            {
                // The input holds three program messages, one per line. FOO produces no response,
                // so the output starts with the *ESE? answer followed by the error text.
                m_server.StartConnection(new MemoryStream(Encoding.ASCII.GetBytes("*ESE 8;*ESE?\nFOO\nSYST:ERR?\n")), output);
                // The output is checked only after Dispose, by which point the connection thread
                // has written its answers.
                m_server.Dispose();
            }
            finally
            {
                // The static events are detached so that later tests do not keep calling these
                // handlers.
                ScpiServer.StreamCreated -= onCreated;
                ScpiServer.StreamClosing -= onClosing;
            }
            Assert.True(m_server.Disposed);
            Assert.StartsWith("8\n-113,\"Undefined header;", Encoding.ASCII.GetString(output.ToArray()));
            // One connection gives exactly one created event and one closing event.
            Assert.Equal(1, created);
            Assert.Equal(1, closing);
        }

        /// <summary>
        /// Signature of a query action that takes no arguments and returns the value to report.
        /// </summary>
        delegate int LevelQuery();

        [Fact]
        public void TwoSessionsAskingSuffixesOfOneNodeAtOnceEachGetTheirOwnAnswer()
        {
            ManualResetEvent entered = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            IntDataElement first = new IntDataElement(0);
            IntDataElement second = new IntDataElement(0);
            // The queries are chosen by numeric suffix: CHAN1 runs the first one, which signals
            // entered and then blocks until released, and CHAN2 runs the second, which returns 2.
            ScpiQuery[] queries =
            {
                new ScpiQuery(null, new QueryUIAction(new LevelQuery(() => { entered.Set(); release.WaitOne(5000); return 1; }), first, null),
                    new DecimalNumericParameter(first)),
                new ScpiQuery(null, new QueryUIAction(new LevelQuery(() => 2), second, null), new DecimalNumericParameter(second)),
            };
            NumericSuffixDataElement channel = new NumericSuffixDataElement(2);
            // The suffix element allows 1 and 2, and it is also passed to the node as its numeric
            // suffix.
            m_tree.AddNodeToRoot(new ScpiNode("CHANnel", null, queries, null, null, new[] { channel })).NumericSuffix = channel;
            SessionId other = m_server.CreateConnection();
            string answer = null;
            Thread asking = new Thread(() => answer = Ask("CHAN1?"));
            asking.Start();
            // The 5000 ms timeouts keep the test from hanging if the first query is never reached.
            Assert.True(entered.WaitOne(5000));
            // The second session is answered while the first is still blocked inside the same
            // node, and it gets its own suffix's value.
            Assert.Equal("2\n", m_server.Parse(other, "CHAN2?"));
            release.Set();
            asking.Join();
            // The blocked session still gets 1, not the 2 the other session asked for in the
            // meantime.
            Assert.Equal("1\n", answer);
            m_server.CloseConnection(other);
        }

        [Fact]
        public void AHeaderReachableThroughNestedDefaultNodesIsAmbiguous()
        {
            // PARent:LEVel already exists, so PAR:LEV has a target.
            ScpiNode parent = m_tree.AddNodeToRoot(new ScpiNode("PARent"));
            parent.AddChild(new ScpiNode("LEVel", new DecimalNumericParameter(new IntDataElement(0))));
            ScpiNode first = new ScpiNode("[FIRSt]");
            // Square brackets mark default nodes that may be left out of a header. AddChild
            // returns the added child, which allows the chain.
            first.AddChild(new ScpiNode("[SECond]")).AddChild(new ScpiNode("LEVel", new DecimalNumericParameter(new IntDataElement(0))));
            // With both default nodes left out, PAR:LEV would also reach [FIRSt][SECond]:LEVel, so
            // adding the subtree is refused.
            Assert.Throws<ArgumentException>(() => parent.AddChild(first));
        }

        [Fact]
        public void DebuggerLogsEachTransactionWithItsErrorMarked()
        {
            GuiErrorQueue queue = new GuiErrorQueue();
            // Transactions are logged to this queue, but only on streams created while
            // AttachToNewStreams is in effect.
            ScpiDebugger.AttachGuiErrorQueue(queue);
            ScpiDebugger.AttachToNewStreams();
            SessionId session;
            try
            {
                session = m_server.CreateConnection();
            }
            finally
            {
                // Detaching in finally keeps later connections from being logged.
                ScpiDebugger.DontAttachToNewStreams();
            }
            // *ESE 4 is applied, *ESE 1,2 is refused, and *ESE? shows the refused unit changed
            // nothing.
            Assert.Equal("4\n", m_server.Parse(session, "*ESE 4;*ESE 1,2;*ESE?"));
            // Each program message becomes one queue entry whose tag holds the transaction.
            TransactionInfo transaction = (TransactionInfo)queue.Dequeue().Tag;
            Assert.Equal("*ESE 4;*ESE 1,2;*ESE?", transaction.ProgramMessage);
            // The logged response lacks the trailing newline the client receives.
            Assert.Equal("4", transaction.Response);
            StatusInfo error = transaction.Statuses.Single();
            Assert.Equal(-108, Convert.ToInt32(error.StatusItem.StatusId));
            // The marker counts from the start of the unit, less the byte the reader holds.
            Assert.Equal("*ESE 1<Err>,", error.StatusItem.GetCustomStatusMessage(System.Globalization.CultureInfo.InvariantCulture));
            // The same marked text is the extra message of the queued error.
            Assert.Equal("-108,\"Parameter not allowed;*ESE 1<Err>,\"\n", m_server.Parse(session, "SYST:ERR?"));
            m_server.CloseConnection(session);
        }
    }
}
