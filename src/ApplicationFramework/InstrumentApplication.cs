using System;
using System.Windows.Forms;
using Agilent.Cdf.Api.Lxi;

namespace Agilent.Cdf.Api.ApplicationFramework
{
	/// <summary>
	/// The instrument program: builds the SCPI engine, lets the instrument add its commands, serves
	/// SCPI on every transport, runs the LXI back end and shows the main window until it closes.
	/// </summary>
	public static class InstrumentApplication
	{
		private static ApplicationScpiEngine s_applicationScpiEngine;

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
		/// Starts the instrument with its main window and its SCPI builders, and returns when the
		/// window has closed and everything is stopped.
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
				try
				{
					Application.Run(mainWindow);
				}
				finally
				{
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
