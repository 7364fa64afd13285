/*
 * Turns driver connection callbacks into served streams: each new connection becomes an
 * Ieee488Stream that runs on its own thread, and a disconnect removes the stream that matches.
 * Derived classes open the driver server, store its handle in ServerHandle, and supply OpenStream
 * and CloseServer. The driver's connection handle is saved on each stream's adapter as its user
 * pointer, which is how a later disconnect finds that stream again. Dispose closes the server
 * handle at most once.
 */
namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	using Agilent.Cdf.Api.UI.UIAdapters;
	using Agilent.Cdf.Api.UI.Scpi;
	using System.Text;
	
	/// Server class to handle communications between 
	/// instruments and PC using VISA TELNET/Socket protocol. 
    /// 
    /// It is abstract because it depends on a derived class to open the server 
    /// using a native call from the driver, and a second derived class 
    /// to implement OpenStream.
	/// 
  	/// @since Agilent VISA Library 4.0
	public abstract class TelnetSocketServer : Ieee488Server
	{
        /// <summary>
        /// Returned to the driver when a callback arrives after this server is disposed.
        /// </summary>
        const int InterfaceAlreadyClosedStatus = 7;
        /// <summary>
        /// A connectFlag of zero means disconnect; any other value opens a new stream.
        /// </summary>
        const byte DisconnectFlag = 0;

        ScpiParser m_scpiParser;
        string m_telnetWelcomeMessage;

        protected int ServerHandle
        {
            get { return m_serverHandle; }
            set { m_serverHandle = value; }
        }

        internal TelnetSocketDriverConnectEventHandler DriverConnecting
        {
            get
            {
                return m_driverConnectDelegate;
            }
        }

		protected TelnetSocketServer(ScpiParser scpiParser, string telnetWelcomeMessage)
		{
            // Kept in a field so the same delegate instance stays reachable for as long as this
            // server does.
            m_driverConnectDelegate = new TelnetSocketDriverConnectEventHandler(DriverTelnetSocketConnectDelegate);
			m_scpiParser = scpiParser;
            m_telnetWelcomeMessage = telnetWelcomeMessage;
		}

        internal delegate int TelnetSocketDriverConnectEventHandler(int handle, byte connectFlag, int userData);
        TelnetSocketDriverConnectEventHandler m_driverConnectDelegate;
        int m_serverHandle;
        bool m_telnetSocketDisposed;

        protected override void Dispose(bool disposing)
        {
            // so I can guarantee the is no trace of a stream once the server is disposed.
            base.Dispose(disposing);

            // The flag makes this block run once even if Dispose is called again; a zero
            // ServerHandle means no server was opened, so CloseServer is skipped.
            if (!this.m_telnetSocketDisposed)
            {
                if (ServerHandle != 0)
                {
                    CloseServer(ServerHandle);
                    ServerHandle = 0;
                }
                this.m_telnetSocketDisposed = true;
            }
        }
        
		protected abstract void CloseServer(int driverHandle);
		protected abstract Ieee488Stream OpenStream(ScpiParser scpiParser, int handle, bool connecting);
       
        private int DriverTelnetSocketConnectDelegate(int handle, byte connectFlag, int userData)
        {
            // Serialises connect and disconnect callbacks so stream creation and removal do not
            // interleave.
            lock (this)
            {
                int retVal;
                if (this.Disposed)
                {
                    retVal = InterfaceAlreadyClosedStatus;
                }
                else
                {
                    if (connectFlag == DisconnectFlag)
                    {
                        // Matches the driver handle against each stream's stored user pointer; an
                        // unknown handle removes nothing and still returns 0.
                        foreach (Ieee488Stream stream in this.Streams.Keys)
                        {
                            int streamHandle = (int)stream.Adapter.Status(LdsIoAdapter.StatusCodes.GetUserPointer);
                            if (streamHandle == handle)
                            {
                                this.RemoveStream(stream);
                                break;
                            }
                        }
                    }
                    else
                    {
                        Ieee488Stream ieeeStream = this.OpenStream(m_scpiParser, handle, connectFlag != DisconnectFlag);
                        // Saves the driver handle here so the disconnect branch can find this
                        // stream later.
                        ieeeStream.Adapter.Control(LdsIoAdapter.ControlCodes.SetUserPointer, handle);
                        if (m_telnetWelcomeMessage != null)
                        {
                            // The welcome text is ASCII-encoded and ended with a newline and
                            // end-of-message before the serving thread starts.
                            byte[] m = System.Text.Encoding.ASCII.GetBytes(m_telnetWelcomeMessage);
                            ieeeStream.Write(m, 0, m.Length);
                            ieeeStream.WriteNewLineEnd();
                            ieeeStream.EndOfMessageParsed();
                        }
                        this.CreateThreadNow(ieeeStream, "Telnet/Socket Connect Thread : " + (handle.ToString(Scpi.CultureInfo)), m_scpiParser);
                    }
                    retVal = 0;
                }
                return retVal;
            }
		}
    }
}
