/*
 * Hosts one SCPI command tree and parser and exposes them to remote clients through Telnet, raw
 * socket, VXI-11/SICL-LAN, GPIB and USB servers, all of which hand incoming text to the same
 * parser. The constructor builds the status system, tree and parser in that order, because each
 * later object is built from the earlier one. It also subscribes to the server stream lifetime
 * events. Start and stop methods replace or tear down each server and record its running state and
 * message in one shared status object. Every change to that object is published through
 * StatusChanged, so a UI can track servers and session counts.
 */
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
	/// <summary>
	/// Owns the SCPI objects and every I/O server it starts; disposing it stops all servers and
	/// disposes the status system.
	/// </summary>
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
		/// <summary>
		/// Single status object shared by all servers; each start, stop and session open or close
		/// edits one part of it in place before StatusChanged is raised.
		/// </summary>
		private ScpiEngineStatus m_status = new ScpiEngineStatus();
		private delegate void ResetDelegate(SessionId sessionId);
		/// <summary>
		/// When no reset action is passed, a default one bound to the empty ResetAction is built,
		/// taking the session id as its only data element.
		/// </summary>
		internal ApplicationScpiEngine(CommandUIAction resetAction)
		{
			m_scpiStatusSystem = new ScpiStatusSystem(false, false);
			if (resetAction == null)
			{
				resetAction = new CommandUIAction(new ResetDelegate(ResetAction), null, new DataElement[] { SessionIdDataElement.Instance });
			}
			// The tree is built from the status system, which is why that is created first, and
			// the parser is then built over the finished tree.
			m_scpiTree = new ScpiTree(m_scpiStatusSystem, InstrumentApplication.ProductVersion, resetAction);
			m_scpiTree.AddAllOptionalNodes(true, true, true);
			m_scpiParser = new ScpiParser(m_scpiTree);
			// These handlers are attached to events on ScpiServer rather than on one server, so
			// they receive stream changes from whichever server raises them.
			ScpiServer.StreamCreated += new EventHandler<StreamLifetimeEventArgs>(Ieee488Server_StreamCreated);
			ScpiServer.StreamClosing += new EventHandler<StreamLifetimeEventArgs>(Ieee488Server_StreamClosing);
		}
		/// <summary>
		/// The concrete type of the sender picks which session counter drops by one; any other
		/// sender type changes no counter but still raises StatusChanged.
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
		/// Mirror of the closing handler: a Telnet session opened on a server raises
		/// TelnetServerStatus.NumberOfActiveSessions from 0 to 1, then StatusChanged reports it.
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
		/// Starts the five servers one after another with fixed settings, restarting any that
		/// already run, and then raises StatusChanged once more after each start has raised its
		/// own.
		/// </summary>
		public void StartAllScpiServers()
		{
			int telnetInputBufferSize = 1024;
			// 1024 * 51 gives a 52,224-byte socket input buffer.
			int socketInputBufferSize = 1024 * 51;
			short gpibInputBufferSize = 4096;
			// The GPIB and LAN sizes are shorts because their start methods take shorts; 4096 * 2
			// = 8192 still fits below the short limit of 32,767.
			short gpibOutputBufferSize = 4096 * 2;
			short lanInputBufferSize = 1024;
			short lanOutputBufferSize = 1024 * 2;
			StartTelnetServer(telnetInputBufferSize, 5024);
			StartSocketServer(socketInputBufferSize, 5025);
			// Arguments in order: instrument name, its logical unit, GPIB name, its logical unit,
			// bus address 19, 1024-byte input and 2048-byte output buffers, at most 20
			// connections, and true for manageSiclland.
			StartLanServer("inst0", 8, "gpib0", 7, 19, lanInputBufferSize, lanOutputBufferSize, 20, true);
			StartGpibServer(1, gpibInputBufferSize, gpibOutputBufferSize, 19);
			UsbDeviceInfo deviceInfo = new UsbDeviceInfo();
			deviceInfo.AcceptMessageIdTrigger = true;
			deviceInfo.AcceptRemoteLocalCommands = true;
			deviceInfo.ConfigurationValue = 1;
			// BCD fields such as this hold 0x100, which reads as version 1.00 in binary-coded
			// decimal.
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
			// 1024 * 64 = 65,536 bytes, used for both the USB input and output buffer.
			int usbInputBufferSize = 1024 * 64;
			StartUsbServer(usbInputBufferSize, usbInputBufferSize, deviceInfo);
			ReportStatus("SCPI I/O Servers running, ready to parse...");
			OnStatusChanged();
		}
		/// <summary>
		/// Restart semantics: a running USB server is stopped first. Only
		/// ArgumentOutOfRangeException is caught and recorded as "not available"; any other
		/// exception leaves this method before StatusChanged is raised.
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
		/// Same replace-then-create pattern as StartUsbServer; the success message names the GPIB
		/// address, e.g. "GPIB address 19".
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
		/// Same pattern again; the success message names the instrument, e.g. "inst0" when called
		/// from StartAllScpiServers.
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
		/// The success message shows host name and port, e.g. "&lt;host&gt;:5025"; the false
		/// argument is passed through to the server as given.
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
		/// The greeting string is handed to the Telnet server together with the parser, port and
		/// buffer size. Unlike the other start methods, the catch block here sets only the status
		/// message.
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

		/// <summary>
		/// Status text goes to the console only; the structured copy lives in m_status.
		/// </summary>
		private static void ReportStatus(string message)
		{
			Console.WriteLine(message);
		}
		
		/// <summary>
		/// The finalizer only marks the object disposed; servers and the status system are released
		/// only through an explicit Dispose call.
		/// </summary>
		~ApplicationScpiEngine()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// After explicit cleanup the finalizer has nothing left to do, so it is suppressed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// m_disposed makes repeated Dispose calls harmless. Servers are stopped before the status
		/// system is disposed.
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
		/// Each stop method checks its own field for null, so this can run whether or not all
		/// servers were ever started.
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
		/// The server is disposed, its status reset and StatusChanged raised before the field is
		/// cleared; clearing it makes a second call a no-op. The other stop methods follow the same
		/// steps.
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
		
		/// <summary>
		/// Backing delegate for StatusChanged, read by OnStatusChanged and changed only through the
		/// synchronized accessors.
		/// </summary>
		private EventHandler<ScpiEngineStatusChangedEventArgs> m_statusChanged;
		protected void OnStatusChanged()
		{
			// Reading the delegate into a local first means a handler removed on another thread
			// between the null check and the call cannot cause a null call.
			EventHandler<ScpiEngineStatusChangedEventArgs> ev = m_statusChanged;
			if (ev != null)
			{
				// Handlers receive event args built from the shared m_status, which carries all
				// five server states at once.
				ev(this, new ScpiEngineStatusChangedEventArgs(m_status));
			}
		}
		public event EventHandler<ScpiEngineStatusChangedEventArgs> StatusChanged
		{
			// Synchronized accessors lock on this instance, so concurrent add and remove calls do
			// not lose subscriptions.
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

		/// <summary>
		/// Default target of the reset action built in the constructor; it takes the session id and
		/// does nothing with it.
		/// </summary>
		private void ResetAction(SessionId sessionId)
		{
		}



	}
}
