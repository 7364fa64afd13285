using System;
using System.Windows.Forms;
using Agilent.Cdf.Api.Lxi;
using Agilent.Cdf.Api.UI.Gui;

namespace Agilent.Cdf.Api.ApplicationFramework
{
	/// <summary>
	/// The instrument program: builds the SCPI engine, lets the instrument add its commands, serves
	/// SCPI on every transport, runs the LXI back end and shows the main window until it closes.
	/// </summary>
	public static class InstrumentApplication
	{
		private static ApplicationScpiEngine s_applicationScpiEngine;
		private static GuiStatusSystemComponent s_guiStatusSystemComponent;

		/// <summary>
		/// The firmware level, which *IDN? reports: the version of this assembly.
		/// </summary>
		public static string ProductVersion
		{
			get { return typeof(InstrumentApplication).Assembly.GetName().Version.ToString(); }
		}

		/// <summary>
		/// The engine of the running program; null before the start and after the end.
		/// </summary>
		public static ApplicationScpiEngine ApplicationScpiEngine
		{
			get { return s_applicationScpiEngine; }
		}

		/// <summary>
		/// The session of the main window, whose status shows in its status bar; null while no
		/// window is shown.
		/// </summary>
		public static GuiSessionId GuiSessionId
		{
			get { return s_guiStatusSystemComponent == null ? null : s_guiStatusSystemComponent.GuiSessionId; }
		}

		/// <summary>
		/// Starts the instrument with its main window and its SCPI builders, and returns when the
		/// window has closed and everything is stopped. The window gets the status bar of the GUI's
		/// session, which its code finds in <see cref="GuiSessionId"/> once it loads.
		/// </summary>
		public static void Run(Form mainWindow, params ApplicationScpiBuilder[] builders)
		{
			s_applicationScpiEngine = new ApplicationScpiEngine(null);
			try
			{
				foreach (ApplicationScpiBuilder builder in builders)
				{
					builder.AddApplicationScpiToEngine();
				}
				s_applicationScpiEngine.StartAllScpiServers();
				LxiRequiredSupport.StartLxiServer();
				s_guiStatusSystemComponent = new GuiStatusSystemComponent();
				try
				{
					s_guiStatusSystemComponent.StatusBar = new StatusBar();
					s_guiStatusSystemComponent.ParentControl = mainWindow;
					s_guiStatusSystemComponent.InitializeStatusSystem("GUI", true);
					mainWindow.Controls.Add(s_guiStatusSystemComponent.StatusBar);
					Application.Run(mainWindow);
				}
				finally
				{
					s_guiStatusSystemComponent.Dispose();
					s_guiStatusSystemComponent = null;
					LxiRequiredSupport.StopLxiServer();
				}
			}
			finally
			{
				s_applicationScpiEngine.Dispose();
				s_applicationScpiEngine = null;
			}
		}

		[STAThread]
		public static void Main()
		{
			Run(new Form());
		}
	}
}
