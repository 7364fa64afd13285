/*
 * Starts the instrument program in this process through InstrumentApplication.Run on an STA
 * thread, points its servers at free loopback ports through environment variables, and talks to
 * them over TCP. The tests cover SCPI replies, per-connection error queues, session counts,
 * shutdown, a server that cannot bind, and a value flowing from the socket into a bound control.
 * RunningProgram owns one run: its constructor blocks until the main window is shown, and Dispose
 * closes that window on its own thread and joins it. Runs share process-wide environment
 * variables, the console and InstrumentApplication's static state. Connect, Send, ReadUntil and
 * Query form a line-based client, and WaitFor polls asynchronous state. The last two tests drive
 * CdfBackgroundWorker with no server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.Scpi;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    public class ServerTests
    {
        /// <summary>The settings that give the stand-in driver its ports; each run gets free ones.</summary>
        static readonly string[] PortSettings = { "CDF_TELNET_PORT", "CDF_SOCKET_PORT", "CDF_GPIB_PORT", "CDF_USB_PORT", "CDF_VXI11_PORT" };

        /// <summary>The program as Main starts it, on a thread of its own, until its window closes.</summary>
        sealed class RunningProgram : IDisposable
        {
            /// <summary>
            /// Maps each setting name to the port chosen for this run; it is filled before
            /// beforeStart runs, so that callback sees the final values.
            /// </summary>
            public readonly Dictionary<string, int> Ports = new Dictionary<string, int>();
            public readonly ApplicationScpiEngine Engine;
            /// <summary>
            /// Last status raised by StatusChanged; it stays null until the engine first raises it,
            /// and it keeps its value after Dispose, which the shutdown test reads.
            /// </summary>
            public ScpiEngineStatus Status;
            /// <summary>What the program printed.</summary>
            public readonly StringWriter Output = new StringWriter();
            /// <summary>
            /// Captured at construction so Dispose can put back the writer that was active before
            /// the run redirected the console.
            /// </summary>
            readonly TextWriter m_console = Console.Out;
            readonly Form m_window;
            readonly Thread m_thread;
            /// <summary>
            /// Set on the program thread when Run throws; checked once the window shows and again
            /// in Dispose.
            /// </summary>
            Exception m_error;

            /// <summary>
            /// Order matters: ports are chosen and published as environment variables before
            /// beforeStart and before Run, so the servers read them when they start.
            /// </summary>
            public RunningProgram(Action<Dictionary<string, int>> beforeStart = null, Form window = null, params ApplicationScpiBuilder[] builders)
            {
                m_window = window ?? new Form();
                foreach (string setting in PortSettings)
                {
                    Ports[setting] = FreePort();
                    Environment.SetEnvironmentVariable(setting, Ports[setting].ToString());
                }
                if (beforeStart != null)
                {
                    beforeStart(Ports);
                }
                // Synchronized because the program thread writes while the test thread reads
                // Output.
                Console.SetOut(TextWriter.Synchronized(Output));
                ManualResetEvent shown = new ManualResetEvent(false);
                // Subscribed before the thread starts, so Shown cannot fire unobserved.
                m_window.Shown += delegate { shown.Set(); };
                m_thread = new Thread(delegate ()
                {
                    try { InstrumentApplication.Run(m_window, builders); }
                    catch (Exception e) { m_error = e; shown.Set(); }
                });
                // Windows Forms needs a single-threaded apartment for the window's message loop.
                m_thread.SetApartmentState(ApartmentState.STA);
                m_thread.Start();
                Assert.True(shown.WaitOne(30000), "the main window was not shown");
                Assert.Null(m_error);
                // Read only after Shown, when the engine exists; the handler runs on whatever
                // thread raises StatusChanged, not on the test thread.
                Engine = InstrumentApplication.ApplicationScpiEngine;
                Engine.StatusChanged += delegate (object sender, ScpiEngineStatusChangedEventArgs e) { Status = e.Status; };
            }

            /// <summary>The text of the main window's status bar.</summary>
            public string StatusBarText
            {
                // Invoke runs the read on the window's thread, which owns the controls; Single
                // throws unless exactly one StatusBar is among the window's direct controls.
                get { return (string)m_window.Invoke(new Func<string>(() => m_window.Controls.OfType<StatusBar>().Single().Text)); }
            }

            public int this[string setting]
            {
                get { return Ports[setting]; }
            }

            public void Dispose()
            {
                // Closing the main window ends Run on the program thread, which the join then
                // waits for.
                m_window.Invoke(new MethodInvoker(m_window.Close));
                Assert.True(m_thread.Join(30000), "the program did not end");
                Console.SetOut(m_console);
                Assert.Null(m_error);
            }
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped so the
            // program can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static TcpClient Connect(int port)
        {
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            // A missing reply makes Read throw after 15 seconds instead of blocking ReadUntil
            // forever.
            client.ReceiveTimeout = 15000;
            return client;
        }

        /// <summary>Reads until the text received ends with <paramref name="end"/>.</summary>
        static string ReadUntil(TcpClient client, string end)
        {
            StringBuilder text = new StringBuilder();
            byte[] one = new byte[1];
            // Reads a byte at a time so nothing past the terminator is taken from the stream; each
            // byte becomes one char, so only single-byte text decodes correctly. With end "SCPI> "
            // the loop stops just after the prompt's trailing space.
            while (!text.ToString().EndsWith(end, StringComparison.Ordinal))
            {
                // Read returns 0 when the peer has closed, which fails here instead of looping.
                Assert.Equal(1, client.GetStream().Read(one, 0, 1));
                text.Append((char)one[0]);
            }
            return text.ToString();
        }

        /// <summary>
        /// Sends the message with a newline and returns the single reply line without it.
        /// </summary>
        static string Query(TcpClient client, string message)
        {
            Send(client, message + "\n");
            return ReadUntil(client, "\n").TrimEnd('\n');
        }

        static void Send(TcpClient client, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Up to 200 checks 50 ms apart, about 10 seconds; the final check runs again, so a
            // condition that turns true after the last sleep still passes.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void SocketAnswersIdnAndKeepsTheErrorsOfEachConnection()
        {
            using (RunningProgram program = new RunningProgram())
            using (TcpClient first = Connect(program["CDF_SOCKET_PORT"]))
            using (TcpClient second = Connect(program["CDF_SOCKET_PORT"]))
            {
                Assert.EndsWith("," + InstrumentApplication.ProductVersion, Query(first, "*IDN?"));
                Send(first, "NO:SUCH:COMMand\n");
                // The second connection still sees no error after the first sent an unknown
                // command, so each connection keeps its own error queue.
                Assert.Contains("No error", Query(second, "SYST:ERR?"));
                // -113 is the SCPI code for an undefined header.
                Assert.StartsWith("-113", Query(first, "SYST:ERR?"));
            }
        }

        [Fact]
        public void TelnetWelcomesPromptsAndAnswers()
        {
            using (RunningProgram program = new RunningProgram())
            using (TcpClient client = Connect(program["CDF_TELNET_PORT"]))
            {
                // The greeting names this host and ends in CRLF before the first prompt; each
                // reply is followed by a new prompt.
                Assert.Contains("Welcome to the SCPI instrument '" + Dns.GetHostName() + "'!\r\n", ReadUntil(client, "SCPI> "));
                Send(client, "*IDN?\r\n");
                Assert.EndsWith("," + InstrumentApplication.ProductVersion + "\r\nSCPI> ", ReadUntil(client, "SCPI> "));
            }
        }

        [Fact]
        public void GpibUsbAndVxi11ChannelsAnswer()
        {
            using (RunningProgram program = new RunningProgram())
            {
                // Each bus channel is reached as a TCP port through its own setting.
                foreach (string setting in new string[] { "CDF_GPIB_PORT", "CDF_USB_PORT", "CDF_VXI11_PORT" })
                {
                    using (TcpClient client = Connect(program[setting]))
                    {
                        Assert.EndsWith("," + InstrumentApplication.ProductVersion, Query(client, "*IDN?"));
                    }
                }
            }
        }

        [Fact]
        public void SessionCountsFollowConnectsAndDisconnects()
        {
            using (RunningProgram program = new RunningProgram())
            {
                // Kept outside a using block so it can be closed while the other two connections
                // stay open.
                TcpClient socket1 = Connect(program["CDF_SOCKET_PORT"]);
                using (TcpClient socket2 = Connect(program["CDF_SOCKET_PORT"]))
                using (TcpClient telnet = Connect(program["CDF_TELNET_PORT"]))
                {
                    // Status is null until the engine first reports, so that is checked first.
                    WaitFor(() => program.Status != null && program.Status.SocketServerStatus.NumberOfActiveSessions == 2
                        && program.Status.TelnetServerStatus.NumberOfActiveSessions == 1);
                    socket1.Close();
                    WaitFor(() => program.Status.SocketServerStatus.NumberOfActiveSessions == 1);
                    Assert.Equal(1, program.Status.TelnetServerStatus.NumberOfActiveSessions);
                    // The bus devices hold one session each from the start.
                    Assert.Equal(1, program.Status.GpibServerStatus.NumberOfActiveSessions);
                }
                // Leaving the using block closed socket2 and telnet, so both counts fall to zero.
                WaitFor(() => program.Status.SocketServerStatus.NumberOfActiveSessions == 0
                    && program.Status.TelnetServerStatus.NumberOfActiveSessions == 0);
            }
        }

        [Fact]
        public void TheProgramPrintsItsServersShowsTheGuiStatusAndClosingItsWindowStopsThemAndFreesThePorts()
        {
            // Not in a using block because Dispose is called midway and the state after shutdown
            // is inspected.
            RunningProgram program = new RunningProgram();
            string host = Dns.GetHostName();
            // The expected text names ports 5024 and 5025 rather than the ports in Ports; removing
            // \r leaves only \n separators to compare.
            Assert.Equal("Telnet SCPI connection available at " + host + ":5024\nSocket SCPI connection available at " + host
                + ":5025\nVXI-11/SICL-LAN SCPI connection available at inst0\nGPIB SCPI connection available at GPIB address 19\n"
                + "USB SCPI connection available\nSCPI I/O Servers running, ready to parse...\n", program.Output.ToString().Replace("\r", ""));
            // An error published on the GUI session is expected to appear in the status bar as its
            // number and message.
            InstrumentApplication.GuiSessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.HardwareMissing);
            WaitFor(() => program.StatusBarText == "-241, Hardware missing");
            // Connected before shutdown so it can later observe the server closing it.
            TcpClient client = Connect(program["CDF_SOCKET_PORT"]);
            Assert.Contains("No error", Query(client, "SYST:ERR?"));
            program.Dispose();

            Assert.Null(InstrumentApplication.ApplicationScpiEngine);
            // The status kept from the last StatusChanged, raised while the servers stopped.
            ScpiEngineStatus status = program.Status;
            foreach (ScpiServerStatus server in new ScpiServerStatus[] { status.TelnetServerStatus, status.SocketServerStatus,
                status.LanServerStatus, status.GpibServerStatus, status.UsbServerStatus })
            {
                Assert.False(server.IsRunning);
            }
            // A read of 0 bytes means the server closed this connection.
            Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
            foreach (int port in program.Ports.Values)
            {
                // Listening again works once nothing listens there; closed connections may linger.
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                // ReuseAddress lets the bind succeed past lingering closed connections; Start
                // still throws if anything listens on the port.
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                listener.Stop();
            }
        }

        [Fact]
        public void AServerThatCannotOpenIsReportedAndTheOthersStillServe()
        {
            TcpListener taken = null;
            try
            {
                using (RunningProgram program = new RunningProgram(delegate (Dictionary<string, int> ports)
                {
                    // Bound on every address before the program starts, so the program's socket
                    // server cannot open its port.
                    taken = new TcpListener(IPAddress.Any, ports["CDF_SOCKET_PORT"]);
                    taken.Start();
                }))
                {
                    // A telnet client makes the status fire.
                    using (TcpClient client = Connect(program["CDF_TELNET_PORT"]))
                    {
                        WaitFor(() => program.Status != null);
                    }
                    Assert.False(program.Status.SocketServerStatus.IsRunning);
                    Assert.StartsWith("Socket SCPI connection not available: ", program.Status.SocketServerStatus.StatusMessage);
                    // The USB server starts last.
                    Assert.True(program.Status.UsbServerStatus.IsRunning);
                }
            }
            finally
            {
                // Stops the blocking listener whether or not the assertions pass; taken is set
                // inside the RunningProgram constructor.
                taken.Stop();
            }
        }

        /// <summary>An instrument with one command, :SOURce:FREQuency, over the element its window shows.</summary>
        class FrequencyBuilder : ApplicationScpiBuilder
        {
            /// <summary>
            /// 1e6 is the starting value the bound text box shows as "1000000".
            /// </summary>
            public readonly FrequencyDataElement Frequency = new FrequencyDataElement(1e6, new FixedAccuracy(0), 1e3, 1e9);

            public override void AddApplicationScpiToEngine()
            {
                // Adds SOURce at the root with a FREQuency child whose numeric parameter writes
                // Frequency, so "SOUR:FREQ" sets the element.
                ApplicationScpiEngine.ScpiTree.AddNodeToRoot("SOURce").AddChild(new ScpiNode("FREQuency", new ScpiNumericParameter(Frequency)));
            }
        }

        [Fact]
        public void AValueSetOverTheSocketUpdatesTheBoundControl()
        {
            FrequencyBuilder instrument = new FrequencyBuilder();
            Form window = new Form();
            TextBox box = new TextBox();
            window.Controls.Add(box);
            // Load runs on the program thread when Run shows the form, so the bridge binds the box
            // on the thread that owns it before the test reads it.
            window.Load += delegate
            {
                new NumericTextBoxBridge(new NumericParameter(instrument.Frequency, InstrumentApplication.GuiSessionId), box, null, null);
            };
            using (RunningProgram program = new RunningProgram(null, window, instrument))
            using (TcpClient client = Connect(program["CDF_SOCKET_PORT"]))
            {
                Func<string> text = () => (string)window.Invoke(new Func<string>(() => box.Text));
                Assert.Equal("1000000", text());
                // 2.5 with the SCPI suffix MAHZ is 2.5 × 1,000,000 Hz, so the box should read
                // "2500000".
                Send(client, "SOUR:FREQ 2.5 MAHZ\n");
                WaitFor(() => text() == "2500000");
            }
        }

        [Fact]
        public void BackgroundWorkPublishesItsInstrumentExceptionToItsSession()
        {
            TestSession session = new TestSession(SessionType.Internal);
            RecordingStatusSystem statusSystem = session.Status;
            CdfBackgroundWorker<int, int> worker = new CdfBackgroundWorker<int, int>();
            // The exception escapes DoWork; the assertions expect the worker to publish it to the
            // session given to RunWorkerAsync.
            worker.DoWork += delegate { throw new InstrumentException(ScpiStatusNumber.SettingsConflict); };

            worker.RunWorkerAsync(1, session);

            // Locked because the item is added off the test thread.
            WaitFor(() => { lock (statusSystem.Items) { return statusSystem.Items.Count == 1; } });
            // -221 is the SCPI code for a settings conflict.
            Assert.Equal(-221, Convert.ToInt32(statusSystem.Items[0].StatusNumber));
            Assert.Same(session, statusSystem.Items[0].SessionId);
        }

        [Fact]
        public void BackgroundWorkReportsIncrementalResultsOffTheWorkerThreadAndCanBeCancelled()
        {
            CdfBackgroundWorker<int, int> worker = new CdfBackgroundWorker<int, int>();
            List<object> results = new List<object>();
            ManualResetEvent completed = new ManualResetEvent(false);
            bool cancelled = false;
            // Stays 0 until DoWork records the worker thread's id.
            int workerThread = 0;
            worker.IncrementalResultsChangedEvent += delegate (object sender, IncrementalResultsChangedEventArgs e)
            {
                // Results are posted to the thread that started the work, as the completion is.
                results.Add(Thread.CurrentThread.ManagedThreadId == workerThread ? "worker thread" : e.IncrementalResults);
                // Cancelling from the results handler means DoWork spins until the first result
                // has been delivered.
                worker.CancelAsync();
            };
            worker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                workerThread = Thread.CurrentThread.ManagedThreadId;
                // Only the second argument, 1, is expected in results; the 10 is not asserted.
                worker.ReportIncrementalResults(10, 1);
                while (!worker.CancellationPending)
                {
                    Thread.Sleep(5);
                }
                // Marking the work cancelled makes the completion report Cancelled.
                e.Cancel = true;
            };
            worker.RunWorkerCompleted += delegate (object sender, OpenNETCF.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                cancelled = e.Cancelled;
                completed.Set();
            };

            // The cast makes the second argument bind as object.
            worker.RunWorkerAsync(0, (object)"tag");

            Assert.True(completed.WaitOne(10000));
            Assert.True(cancelled);
            // Exactly one entry equal to 1 shows the handler ran once and not on the worker
            // thread.
            Assert.Equal(new object[] { 1 }, results);
        }
    }
}
