using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Xml.XPath;
using System.IO;
using System.Net;
using System.Resources;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using Agilent.Cdf.Core.Lxi.Web.ComServer.Interop;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI.Gui;

namespace Agilent.Cdf.Api.ApplicationFramework
{
	public class ApplicationScpiEngine : IDisposable
	{
		private ScpiTree m_scpiTree;
		private ScpiStatusSystem m_scpiStatusSystem;
		private ScpiParser m_scpiParser;
		private Telnet488Server m_telnet488Server;
		private Socket488Server m_socket488Server;
		private Lan488Server m_lan488Server;
		private Gpib488Server m_gpib488Server;
		private Usb488Server m_usbServer;
		private bool m_disposed;
		public ScpiTree ScpiTree
		{
			get
			{
				return m_scpiTree;
			}
		}
		public ScpiStatusSystem ScpiStatusSystem
		{
			get
			{
				return m_scpiStatusSystem;
			}
		}
		public ScpiParser ScpiParser
		{
			get
			{
				return m_scpiParser;
			}
		}
		private ScpiEngineStatus m_status = new ScpiEngineStatus();
		private delegate void ResetDelegate(SessionId sessionId);
		/// <summary>
		/// Builds the status system, tree and parser in that order, because the tree needs the
		/// status system and the parser needs the tree.
		/// </summary>
		internal ApplicationScpiEngine(CommandUIAction resetAction)
		{
			m_scpiStatusSystem = new ScpiStatusSystem(false, false);
			// With no reset action supplied, a default one is bound to ResetAction and takes the
			// session id as its single data element.
			if (resetAction == null)
			{
				resetAction = new CommandUIAction(new ResetDelegate(ResetAction), null, new DataElement[] { SessionIdDataElement.Instance });
			}
			m_scpiTree = new ScpiTree(m_scpiStatusSystem, InstrumentApplication.ProductVersion, resetAction);
			m_scpiTree.AddAllOptionalNodes(true, true, true);
			m_scpiParser = new ScpiParser(m_scpiTree);
			// These are static ScpiServer events, so this instance counts streams from every
			// server that raises them.
			ScpiServer.StreamCreated += new EventHandler<StreamLifetimeEventArgs>(Ieee488Server_StreamCreated);
			ScpiServer.StreamClosing += new EventHandler<StreamLifetimeEventArgs>(Ieee488Server_StreamClosing);
		}
		/// <summary>
		/// The sender's concrete server type picks which counter to decrement. An unrecognised
		/// sender changes no count but still raises StatusChanged.
		/// </summary>
		private void Ieee488Server_StreamClosing(object sender, StreamLifetimeEventArgs e)
		{
			if (sender is Telnet488Server)
			{
				m_status.TelnetServerStatus.NumberOfActiveSessions -= 1;
			}
			else if (sender is Socket488Server)
			{
				m_status.SocketServerStatus.NumberOfActiveSessions -= 1;
			}
			else if (sender is Usb488Server)
			{
				m_status.UsbServerStatus.NumberOfActiveSessions -= 1;
			}
			else if (sender is Gpib488Server)
			{
				m_status.GpibServerStatus.NumberOfActiveSessions -= 1;
			}
			else if (sender is Lan488Server)
			{
				m_status.LanServerStatus.NumberOfActiveSessions -= 1;
			}
			OnStatusChanged();
		}
		/// <summary>
		/// Mirror of StreamClosing. Each created stream adds one session to its server's counter,
		/// so the counts stay balanced only while every created stream also raises StreamClosing.
		/// </summary>
		private void Ieee488Server_StreamCreated(object sender, StreamLifetimeEventArgs e)
		{
			if (sender is Telnet488Server)
			{
				m_status.TelnetServerStatus.NumberOfActiveSessions += 1;
			}
			else if (sender is Socket488Server)
			{
				m_status.SocketServerStatus.NumberOfActiveSessions += 1;
			}
			else if (sender is Usb488Server)
			{
				m_status.UsbServerStatus.NumberOfActiveSessions += 1;
			}
			else if (sender is Gpib488Server)
			{
				m_status.GpibServerStatus.NumberOfActiveSessions += 1;
			}
			else if (sender is Lan488Server)
			{
				m_status.LanServerStatus.NumberOfActiveSessions += 1;
			}
			OnStatusChanged();
		}
		/// <summary>
		/// Starts each transport in turn. A transport whose constructor throws
		/// ArgumentOutOfRangeException is recorded as not running and the rest still start. Any
		/// other exception stops the sequence.
		/// </summary>
		public void StartAllScpiServers()
		{
			int telnetInputBufferSize = 1024;
			int socketInputBufferSize = 1024 * 51;
			short gpibInputBufferSize = 4096;
			short gpibOutputBufferSize = 4096 * 2;
			short lanInputBufferSize = 1024;
			short lanOutputBufferSize = 1024 * 2;
			StartTelnetServer(telnetInputBufferSize, 5024);
			StartSocketServer(socketInputBufferSize, 5025);
			// Passes the instrument name inst0 with logical unit 8, the GPIB name gpib0 with unit
			// 7, bus address 19, and up to 20 connections.
			StartLanServer("inst0", 8, "gpib0", 7, 19, gpibInputBufferSize, gpibOutputBufferSize, 20, true);
			StartGpibServer(1, lanInputBufferSize, lanOutputBufferSize, 19);
			// The USB descriptor advertises a USBTMC USB488 interface with SCPI, DT1, RL1 and SR1
			// capabilities, and neither talk-only nor listen-only.
			UsbDeviceInfo deviceInfo = new UsbDeviceInfo();
			deviceInfo.AcceptMessageIdTrigger = true;
			deviceInfo.AcceptRemoteLocalCommands = true;
			deviceInfo.ConfigurationValue = 1;
			deviceInfo.DeviceReleaseNumberBcd = 0x100;
			deviceInfo.DmaDirection = UsbDmaDirectionHint.PreferTransmit;
			deviceInfo.IndicatorPulse = false;
			deviceInfo.InterfaceClass = Usb488Stream.ClassUsbTmc;
			deviceInfo.InterfaceProtocol = Usb488Stream.ProtocolUsbTmc488;
			deviceInfo.InterfaceSubClass = Usb488Stream.SubclassUsbTmc;
			deviceInfo.Is488Dot2 = true;
			deviceInfo.Is488DT1 = true;
			deviceInfo.Is488RL1 = true;
			deviceInfo.Is488SR1 = true;
			deviceInfo.IsListenOnly = false;
			deviceInfo.IsScpi = true;
			deviceInfo.IsTalkOnly = false;
			deviceInfo.MaximumPower = 0;
			deviceInfo.ProductIdentificationNumber = 0x123;
			deviceInfo.RemoteWakeup = false;
			deviceInfo.SelfPowered = true;
			deviceInfo.TerminationCharSupported = true;
			deviceInfo.Usb488VersionBcd = 0x100;
			deviceInfo.UsbTmcBcd = 0x100;
			deviceInfo.UsbVersionBcd = 0;
			deviceInfo.VendorIdentificationNumber = 0x957;
			int usbInputBufferSize = 1024 * 64;
			// The same size is used for both the input and the output buffer.
			StartUsbServer(usbInputBufferSize, usbInputBufferSize, deviceInfo);
			ReportStatus("SCPI I/O Servers running, ready to parse...");
			OnStatusChanged();
		}
		/// <summary>
		/// Any running USB server is stopped first, so calling this again restarts the server with
		/// new settings.
		/// </summary>
		public void StartUsbServer(int inputBufferSize, int outputBufferSize, UsbDeviceInfo deviceInfo)
		{
			string connectionNameShort = "USB";
			if (m_usbServer != null)
			{
				StopUsbServer();
			}
			try
			{
				m_usbServer = new Usb488Server(m_scpiParser, inputBufferSize, outputBufferSize, deviceInfo);
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionAvailableShort, connectionNameShort);
				ReportStatus(message);
				m_status.UsbServerStatus.IsRunning = true;
				m_status.UsbServerStatus.StatusMessage = message;
			}
			catch (ArgumentOutOfRangeException e)
			{
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailableWithError, connectionNameShort, e.Message);
				ReportStatus(message);
				m_status.UsbServerStatus.IsRunning = false;
				m_status.UsbServerStatus.StatusMessage = message;
			}
			OnStatusChanged();
		}
		/// <summary>
		/// Same restart pattern as StartUsbServer. The message reports the GPIB address.
		/// </summary>
		public void StartGpibServer(int cardNumber, short gpibInputBufferSize, short gpibOutputBufferSize, short gpibAddress)
		{
			string connectionNameShort = "GPIB";
			if (m_gpib488Server != null)
			{
				StopGpibServer();
			}
			try
			{
				m_gpib488Server = new Gpib488Server(m_scpiParser, cardNumber, gpibAddress, gpibInputBufferSize, gpibOutputBufferSize);
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionAvailable, connectionNameShort, "GPIB address " + gpibAddress.ToString());
				ReportStatus(message);
				m_status.GpibServerStatus.IsRunning = true;
				m_status.GpibServerStatus.StatusMessage = message;
			}
			catch (ArgumentOutOfRangeException e)
			{
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailableWithError, connectionNameShort, e.Message);
				ReportStatus(message);
				m_status.GpibServerStatus.IsRunning = false;
				m_status.GpibServerStatus.StatusMessage = message;
			}
			OnStatusChanged();
		}
		/// <summary>
		/// Same restart pattern. The message names the instrument by instrumentName rather than by
		/// host and port.
		/// </summary>
		public void StartLanServer(string instrumentName, int instrumentLogicalUnit, string gpibName, int gpibLogicalUnit, short gpibBusAddress, short inputBufferSize, short outputBufferSize, short maxConnections, bool manageSiclland)
		{
			string connectionNameShort = "VXI-11/SICL-LAN";
			if (m_lan488Server != null)
			{
				StopLanServer();
			}
			try
			{
				// Note that port numbers are sensitive and not configurable, as per VXI-11 and SICL-LAN specs.
				m_lan488Server = new Lan488Server(m_scpiParser, instrumentName, instrumentLogicalUnit, gpibName, gpibLogicalUnit, gpibBusAddress, inputBufferSize, outputBufferSize, maxConnections, manageSiclland);
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionAvailable, connectionNameShort, instrumentName);
				ReportStatus(message);
				m_status.LanServerStatus.IsRunning = true;
				m_status.LanServerStatus.StatusMessage = message;
			}
			catch (ArgumentOutOfRangeException e)
			{
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailableWithError, connectionNameShort, e.Message);
				ReportStatus(message);
				m_status.LanServerStatus.IsRunning = false;
				m_status.LanServerStatus.StatusMessage = message;
			}
			OnStatusChanged();
		}
		/// <summary>
		/// Same restart pattern. The message shows the host name and the port.
		/// </summary>
		public void StartSocketServer(int socketBufferSize, int portNumber)
		{
			string connectionNameShort = "Socket";
			if (m_socket488Server != null)
			{
				StopSocketServer();
			}
			try
			{
				m_socket488Server = new Socket488Server(m_scpiParser, portNumber, socketBufferSize, false);
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionAvailable, connectionNameShort, Dns.GetHostName() + ":" + portNumber.ToString());
				ReportStatus(message);
				m_status.SocketServerStatus.IsRunning = true;
				m_status.SocketServerStatus.StatusMessage = message;
			}
			catch (ArgumentOutOfRangeException e)
			{
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailableWithError, connectionNameShort, e.Message);
				ReportStatus(message);
				m_status.SocketServerStatus.IsRunning = false;
				m_status.SocketServerStatus.StatusMessage = message;
			}
			OnStatusChanged();
		}
		/// <summary>
		/// Same restart pattern. Clients are greeted with a banner that includes the host name.
		/// </summary>
		public void StartTelnetServer(int telnetBufferSize, int portNumber)
		{
			string connectionNameShort = "Telnet";
			if (m_telnet488Server != null)
			{
				StopTelnetServer();
			}
			try
			{
				string connectString = "Welcome to the SCPI instrument '" + Dns.GetHostName() + "'!";
				m_telnet488Server = new Telnet488Server(m_scpiParser, connectString, portNumber, telnetBufferSize, false);
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionAvailable, connectionNameShort, Dns.GetHostName() + ":" + portNumber.ToString());
				ReportStatus(message);
				m_status.TelnetServerStatus.IsRunning = true;
				m_status.TelnetServerStatus.StatusMessage = message;
			}
			catch (ArgumentOutOfRangeException e)
			{
				string message = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailableWithError, connectionNameShort, e.Message);
				ReportStatus(message);
				m_status.TelnetServerStatus.StatusMessage = message;
			}
			OnStatusChanged();
		}

		private static void ReportStatus(string message)
		{
		}
		
		~ApplicationScpiEngine()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Everything is already released, so the finalizer is no longer needed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Managed members are released only on an explicit Dispose. From the finalizer only the
		/// flag is set, because the servers and the status system may already have been finalized.
		/// The flag makes repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					StopAllScpiServers();
					if (m_scpiStatusSystem != null)
					{
						m_scpiStatusSystem.Dispose();
					}
				}
				m_disposed = true;
			}
		}
		/// <summary>
		/// Each Stop method does nothing when its server is null, so this can be called at any
		/// time, including repeatedly.
		/// </summary>
		public void StopAllScpiServers()
		{
			StopGpibServer();
			StopLanServer();
			StopSocketServer();
			StopTelnetServer();
			StopUsbServer();
		}
		/// <summary>
		/// Status is updated and announced before the field is cleared, so a StatusChanged handler
		/// still sees the server instance.
		/// </summary>
		public void StopUsbServer()
		{
			if (m_usbServer != null)
			{
				m_usbServer.Dispose();
				m_status.UsbServerStatus.IsRunning = false;
				m_status.UsbServerStatus.StatusMessage = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailable, "USB");
				OnStatusChanged();
				m_usbServer = null;
			}
		}
		public void StopTelnetServer()
		{
			if (m_telnet488Server != null)
			{
				m_telnet488Server.Dispose();
				m_status.TelnetServerStatus.IsRunning = false;
				m_status.TelnetServerStatus.StatusMessage = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailable, "Telnet");
				OnStatusChanged();
				m_telnet488Server = null;
			}
		}
		public void StopSocketServer()
		{
			if (m_socket488Server != null)
			{
				m_socket488Server.Dispose();
				m_status.SocketServerStatus.IsRunning = false;
				m_status.SocketServerStatus.StatusMessage = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailable, "Socket");
				OnStatusChanged();
				m_socket488Server = null;
			}
		}
		public void StopLanServer()
		{
			if (m_lan488Server != null)
			{
				m_lan488Server.Dispose();
				m_status.LanServerStatus.IsRunning = false;
				m_status.LanServerStatus.StatusMessage = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailable, "VXI-11/SICL-LAN");
				OnStatusChanged();
				m_lan488Server = null;
			}
		}
		public void StopGpibServer()
		{
			if (m_gpib488Server != null)
			{
				m_gpib488Server.Dispose();
				m_status.GpibServerStatus.IsRunning = false;
				m_status.GpibServerStatus.StatusMessage = string.Format(Agilent.Cdf.Api.Properties.CF.Resources.ScpiConnectionNotAvailable, "GPIB");
				OnStatusChanged();
				m_gpib488Server = null;
			}
		}
		
		private EventHandler<ScpiEngineStatusChangedEventArgs> m_statusChanged;
		protected void OnStatusChanged()
		{
			// The delegate is copied to a local, so an unsubscribe on another thread between the
			// null check and the call cannot cause a null invocation.
			EventHandler<ScpiEngineStatusChangedEventArgs> ev = m_statusChanged;
			if (ev != null)
			{
				ev(this, new ScpiEngineStatusChangedEventArgs(m_status));
			}
		}
		/// <summary>
		/// The accessors are synchronized so that concurrent subscribe and unsubscribe calls do not
		/// lose a handler.
		/// </summary>
		public event EventHandler<ScpiEngineStatusChangedEventArgs> StatusChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_statusChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_statusChanged -= value;
			}
		}

		private void ResetAction(SessionId sessionId)
		{
		}



	}
}

namespace Agilent.Cdf.Api.UI
{
	public class LinearSequenceProvider : NumericStepProvider, INumericSequenceProvider, INumericStepProvider, INumericQuantizationProvider
	{
		private double m_stepValue;
		public LinearSequenceProvider(double stepValue, Accuracy accuracy)
			: base(accuracy)
		{
			m_stepValue = stepValue;
		}
		public LinearSequenceProvider(double stepValue)
			: this(stepValue, null)
		{
		}
		public virtual double StepValue
		{
			get
			{
				return m_stepValue;
			}
			set
			{
				m_stepValue = value;
			}
		}

		/// <summary>
		/// Rounds the current value onto the step grid, then moves stepCount steps along it. Ties
		/// round toward the step direction. Example with step 0.1: 1.23 and +1 gives 12.3, floored
		/// to 12, plus 1, so 1.3. With -1 it gives 12.3, ceilinged to 12, minus 1, so 1.1. A
		/// StepValue of zero makes the division non-finite.
		/// </summary>
		public override double GetNextValue(double currentValue, int stepCount)
		{
			double v = currentValue;
			v /= StepValue;
			// A positive count floors v+0.5 and a negative count ceilings v-0.5, so an exact
			// half-step such as 12.5 snaps to 13 when stepping up and to 12 when stepping down.
			v = stepCount >= 0 ? Math.Floor(v + 0.5) : Math.Ceiling(v - 0.5);
			v += stepCount;
			v *= StepValue;
			return Adjust(v);
		}

		/// <summary>
		/// A step count of zero only snaps to the grid. With step 0.1, 1.26 becomes 1.3.
		/// </summary>
		public double AdjustValue(double currentValue)
		{
			return GetNextValue(currentValue, 0);
		}
	}
}

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>Provides access to constants and general Scpi specified properties.</summary>
	public static class Scpi
	{
		/// <summary>The minimumerical value for Scpi error and event queue.</summary>
		public const int MinErrorValue = short.MinValue;
		/// <summary>The maximum numerical value for Scpi error and event queue.</summary>
		public const int MaxErrorValue = 32767;
		/// <summary>The invariant Scpi specified <see cref='CultureInfo'/>.</summary>
		public static CultureInfo CultureInfo = CultureInfo.InvariantCulture;
	}
}
namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>Stream used to encapsulate arbitrary data streams to allow Scpi parsing.  Uses two underlying streams for input and output.</summary>
	public class GenericScpiStream : CommonScpiStream
	{
		private Stream m_inputStream;
		private Stream m_outputStream;
		private bool m_disposed;
		private bool m_eosResetValue;
		/// <summary>
		/// The same stream serves as both input and output.
		/// </summary>
		internal GenericScpiStream(StatusSystem statusSystem, Stream inputOutputStream)
			: this(statusSystem, inputOutputStream, inputOutputStream)
		{
		}

		internal GenericScpiStream(StatusSystem statusSystem, Stream inputStream, Stream outputStream)
			: base("Generic", statusSystem)
		{
			this.m_inputStream = inputStream;
			this.m_outputStream = outputStream;
		}
		/// <summary>
		/// After close, every read, write, flush and capability query throws
		/// ObjectDisposedException through m_disposed instead of dereferencing the cleared streams.
		/// </summary>
		internal override void ActualClose()
		{
			base.ActualClose();
			m_disposed = true;
			m_inputStream = null;
			m_outputStream = null;
		}
		internal Stream InputStream
		{
			get
			{
				return m_inputStream;
			}
		}
		internal Stream ResponseStream
		{
			get
			{
				return m_outputStream;
			}
		}

		/// <summary>Gets and sets the EOS reset value.  If this value is <see langword='true'/>, a reset to the EOS
		/// detection state machine signaled by calling <see cref='ResetEos'/> will return <see langword='true'/>, and
		/// subsequently reset any transient counting state in the EOS detection state machine -- setting <see cref='EosResetValue'/>
		/// to <see langword='false'/> will cause all calls to <see cref='ResetEos'/> to return <see langword='false'/>.
		/// Default value is false.</summary>
		/// <value>Whether to reset EOS</value>
		/// <returns>Whether to reset EOS</returns>
		public bool EosResetValue
		{
			get
			{
				return m_eosResetValue;
			}
			set
			{
				m_eosResetValue = value;
			}
		}

		/// <summary>Terminates the current ongoing parse in a controlled fashion.  All parsing happens in a single threaded
		/// manner, either on a user created thread random/arbitrary thread, or on the UI thread.  In order to stop the
		/// parse of potentially long running and/or input driven scpi queries, <see cref='TerminateParsing'/> can be called
		/// to indicate to the parsing thread that parsing should begin shut down.  Termination will not happen instantly
		/// if the parser is blocked in a read from the input stream, as the parser will check on the next iteration if
		/// termination has been requested.</summary>
		public override void TerminateParsing()
		{
			base.TerminateParsing();
			// Once parsing is terminated, ResetEos returns false until EosResetValue is set again.
			m_eosResetValue = false;
		}
		/// <summary>
		/// The reasons argument is ignored. The answer depends only on EosResetValue.
		/// </summary>
		public override bool ResetEos(ScpiStream.EosReasons reasons)
		{
			return m_eosResetValue;
		}
		/// <summary>Forwards Read method call to the input stream.</summary>
		/// <param name='buffer'>Buffer to read data into</param>
		/// <param name='offset'>At what offset in buffer to begin writing</param>
		/// <param name='count'>Arbitrarily maximum amount of bytes to write</param>
		/// <returns>Number of bytes actually written to buffer from stream</returns>
		/// <seealso cref='Stream.Read' />
		protected override int ReadFromStream(byte[] buffer, int offset, int count)
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("GenericScpiStream");
			}
			int result = m_inputStream.Read(buffer, offset, count);
			return result;
		}
		/// <summary>Forwards Write method call to the output stream.</summary>
		/// <param name='buffer'>Buffer to write from</param>
		/// <param name='offset'>At what offset in buffer to begin reading</param>
		/// <param name='count'>Number of bytes to write</param>
		/// <param name='sendEnd'>This value is ignored</param>
		/// <seealso cref='Stream.Write' />
		protected override void WriteToStream(byte[] buffer, int offset, int count, bool sendEnd)
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("GenericScpiStream");
			}
			m_outputStream.Write(buffer, offset, count);
		}
		/// <summary>Calls Flush on the output stream.</summary>
		public override void Flush()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("GenericScpiStream");
			}
			m_outputStream.Flush();
		}
		/// <summary>Gets value indicating if the stream is readable.</summary>
		/// <returns><see langword='true'/> if the stream is readable, false otherwise</returns>
		public override bool CanRead
		{
			get
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException("GenericScpiStream");
				}
				return m_inputStream.CanRead;
			}
		}
		/// <summary>Gets value indicating if the stream is writable.</summary>
		/// <returns><see langword='true'/> if the stream is writable, false otherwise</returns>
		public override bool CanWrite
		{
			get
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException("GenericScpiStream");
				}
				return m_outputStream.CanWrite;
			}
		}
	}
}
namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class ParameterSetToMaxRequest : ParameterSetRequest
	{
		private DoubleDataElement m_dataElement;
		internal ParameterSetToMaxRequest(DoubleDataElement dataElement, bool continueOnFail)
			: base(continueOnFail)
		{
			this.m_dataElement = dataElement;
		}

		/// <summary>
		/// Always proposes the element's MaxValue, so the request is marked successful without
		/// checking the current value.
		/// </summary>
		internal override void AddProposedValue(UITransaction t)
		{
			t.AddValue(m_dataElement, m_dataElement.MaxValue);
			m_setOk = true;
		}
	}

	public class ParameterSetToDefRequest : ParameterSetRequest
	{
		private DataElement m_dataElement;
		internal ParameterSetToDefRequest(DataElement dataElement, bool continueOnFail)
			: base(continueOnFail)
		{
			this.m_dataElement = dataElement;
		}

		/// <summary>
		/// Always proposes the factory default, whatever the element type.
		/// </summary>
		internal override void AddProposedValue(UITransaction t)
		{
			t.AddValue(m_dataElement, m_dataElement.FactoryDefaultValue);
			m_setOk = true;
		}
	}

	public class ParameterSetBySteppingRequest : ParameterSetRequest
	{
		private NumericUIAdapter m_uiAdapter;
		private int m_stepCount;
		internal ParameterSetBySteppingRequest(NumericUIAdapter uiAdapter, int stepCount, bool continueOnFail)
			: base(continueOnFail)
		{
			m_stepCount = stepCount;
			m_uiAdapter = uiAdapter;
		}

		/// <summary>
		/// An int element is stepped as a double and then truncated back to int by the cast. Any
		/// other element must hold a double, or the unboxing cast throws InvalidCastException.
		/// </summary>
		internal override void AddProposedValue(UITransaction t)
		{
			object newValue = null;
			if (m_uiAdapter.DataElement is IntDataElement)
			{
				newValue = (int)((INumericStepProvider)m_uiAdapter).GetNextValue((int)((IArgument)(m_uiAdapter.DataElement)).Value, m_stepCount);
			}
			else
			{
				newValue = ((INumericStepProvider)m_uiAdapter).GetNextValue((double)((IArgument)(m_uiAdapter.DataElement)).Value, m_stepCount);
			}
			t.AddValue(m_uiAdapter.DataElement, newValue);
			m_setOk = true;
		}
	}

	public class MinValueResponseRequest : ResponseRequest
	{
		internal MinValueResponseRequest(DoubleDataElement dataElement)
			: base(dataElement)
		{
		}
		/// <summary>
		/// An int element reports its own MinValue, and any other element is treated as a
		/// DoubleDataElement.
		/// </summary>
		internal override void BuildResponse(UITransaction t)
		{
			if (DataElement is IntDataElement)
			{
				Response = ((IntDataElement)DataElement).MinValue;
			}
			else
			{
				Response = ((DoubleDataElement)DataElement).MinValue;
			}
		}
	}
}
namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>Represents a GUI parameter of type <see cref='StringDataElement'/>.</summary>
	public class StringParameter : GuiParameter
	{
		internal StringParameter(StringDataElement dataElement, SessionId sessionId, DisableGroup disableGroup, AsynchronousDisableGroupMember disableGroupMember)
			: base(dataElement, sessionId, disableGroup, disableGroupMember)
		{

			// Strings are shown with the G format in the parameter's culture.
			Adapter = new TextUIAdapter(dataElement, "G", Culture);
		}

		/// <summary>Creates a new parameter with a given StringDataElement.</summary>
		/// <param name='dataElement'>The associated data element</param>
		public StringParameter(StringDataElement dataElement, SessionId sessionId)
			: this(dataElement, sessionId, null, null)
		{
		}

		/// <summary>Creates a new parameter with a given StringDataElement and a <see cref='DisableGroup'/>.  Adds the dataElement
		/// to the disable group as a standard <see cref='DisableGroupMember'/></summary>
		/// <param name='dataElement'>The associated data element</param>
		/// <param name='disableGroup'>The disable group the data element belongs to</param>
		public StringParameter(StringDataElement dataElement, SessionId sessionId, DisableGroup disableGroup)
			: this(dataElement, sessionId, disableGroup, null)
		{
			// The chained constructor has already built the base parameter, so it is disposed
			// before throwing to release whatever the base set up.
			if (disableGroup == null)
			{
				Dispose();
				throw new ArgumentNullException("disableGroup");
			}
		}

		/// <summary>Creates a new parameter with a given StringDataElement and a <see cref='AsynchronousDisableGroupMember'/></summary>
		/// <param name='dataElement'>The associated data element</param>
		/// <param name='disableGroupMember'>The <see cref='AsynchronousDisableGroupMember'/> </param>
		public StringParameter(StringDataElement dataElement, SessionId sessionId, AsynchronousDisableGroupMember disableGroupMember)
			: this(dataElement, sessionId, null, disableGroupMember)
		{
			// Same as above: dispose the partly built parameter before rejecting a null member.
			if (disableGroupMember == null)
			{
				Dispose();
				throw new ArgumentNullException("disableGroupMember");
			}
		}

		/// <summary>This method can be used to generate <see cref='ParameterValueSetRequest'/> values, which can be used
		/// with <see cref='GuiStatusSystem'/> class' <see cref='GuiStatusSystem.ProcessSets'/> method.</summary>
		/// <param name='s'>System string being set to the GUI parameter.</param>
		/// <returns>A <see cref='ParameterValueSetRequest'/> that can be used by the <see cref='GuiStatusSystem'/>
		/// for bulk processing</returns>
		public ParameterValueSetRequest CreateValueSetRequest(string s)
		{
			CheckDisposed();

			// The trailing true is passed to ParameterValueSetRequest. Through the base class it
			// is presumably the continueOnFail flag.
			return new ParameterValueSetRequest(DataElement, s, true);
		}
	}


	/// <summary>Represents a UI status system.  This status system should be handed to the application
	/// <see cref='GuiErrorQueue'/> and optionally other consumers.</summary>
	public class GuiStatusSystem : StatusSystem
	{
		private GuiErrorQueueCollection m_guiErrorQueues;
		private SessionId m_sessionId;
		/// <summary>
		/// This map is static, so bit actions defined through any instance apply to every
		/// GuiStatusSystem in the process.
		/// </summary>
		private static Hashtable m_bitActionEnums = new Hashtable();
		/// <summary>Constructs a new <see cref='GuiStatusSystem'/> with one default <see cref='GuiErrorQueue'/></summary>
		public GuiStatusSystem()
			: this(new GuiErrorQueue())
		{
		}
		private Dictionary<DataElement, GuiParameter> m_guiParameters = new Dictionary<DataElement, GuiParameter>();
		/// <summary>Constructs a new <see cref='GuiStatusSystem'/> with one explicit <see cref='GuiErrorQueue'/>.</summary>
		public GuiStatusSystem(GuiErrorQueue guiQueue)
		{
			// The collection always starts with exactly the one queue supplied, which may be null
			// if the caller passes null.
			m_guiErrorQueues = new GuiErrorQueueCollection();
			m_guiErrorQueues.Add(guiQueue);
		}

		/// <summary>Adds a <see cref='GuiErrorQueue'/> to this instance.</summary>
		/// <param name='guiQueue'>A GUI error queue.</param>
		public void AddGuiErrorQueue(GuiErrorQueue guiQueue)
		{
			m_guiErrorQueues.Add(guiQueue);
		}

		/// <summary>Removes a <see cref='GuiErrorQueue'/> from this instance.  If the queue did not exist,
		/// the operatio has no effect.</summary>
		/// <param name='guiQueue'>A GUI error queue.</param>
		public void RemoveGuiErrorQueue(GuiErrorQueue guiQueue)
		{
			m_guiErrorQueues.Remove(guiQueue);
		}

		/// <summary>Gets a collection of the GUI error queues that are sharing this instance.</summary>
		public GuiErrorQueueCollection GuiErrorQueues
		{
			get
			{
				return m_guiErrorQueues;
			}
		}

		/// <summary>Sets the global <see cref='SessionId'/> to use for this instance.  It is not valid to call this method if a previous session is currently set
		/// (ie. <see cref='RemoveSessionId'/> has not been called)</summary>
		/// <param name='sessionId'>A SessionId instance.</param>
		public void AddSessionId(SessionId sessionId)
		{
			InternalAddSessionId(sessionId);
		}

		/// <summary>
		/// Overwrites any previous session without checking it.
		/// </summary>
		internal override void InternalAddSessionId(SessionId sessionId)
		{
			m_sessionId = sessionId;
		}

		/// <summary>Unsets the global <see cref='SessionId'/> that was previously set by <see cref='AddSessionId'/>.  If the parameter does
		/// not match the currently registered <see cref='SessionId'/>, this method has no effect.</summary>
		/// <param name='sessionId'>A session to unregister.</param>
		public void RemoveSessionId(SessionId sessionId)
		{
			InternalRemoveSessionId(sessionId);
		}

		/// <summary>
		/// The session is cleared only when the argument matches by ==. Removing any other session
		/// leaves the registration unchanged.
		/// </summary>
		internal override void InternalRemoveSessionId(SessionId sessionId)
		{
			if (m_sessionId == sessionId)
			{
				m_sessionId = null;
			}
		}

		internal Dictionary<DataElement, GuiParameter> GuiParameters
		{
			get
			{
				return m_guiParameters;
			}
			set
			{
				m_guiParameters = value;
			}
		}
		/// <summary>
		/// A null sessionId is always accepted. Any other sessionId must be the one registered
		/// through AddSessionId, otherwise this throws before anything is queued or published.
		/// </summary>
		internal override void Enqueue(StatusQueueItem errorInformation, SessionId sessionId)
		{
			if (sessionId != null && sessionId != m_sessionId)
			{
				throw new ArgumentException("Not the registered sessionId for this status system.");
			}
			// An item reaches the GUI queues when it is queueable or has no bit action. A
			// registered bit action is always published as well, so one item can do both.
			bool isBitAction = IsRegisteredBitAction(errorInformation.StatusNumber);
			if (errorInformation.IsQueueable || !isBitAction)
			{
				errorInformation.Validate();
				errorInformation.SessionId = sessionId;
				// Tag and FormattingArguments are matched by index. Each non-null argument whose
				// data element has a known GuiParameter is replaced in place by that parameter's
				// default-format text, so the item is changed for every queue that receives it.
				DataElement[] dataElements = errorInformation.Tag as DataElement[];
				if (dataElements != null && errorInformation.FormattingArguments != null)
				{
					for (int i = 0; i < dataElements.Length; ++i)
					{
						GuiParameter guiParameter;
						// Indexes beyond FormattingArguments are skipped, so a longer Tag array
						// does not throw.
						if (dataElements[i] != null && i < errorInformation.FormattingArguments.Length && m_guiParameters.TryGetValue(dataElements[i], out guiParameter))
						{
							if (errorInformation.FormattingArguments[i] != null)
							{
								errorInformation.FormattingArguments[i] = guiParameter.FormatResponseInternal(errorInformation.FormattingArguments[i], guiParameter.Adapter.DefaultFormat).Trim();
							}
						}
					}
				}
				foreach (GuiErrorQueue guiErrorQueue in m_guiErrorQueues)
				{
					guiErrorQueue.Enqueue(errorInformation);
				}
			}
			if (isBitAction)
			{
				// The hashtable lookup is cast to BitAction. This only succeeds because
				// isBitAction proved the key is present.
				OnBitPublished(this, new BitPublishedEventArgs(errorInformation.StatusNumber, (BitAction)m_bitActionEnums[errorInformation.StatusNumber], errorInformation.Tag));
			}
		}
		/// <summary>Clears the status associated with this instance.</summary>
		public void ClearStatus()
		{
			// Only the GUI queues are cleared. Bit actions and the registered session are
			// untouched.
			foreach (GuiErrorQueue q in m_guiErrorQueues)
			{
				q.Clear();
			}
		}

		private EventHandler<BitPublishedEventArgs> m_bitPublished;
		/// <summary>Raised when something has caused a STB bit to be published.</summary>
		public event EventHandler<BitPublishedEventArgs> BitPublished
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_bitPublished += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_bitPublished -= value;
			}
		}
		private void OnBitPublished(object sender, BitPublishedEventArgs e)
		{
			EventHandler<BitPublishedEventArgs> ev = m_bitPublished;
			if (ev != null)
			{
				ev(sender, e);
			}
		}

		private bool IsRegisteredBitAction(Enum e)
		{
			return m_bitActionEnums.Contains(e);
		}

		/// <summary>Defines a bit action for the specified status message.</summary>
		/// <param name='instrumentStatusNumber'>A global status message identifier.  This value is used when calling <see cref='Enqueue'/>.</param>
		/// <param name='bitAction'>The action to take when status that is specified is entered via <see cref='Enqueue'/>.</param>
		public void DefineBitAction(Enum instrumentStatusNumber, BitAction bitAction)
		{
			InternalDefineBitAction(instrumentStatusNumber, bitAction);
		}

		/// <summary>
		/// Registers a bit action for a status number. A null status number throws before the
		/// shared map is touched.
		/// </summary>
		internal static void InternalDefineBitAction(Enum instrumentStatusNumber, BitAction bitAction)
		{
			if (instrumentStatusNumber == null)
			{
				throw new ArgumentNullException("instrumentStatusNumber");
			}
			// Hashtable.Add throws ArgumentException if the same status number is defined twice. A
			// bit action cannot be redefined.
			m_bitActionEnums.Add(instrumentStatusNumber, bitAction);
		}

		/// <summary>This method is used to publish a GUI status message that need to be cross threaded to the owner sessionId.
		/// This method should be used very scarcely in situations where another thread then the UI thread needs to publish GUI
		/// status.  This method is not meant to be used by C#/VB.Net clients, but instead by ActiveX control hosts (ie. Visual C++)
		/// that do not provide explicit synchronization control delegate calling code (followed by a manually executed call to
		/// GuiStatusSystem.Enqueue.</summary>
		/// <param name='eventArgs'>The QueueChangedEventArgs that was provided in the StatusPublished handler that you need to cross publish.</param>
		/// <param name='sessionId'>The SessionId instance that would end up handling the published event for the GUI.  This parameter is generally obtained through the static StatusHelpers.GetSessionId method, but may be null in the basic OCX AddGuiErrorQueue scenario.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void CrossPublish(QueueChangedEventArgs eventArgs, SessionId sessionId)
		{
			// Both arguments are required even though the summary mentions a null session. A null
			// session throws here.
			if (sessionId == null)
			{
				throw new ArgumentNullException("sessionId");
			}
			if (eventArgs == null)
			{
				throw new ArgumentNullException("eventArgs");
			}
			sessionId.CrossPublish(eventArgs.QueueItem);
		}

		/// <summary>This method should not be used externally on a stock Agilent.Cdf.Api.dll library.  This method is only
		/// for private use for certain specialty internal tools (ie. GUI lookup tool)</summary>
		/// <param name='statusNumber'>Status number to lookup in the resource table.</param>
		/// <param name='cultureInfo'>CultureInfo instance of culture to get the status number for.  Future versions will probably support this directly on Get*, so you should pass null.</param>
		/// <returns>The appropriate localized status number, on failure a string formatted to be both useful and compiler safe.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static string LookupStatusMessage(Enum statusNumber, CultureInfo cultureInfo)
		{
			// The true flag asks for a fallback string when no localized resource exists, rather
			// than an exception.
			StatusSystem.ResourceId ri = new StatusSystem.ResourceId(statusNumber);
			return ri.GetString(cultureInfo, true);
		}
	}
}
