using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Security.Permissions;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Gui
{
    #region public class DataIOInReportEventArgs : EventArgs
    /// <summary>
    /// The data associated with the DataIOInReportReceived event.
    /// </summary>
    /// <remarks>
    /// This class provides access to the input report for HID devices.
    /// </remarks>
    public class DataIOInReportEventArgs : EventArgs
    {
        #region Fields

        [Obsolete("This field has been deprecated.  Please use the GetInputReport() method instead.  Obsoleted in Beta on 1 Nov 2006.")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Possibly used by customers, marked Obsolete on 1 Nov 2006, keep for another revision")]
        public byte[] inReport;
        private byte[] m_inputReport;

        #endregion

        #region Methods

        /// <summary>
        /// Received report data buffer.
        /// </summary>
        /// <returns>A copy of the received input report data.</returns>
        public byte[] GetInputReport()
        {
            // The array built in the constructor is returned as is, not copied again, so a caller
            // that writes into it changes what later handlers of the same event see.
            return m_inputReport;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataIOInReportEventArgs"/> with with the read data.
        /// </summary>
        /// <param name="report">A byte[] containing the input report data</param>
        public DataIOInReportEventArgs(byte[] report)
        {
            // The copy keeps the args independent of the caller's buffer, which the listen thread
            // clears and refills on every read. A null report throws here.
            m_inputReport = new byte[report.Length];
            System.Array.Copy(report, m_inputReport, report.Length);
        }

        #endregion
    }
    #endregion

    #region public class DataIOInterface : IDisposable
    /// <summary>
    ///  A class that functions as the DataIO adapter for the Agilent Secure Response SCPI interface while in CDF mode.
    /// </summary>
    /// <remarks>
    /// Identification of the front panel device is via the USB descriptor embedded in the front-panel firmware program.
    /// </remarks>
    public class DataIOInterface : IDisposable
    {
        #region Fields
        /// <summary>
        /// Zero means no open device; every send and read checks this before touching the native
        /// handle.
        /// </summary>
        private ulong m_hDataIo;
        private ulong m_hFpHub;

        private bool m_abortThread;
        private  Thread m_threadObject;

        /// <summary>
        /// 65 bytes is one report ID byte plus a 64-byte payload.
        /// </summary>
        private byte[] m_dataIoRxBuf; // here only for performace reasons; avoid repeated allocation/deallocation of this buffer

        private byte[] m_outReport;

        private int[] m_possibleProductIdValues;


        private ManualResetEvent m_threadEvent;
        private bool m_ListenForDataRxRunning;

        /// <summary>
        /// Set when the last command sent carried code 5 or 23 in its second byte; the listen
        /// thread then stops on the next read failure instead of counting errors toward the limit.
        /// </summary>
        private bool m_frontPanelDisconnecting;
        #endregion

        /// <summary>
        /// Constuct a <see cref="DataIOInterface"/>.
        /// </summary>
        public DataIOInterface()
        {
            m_dataIoRxBuf = new byte[65];
            m_outReport = new byte[65];
            m_threadEvent = new ManualResetEvent(false);
        }

        #region public bool ListenThreadIsAlive
        /// <summary>
        /// Determines if the ListenForDataIoRx thread is running
        /// </summary>
        public bool ListenThreadIsAlive
        {
            get
            {
                return m_ListenForDataRxRunning;
            }
        } 

        #endregion

        #region debug helpers

        /// <summary>
        /// Gets the full path and name of the executing assembly
        /// </summary>
        /// <returns>
        /// The Path for this executable.
        /// </returns>
        private string GetExecutablePath()
        {
            return Assembly.GetExecutingAssembly().GetName().CodeBase;
        }
        /// <summary>
        /// Path to the directory contains this executable.
        /// </summary>
        /// <returns>
        /// The path to the directory containing this executable..
        /// </returns>
        private string GetExecutableDirectory()
        {
            string tmp = GetExecutablePath();
            // This assumes a backslash in the path. A CodeBase URI that uses forward slashes only
            // would make LastIndexOf return -1 and Substring throw.
            return tmp.Substring(0, tmp.LastIndexOf('\\'));
        }
        /// <summary>
        /// Log something to the event log.
        /// </summary>
        /// <param name="level">The verbosity severity of this message</param>
        /// <param name="s">The message.</param>
        private void Log(int level, string s)
        {
            EventLogHelper.WriteEntry(s, EventLogEntryType.Information, 4);
        }
        #endregion

        private void GetHubVendorIdProductIdFromXmlFromXml()
        {
        }


        private void Log(string s)
        {
            EventLogHelper.WriteEntry(s, EventLogEntryType.Information, 4);
        }

        private void GetFrontPanelHubHandle()
        {
        }

        /// <summary>
        /// Returns the native open result for the first product ID that yields a nonzero result and
        /// a nonzero handle, or 0 if none does. An empty list returns 0 without touching the
        /// device, and a missing native DLL also returns 0 after logging.
        /// </summary>
        private int OpenAgilentFrontPanelDevice(int[] possibleIdProductValues)
        {

            int rc=0;
            int vid ;
            int i;
            bool foundAhDevice = false;

            if (possibleIdProductValues.Length == 0)
            {
                return 0;
            }

            // The list is copied so that later changes by the caller do not alter the stored IDs.
            m_possibleProductIdValues = new int[possibleIdProductValues.Length];
            Array.Copy(possibleIdProductValues, m_possibleProductIdValues, possibleIdProductValues.Length);


            vid = 2391;


            i = 0;
            while (i < possibleIdProductValues.Length && !(foundAhDevice) )
            {
                // The handle is reset before each attempt so that a failed open cannot leave a
                // handle from an earlier ID looking valid.
                m_hDataIo = 0;
                try
                {
                    // The value 2 is passed as the HID interface number.
                    rc = NativeMethods.OpenHidDevice(vid, possibleIdProductValues[i], 2, out m_hDataIo);
                }
                catch (DllNotFoundException dllNotFoundExcpetion)
                {
                    EventLogHelper.WriteEntry("OpenHidDevice failed,DllNotFoundException: " + dllNotFoundExcpetion.Message
                                              , EventLogEntryType.Information, 4);
                    return 0;                    
                }
                if (rc != 0 && m_hDataIo != 0)
                {
                    foundAhDevice = true;
                }
                i = i + 1;
            }


            if ( !foundAhDevice )
            {
                return 0;
            }
            return rc;
        }

        /// <summary>
        /// Obsolete - Open with option to Listen for input report or not.
        /// </summary>
        /// <param name="startListenThread"></param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated.  Please use the OpenSession() method instead.  Obsoleted in Beta on 22 May 2007")]
        public bool Open(bool startListenThread, int[] possibleIdProductValues)
        {
            return OpenSession(startListenThread, possibleIdProductValues);
        }

        /// <summary>
        /// Open a mechanism to initiate and receive SCPI commands.
        /// </summary>
        /// <param name="startListenThread">
        /// a bool indicating whether the FactoryServices should actively read data from device
        /// </param>
        /// <param name="possibleIdProductValues">the possible USB Product IDs.</param>
        /// <returns>
        /// Success or failure.
        /// </returns>
        /// <remarks>
        /// The <i>startListenThread</i> parameter should be <b>true</b> for production environments.
        /// Otherwise events will never fire.
        /// 
        /// If <i>false</i>, the application should register an event handler 
        /// for the <see cref="DataIOInterface.DataIOInReportReceived"/> event.
        /// </remarks>
        public bool OpenSession(bool startListenThread, int[] possibleIdProductValues)
        {
            int rc = 0;


            rc = OpenAgilentFrontPanelDevice(possibleIdProductValues);
            // Both checks are needed, because the native call could report success while leaving
            // the handle at zero.
            if (rc == 0 || m_hDataIo == 0 )
            {
                return false;
            }
            if (startListenThread)
            {
                StartThread();
            }

            return true;
        }

        /// <summary>
        /// Open a mechanism to initiate and receive SCPI commands.
        /// </summary>
        /// <param name="startListenThread">
        /// a bool indicating whether the FactoryServices should actively read data from device
        /// </param>
        /// <param name="possibleIdProductValues">the possible USB Product IDs.</param>
        /// <param name="doHubPortResetIfNotFound">a bool indicating whether the FactoryService should
        /// discover the Front Panel hub and reset port power if the Front Panel is not found</param>
        /// <returns>
        /// Success or failure.
        /// </returns>
        /// <remarks>
        /// The <i>startListenThread</i> parameter should be <b>true</b> for production environments.
        /// Otherwise events will never fire.
        /// 
        /// If <i>false</i>, the application should register an event handler 
        /// for the <see cref="DataIOInterface.DataIOInReportReceived"/> event.
        /// </remarks>
        public bool OpenSession(bool startListenThread, int[] possibleIdProductValues, bool doHubPortResetIfNotFound)
        { 
            // doHubPortResetIfNotFound is accepted but not used; this overload behaves the same as
            // the two-argument one.
            int rc = 0;


            rc = OpenAgilentFrontPanelDevice(possibleIdProductValues);
            if (rc == 0 || m_hDataIo == 0 )
            {
                return false;
            }
            if (startListenThread)
            {
                StartThread();
            }

            return true;
        }

        /// <summary>
        /// Closes this DataIOInterface, should be called before the exiting the application.
        /// </summary>
        [Obsolete("This method has been deprecated.  Please use the CloseSession() method instead.  Obsoleted in Beta on 22 May 2007")]
        public bool Close()
        {
            return CloseSession();
        } 

        /// <summary>
        /// Closes this Hub, should be called before the exiting the application.
        /// </summary>
        public bool CloseSession()
        {
            // The abort flag is set first so that the listen thread stops raising events and
            // counting errors while the handle is being closed.
            m_abortThread = true;

            if (m_hDataIo != 0)
            {
                NativeMethods.CloseHidDevice(m_hDataIo);
                // The one-second pause gives the listen thread time to leave the native read
                // before the handle is zeroed. Abort below is the last resort.
                Thread.Sleep(1000);  // give a little time for thread to stop accessing the port
                m_hDataIo = 0;
            }

            if (m_hFpHub != 0)
            {
                NativeMethods.CloseHubDevice(m_hFpHub);
                m_hFpHub = 0;
            }
            
            if (m_threadObject != null)
            {
                m_threadObject.Abort();
                m_threadObject = null;
            }
            if (m_threadEvent != null)
            {
                // After this the event is null; StartThread creates a new one when a later
                // OpenSession starts the thread.
                m_threadEvent.Close();
                m_threadEvent = null;
            }
            return true;
        }


        /// <summary>
        /// Transfer 63 bytes to the Front Panel
        /// </summary>
        /// <param name="buffer">
        /// A byte array containing the data associated with a SCPI command. 
        /// The data format must match the Secure Response SCPI protocol.
        /// The size must be 63 bytes
        /// </param>
        /// <returns>False if the Front Panel is not connected</returns>
        public bool SendCommand(byte[] buffer)
        {
            if (m_hDataIo == 0) 
            {
                return false;
            } 
            
            // Only an exact 63-byte command is accepted; it becomes bytes 1 to 63 of the report.
            if (buffer.Length != 63)
            {
                return false;
            }

            Array.Copy(buffer, 0, m_outReport, 1, buffer.Length);
            m_outReport[0] = 0; // always report ID zero for this device
            // buffer[1] is the command code byte. Codes 5 and 23 mark a command after which the
            // panel is expected to go away, so a following read failure ends the listen thread.
            if (buffer[1] == 5 || buffer[1] == 23)
            {
                m_frontPanelDisconnecting = true;
            }
            else
            {
                m_frontPanelDisconnecting = false;
            }
            // The length passed is 63, not the 65-byte size of m_outReport.
            int retVal = NativeMethods.SetOutputReport(
                m_hDataIo ,
                m_outReport,
                63);
            if (retVal == 0)
            {
                return false;
            }
            return true;
        }

        #region public event EventHandler<DataIOInReportEventArgs> DataIOInReportReceived
        public event EventHandler<DataIOInReportEventArgs> DataIOInReportReceived;

        protected virtual void OnDataIOInReportReceived(DataIOInReportEventArgs e)
        {
            if (DataIOInReportReceived != null)
            {
                DataIOInReportReceived(this, e);
            }
        }  
        #endregion

        /// <summary>
        /// Returns the count plus one and logs the last native error. The check uses the old count,
        /// so the thread is told to stop once the previous count exceeds 10, which is on the
        /// twelfth failure.
        /// </summary>
        private int IncrementGetInputReportErrors(int nGetInputReportErrors)
        {
            int err;
            int line;
            int newErrorCount = nGetInputReportErrors + 1;
            NativeMethods.GetLastFpWinError(out err, out line);
            EventLogHelper.WriteEntry(string.Format("Error reading HID input report from front panel, err:0x{0:x}, line:0x{1:x}"
                                                    , err, line)
                                      , EventLogEntryType.Information, 4);
            if (nGetInputReportErrors > 10)
            {
                EventLogHelper.WriteEntry(
                    "Too many errors reading HID input reports from front panel, exiting"
                    , EventLogEntryType.Information, 4);

                m_abortThread = true;
            }
            return newErrorCount;
        }

        #region private void ListenForDataIoRx()
        /// <summary>
        /// Runs on the listen thread and raises DataIOInReportReceived on that thread, not on the
        /// UI thread, so Windows Forms handlers must marshal their own calls.
        /// </summary>
        private void ListenForDataIoRx()
        {
            DataIOInReportEventArgs e;
            int nFromDataIo;
            int nGetInputReportErrors = 0;

            EventLogEntryType evType = EventLogEntryType.Information;
            int evId = 4;
            m_ListenForDataRxRunning = true;
            // Signals StartThread that the running flag is set before OpenSession returns.
            m_threadEvent.Set();
            while (!m_abortThread)
            {
                if (m_hDataIo != 0)
                {

                    // The buffer is cleared so that bytes from an earlier, longer report cannot
                    // appear in a shorter one.
                    Array.Clear(m_dataIoRxBuf, 0, m_dataIoRxBuf.Length);

                    nFromDataIo = NativeMethods.GetInputReport(m_hDataIo, m_dataIoRxBuf,
                                                                         m_dataIoRxBuf.Length);
                     if (nFromDataIo != 0)
                     {
                         nGetInputReportErrors = 0;
                         if (!m_abortThread)
                         {
                             // The full 65-byte buffer is always passed on whatever the read
                             // returned, so receivers must not infer length from the array.
                             e = new DataIOInReportEventArgs(m_dataIoRxBuf); // this copies the whole receive buffer - the PC application relies on key bytes within the buffer instead of its length
                             OnDataIOInReportReceived(e);                 
                        }
                    }
                    else
                    {
                        if (!m_abortThread)
                        {
                            nGetInputReportErrors = IncrementGetInputReportErrors(nGetInputReportErrors);


                            if (!m_abortThread)
                            {
                                if (m_frontPanelDisconnecting )
                                {
                                    m_abortThread = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Hidapi's handle will always be 0 if the front panel is disconnected
                    if (!m_abortThread)
                    {
                        // With no handle, every loop pass counts as an error, so the thread exits
                        // after about a dozen quick passes.
                        nGetInputReportErrors = IncrementGetInputReportErrors(nGetInputReportErrors);
                        continue;
                    }
               }
            }
            EventLogHelper.WriteEntry("ListenForDataIoRx,exiting", evType, evId);
            m_ListenForDataRxRunning = false;
        }
        #endregion

        #region private void StartThread()
        private void StartThread()
        {
            // The event is reset before the thread starts, so that WaitOne returns only after this
            // new thread has signalled.
            if (m_threadEvent == null)
            {
                m_threadEvent = new ManualResetEvent(false);
            }
            m_abortThread = false;
            m_threadEvent.Reset();
            m_threadObject = new Thread(new ThreadStart(ListenForDataIoRx));
            m_threadObject.Priority = ThreadPriority.Normal;
            m_threadObject.Start();
            m_threadEvent.WaitOne();
        }
        #endregion

        #region Dispose Members

        private bool m_disposed;

        /// <summary>
        /// Disposes the <see cref="DataIOInterface"/>
        /// </summary>
        /// <param name="disposing"><c>true</c> if the managed resources should be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    CloseSession();
                    if (m_threadEvent != null)
                    {
                        m_threadEvent.Close();
                    }
                }
            }
            // When disposing, CloseSession is called to close the device and stop the thread.
            m_disposed = true;
        }

        /// <summary>
        /// Disposes the <see cref="DataIOInterface"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region NativeMethods Class

        /// <summary>
        /// Contains the NativeMethods.  
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int OpenHidDevice(
                    int idVendor,
                    int idProduct,
                    int hidInterfaceNumber,
                    out ulong handle
                );

            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int CloseHidDevice(
                ulong handle
                );
            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int CloseHubDevice(
                 ulong handle
                );

            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int GetInputReport(
                ulong handle,
                byte[] buffer,
                int length
                );
            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int SetOutputReport(
                ulong handle,
                byte[] buffer,
                int length
                );
           
            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int  GetLastFpWinError(
            out int errCode,
            out int lineNumber
            );


        }

        #endregion
    }
    #endregion
}
