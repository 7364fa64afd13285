#define CODE_ANALYSIS

using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace Agilent.Cdf.Api.UI.Gui {
  using System.Diagnostics;

  /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/overview/*' />
  public class FrontPanelObject : IDisposable {
    /// <summary>
    /// Size in bytes of the identification area. WriteEeprom also uses it as the 64-byte block size
    /// that Microchip writes are aligned to, so changing it changes those alignment masks as well.
    /// </summary>
    const int IdentificationSize = 64;

    /// <summary>
    /// Created in initObject and disposed and set to null in Dispose. Outgoing commands and
    /// incoming reports both pass through this session.
    /// </summary>
    private DataIOInterface m_DataIOInterface;

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/Dispose/*' />
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    // Defined in Dispose pattern
    private void Dispose(bool disposing) {
      // With disposing false nothing is released.
      if (disposing) {
        // m_locked is true only between GetExclusiveAccess and ReleaseExclusiveAccess, so the
        // mutex is released here only if a locked operation has not yet released it.
        if (m_locked) {
          ProcessLock.ReleaseMutex();
        }

        if (m_responseReceivedEvent != null) {
          // Dispose of the reset event.
          m_responseReceivedEvent.Close();
          // Nulling the field makes a repeated Dispose skip this block instead of closing the
          // event a second time.
          m_responseReceivedEvent = null;
        }

        // The session is closed before the interface is disposed. Nulling the field lets Close
        // report success and lets a repeated Dispose skip this block.
        if (m_DataIOInterface != null) {
          m_DataIOInterface.CloseSession();
          m_DataIOInterface.Dispose();
          m_DataIOInterface = null;
        }
      }
    }

    /// <summary>
    /// Shared body of all three constructors. It passes the product IDs and the hub-reset flag to
    /// OpenSession, hooks the report handler, allocates the three 63-byte buffers and then asks the
    /// firmware for its information, which decides the EEPROM layout. Any failure after the session
    /// is open goes through releaseAfterInitFailure before the IOException is thrown, so the
    /// handler is detached and the session closed before the constructor fails.
    /// </summary>
    private void initObject(int[] possibleIdProductValues, bool doResetFrontPanelHubPortIfNotFound) {
      bool retVal = false;
      // 63 bytes, the same length as m_cmdResponseBuf, so GetFirmwareInformation copies the whole
      // response into it.
      byte[] responseBuf = new byte[63];

      Log(2, "FrontPanelObject(),top");

      m_DataIOInterface = new DataIOInterface();

      retVal = m_DataIOInterface.OpenSession(true, possibleIdProductValues, doResetFrontPanelHubPortIfNotFound);

      if (! retVal) {
        Log(1, "FP can not open DataIOInterface");
        throw new System.IO.IOException("Can not open Agilent Front Panel DataIo interface - is front panel connected?");
      }

      // The handler must be attached before the first command, because command responses reach
      // SendCommandPrivate only through DataIOInReportReceived.
      m_DataIOInterface.DataIOInReportReceived += new EventHandler<DataIOInReportEventArgs>(this.DataIOInReportReceived);

      // All three buffers are 63 bytes. The handler fills m_dataIoInRxBuf with 63 bytes taken from
      // report byte 1 onward.
      m_command = new byte[63];
      m_dataIoInRxBuf = new byte[63];
      m_cmdResponseBuf = new byte[63];

      int retryCount;
      int maxRetries = 5;
      // Up to five attempts, 100 ms apart. retryCount is incremented after the successful attempt
      // too, so afterwards it equals the number of attempts made: success on the first try leaves
      // it at 1, and success on the third leaves it at 3.
      for (retVal = false, retryCount = 0; retryCount < maxRetries && retVal == false; retryCount++) {
        retVal = GetFirmwareInformation(responseBuf);
        if (! retVal) {
          Thread.Sleep(100);
        }
      }

      if (retVal) {
        // Logs only when at least one attempt failed.
        if (retryCount > 1) {
          Log(1, string.Format(CultureInfo.InvariantCulture, "initObject(), GetFirmwareInformation() OK after {0:d} tries", retryCount));
        }
      } else {
        Log(1, "initObject(), GetFirmwareInformation() failed");
        releaseAfterInitFailure();
        throw new System.IO.IOException("Can not open Agilent Front Panel DataIo interface - is front panel connected?");
      }

      // responseBuf[3] holds the firmware major version. A value of 3 or higher means a Microchip
      // panel, 2 means the older layout, and any other value is rejected with the same IOException
      // as a missing panel.
      if (responseBuf[3] >= 3) {
        m_isMicrochipFrontPanel = true;
        // Bits 7..5 of responseBuf[9] select the EEPROM size: 0 and 2 give 32768, while 1 and
        // every other value give 24576. For example, 0x40 masks to 0x40 and shifts down to 2,
        // giving 32768.
        byte tmpStatus = (byte)((responseBuf[9] & 0xe0) >> 5);
        switch (tmpStatus) {
          default:
            m_EepromSize = 24576;
            break;
          case 0:
            m_EepromSize = 32768;
            break;
          case 1:
            m_EepromSize = 24576;
            break;
          case 2:
            m_EepromSize = 32768;
            break;
        }
        // The identification block sits 576 + 64 bytes below the top of the EEPROM: 32768 gives
        // 32128 and 24576 gives 23936.
        m_identificationAddress = m_EepromSize - 576 - IdentificationSize;
        // Little-endian 16-bit address from bytes 7 and 8; for example, 0x00, 0x10 gives 0x1000.
        // On these panels the key map starts 13 bytes after the XML content.
        m_xmlContentAddress = responseBuf[7] + (responseBuf[8] << 8);
        m_keyMapAddress = m_xmlContentAddress + 13;
      } else if (responseBuf[3] == 2) {
        m_isMicrochipFrontPanel = false;
        // Older panels have an 8192-byte EEPROM whose last 64 bytes, from 8128 onward, hold the
        // identification. Bytes 7 and 8 give the key-map address, and the XML content starts 13
        // bytes before it.
        m_EepromSize = 8192;
        m_identificationAddress = m_EepromSize - IdentificationSize;
        m_keyMapAddress = responseBuf[7] + (responseBuf[8] << 8);
        m_xmlContentAddress = m_keyMapAddress - 13;
      } else {
        Log(1, "GetFirmwareInformation(), unexpected major version #");
        releaseAfterInitFailure();
        throw new System.IO.IOException("Can not open Agilent Front Panel DataIo interface - is front panel connected?");
      }
    }

    /// <summary>
    /// Detaches the report handler before Dispose closes the session, so the handler is no longer
    /// called for an object whose constructor is about to throw. Removing a newly created delegate
    /// works because delegates compare equal by target and method.
    /// </summary>
    private void releaseAfterInitFailure() {
      m_DataIOInterface.DataIOInReportReceived -= new EventHandler<DataIOInReportEventArgs>(this.DataIOInReportReceived);
      Dispose();
    }

    /// <summary>
    /// Signalled by DataIOInReportReceived once a command response has been copied.
    /// SendCommandPrivate resets it before each send and ReadCommandResponse resets it after each
    /// successful wait, so a signal seen by the wait comes after the current send began.
    /// </summary>
    private ManualResetEvent m_responseReceivedEvent = new ManualResetEvent(false);

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/FrontPanelObject1/*' />
    public FrontPanelObject(int[] possibleIdProductValues, bool doResetHubPortIfFrontPanelNotFound) {
      initObject(possibleIdProductValues, doResetHubPortIfFrontPanelNotFound);
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/FrontPanelObject2/*' />
    public FrontPanelObject(int[] possibleIdProductValues) {
      // Same as the two-argument constructor with the hub-port reset flag off.
      initObject(possibleIdProductValues, false);
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/FrontPanelObject3/*' />
    public FrontPanelObject() {
      // 0x210A and 0x220A are valid VID/PID's:
      int[] Valid210A220A_VID_PIDs = { 0x210A, 0x220A };

      // Uses the two product IDs listed above and no hub-port reset.
      initObject(Valid210A220A_VID_PIDs, false);
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/FrontPanelObject4/*' />
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "method is a no-op for WindowsCE and cannot be static in XP, warning is only suppressed in CE")]
    [SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "appSetName", Justification = "method is a no-op for WindowsCE, warning is only suppressed in CE")]
    [SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "rpgActsAsMouseWheel", Justification = "method is a no-op for WindowsCE, warning is only suppressed in CE")]
    [SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "windowHandle", Justification = "method is a no-op for WindowsCE, warning is only suppressed in CE")]
    public bool RegisterWindowsHandle(IntPtr windowHandle, string appSetName, bool rpgActsAsMouseWheel) {
      // Ignores its arguments and returns false.
      return false;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/UnregisterWindowsHandle/*' />
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "method is a no-op for WindowsCE and cannot be static in XP, warning is only suppressed in CE")]
    [SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "windowHandle", Justification = "method is a no-op for WindowsCE, warning is only suppressed in CE")]
    public bool UnregisterWindowsHandle(IntPtr windowHandle) {
      // Ignores its argument and returns false.
      return false;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetEepromSize/*' />
    [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", Justification = "Possibly used by customers, marked Obsolete on 31 Oct 2006, keep for another revision")]
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Possibly used by customers, marked Obsolete on 31 Oct 2006, keep for another revision")]
    [Obsolete("This method has been deprecated.  Please use the EepromSize property instead.  Obsoleted in Beta on 31 Oct 2006.", false)]
    public int GetEEPROMSize() {
      // Returns the same value as EepromSize.
      return EepromSize;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/EepromSize/*' />
    [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Method above is marked Obsolete, it will go away and this property will remain.")]
    public int EepromSize {
      get {
        // Set only in initObject: 32768 or 24576 for Microchip panels, 8192 otherwise.
        return m_EepromSize;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetIdentificationAddress/*' />
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Possibly used by customers, marked Obsolete on 31 Oct 2006, keep for another revision")]
    [Obsolete("This method has been deprecated.  Please use the IdentificationAddress property instead. Obsoleted in Beta on 31 Oct 2006.", false)]
    public int GetIdentificationAddress() {
      return IdentificationAddress;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/IdentificationAddress/*' />
    [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Method above is marked Obsolete, it will go away and this property will remain.")]
    public int IdentificationAddress {
      get {
        // Absolute EEPROM address of the 64-byte identification block, derived in initObject from
        // the EEPROM size. ReadHardwareRevision and ReadHardwarePartNumber read from here.
        return m_identificationAddress;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetKeyMapAddress/*' />
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Possibly used by customers, marked Obsolete on 31 Oct 2006, keep for another revision")]
    [Obsolete("This method has been deprecated.  Please use the KeyMapAddress property instead.  Obsoleted in Beta on 31 Oct 2006.", false)]
    public int GetKeyMapAddress() {
      return KeyMapAddress;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/KeyMapAddress/*' />
    [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Method above is marked Obsolete, it will go away and this property will remain.")]
    public int KeyMapAddress {
      get {
        // Base of the key map. SetKeyMap computes entry addresses from it, and WriteEeprom uses it
        // to find the 243-byte window that triggers command 22.
        return m_keyMapAddress;
      }
    }
    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/XmlContentAddress/*' />
    public int XmlContentAddress {
      get {
        // On Microchip panels this is read from the firmware information; on older panels it is 13
        // bytes below the key map.
        return m_xmlContentAddress;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SetKeyMap/*' />
    public bool SetKeyMap(int row, int col, KeyType keyType, byte modifier, byte keyCode) {
      bool retVal = false;
      int addr;
      byte[] buf = new byte[3];

      // Only rows of 0x0FFFFFFF and above are rejected. Keeping row below that keeps row * 8
      // inside int range.
      if (row >= 0x0FFFFFFF) {
        throw new ArgumentOutOfRangeException("row", "must be less than " + 0x0FFFFFFF);
      }

      // Eight key slots per row: row 2, column 5 is key 21.
      int keyNum = row * 8 + col;

      // address = DbPageStartAddress + Q2 Row/Col
      // relative address of Q2 Row/Column struct is (3 + keyNum*3) bytes
      addr = KeyMapAddress;
      addr += 3;
      // Each entry takes three bytes after a three-byte header, so key 21 lands at KeyMapAddress +
      // 3 + 63 = KeyMapAddress + 66. Keys 0 through 79 fall inside the 243 bytes above
      // KeyMapAddress, where WriteEeprom also sends command 22 on its own.
      addr += keyNum * 3;

      // Entry layout in the EEPROM: key type, modifier, key code.
      buf[0] = (byte)(keyType);
      buf[1] = modifier;
      buf[2] = keyCode;
      Log(2, "SetKeyMap,calling WriteEeprom");
      // WriteEeprom takes ProcessLock itself, so this method does not take it.
      retVal = WriteEeprom(buf, addr, 3);

      Log(2, "SetKeyMap,WriteEeprom returned");
      if (!retVal) {
        return retVal;
      }

      Log(2, "SetKeyMap,calling ReadKeyMapInEeprom");
      // Sends command 22 after the entry is written; a failed write returns above, before this
      // call.
      retVal = ReadKeyMapInEeprom();
      Log(2, "SetKeyMap,ReadKeyMapInEeprom returned");

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ReadKeyMapInEeprom/*' />
    public bool ReadKeyMapInEeprom() {
      bool retVal = false;
      Log(2, "FrontPanelObject,ReadKeyMapInEeprom()");
      try {
        GetExclusiveAccess();
        // Command 22 with parameter 0. The reply lands in m_cmdResponseBuf and only the
        // send-and-response success is returned.
        retVal = this.ExecuteSimpleCommand(22, 0, m_cmdResponseBuf);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/LoggingLevel/*' />
    public int LoggingLevel {
      // Defaults to 0, which suppresses every message. At 1 the level-1 messages from the command
      // path are written, and 2 adds the per-operation traces.
      get { return m_LoggingLevel; }
      set { m_LoggingLevel = value; }
    }

    private void Log(int level, string message) {
      if (m_LoggingLevel < level) {
        return;
      }

      // Written as an Information entry whatever its level; the level only decides whether the
      // message is written at all.
      EventLogHelper.WriteEntry(message, Api.EventLogEntryType.Information, 4);
    }


    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/Close/*' />
    public bool Close() {
      Log(2, "FrontPanelObject,Close()");

      // After Dispose the interface is null, and Close reports success without doing anything.
      if (null == m_DataIOInterface) {
        return true;
      }

      // Closes the session but keeps the interface object and the attached handler. Dispose calls
      // CloseSession again when it runs.
      return m_DataIOInterface.CloseSession();
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/IsMicrochipFrontPanel/*' />
    public bool IsMicrochipFrontPanel {
      get {
        return m_isMicrochipFrontPanel;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetFirmwareInformation/*' />
    public bool GetFirmwareInformation(byte[] information) {
      bool retVal = false;

      // Cleared first so the caller never sees earlier contents.
      Array.Clear(information, 0, information.Length);

      Log(2, "FrontPanelObject,GetFirmwareInformation()");

      try {
        GetExclusiveAccess();

        // Command 1; the firmware information comes back in m_cmdResponseBuf.
        retVal = this.ExecuteSimpleCommand(1, 0, m_cmdResponseBuf);

        // Copied even when the command failed. In that case the source holds zeros, because the
        // response buffer is cleared before sending. information may be at most 63 bytes, the
        // length of m_cmdResponseBuf, or Array.Copy throws.
        Array.Copy(m_cmdResponseBuf, information, information.Length);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ListenThreadIsAlive/*' />
    public bool ListenThreadIsAlive {
      get { 
        // Reports the session's own listen-thread flag.
        return m_DataIOInterface.ListenThreadIsAlive; 
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/MinFirmwareImageFileSize/*' />
    public int MinFirmwareImageFileSize {
      get {
        // The minimum is the full EEPROM size for Microchip panels and a quarter of it otherwise;
        // for example, 8192 / 4 = 2048 bytes on the older panel.
        if (m_isMicrochipFrontPanel) {
          return m_EepromSize;
        }
        else {
          return m_EepromSize / 4;
        }
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/MaxFirmwareImageFileSize/*' />
    public int MaxFirmwareImageFileSize {
      get {
        return m_EepromSize;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetCapabilities/*' />
    public bool GetCapabilities(byte[] capabilities) {
      bool retVal = false;

      Log(2, "FrontPanelObject,GetCapabilities()");

      try {
        GetExclusiveAccess();

        // Command 2. The reply goes straight into the caller's buffer, which ExecuteSimpleCommand
        // clears first and ReadCommandResponse fills with at most 63 bytes.
        retVal = this.ExecuteSimpleCommand(2, 0, capabilities);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ExecuteFirmwareDownloadCode/*' />
    public bool ExecuteFirmwareDownloadCode() {
      bool retVal = false;

      byte[] responseBuf = new byte[63];

      Log(2, "FrontPanelObject,ExecuteFirmwareDownloadCode()");

      try {
        GetExclusiveAccess();

        // Command 23. The local buffer leaves m_cmdResponseBuf untouched.
        retVal = this.ExecuteSimpleCommand(23, 0, responseBuf);

        // Waits five seconds while still holding ProcessLock, so any other command from this class
        // waits too.
        Thread.Sleep(5000);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/WriteIdentificationBytes/*' />
    public bool WriteIdentificationBytes(byte[] id) {
      Log(2, "FrontPanelObject,WriteIdentificationBytes()");

      // Accepts 1 to 64 bytes. The bytes always go to the start of the identification area.
      if (id.Length <= 0 || id.Length > IdentificationSize) {
        throw new ArgumentException("Identification length error, must be 0 < len < 64");
      }

      // WriteId does its own chunking, locking and read-back check.
      return WriteId(id, 0, id.Length);
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ReadIdentificationBytes/*' />
    public bool ReadIdentificationBytes(byte[] id) {
      Log(2, "FrontPanelObject,ReadIdentificationBytes()");

      if (id.Length <= 0 || id.Length > IdentificationSize) {
        throw new ArgumentException("Identification length error, must be 0 < len < 64");
      }

      // ReadId takes the lock itself and fills id from offset 0 of the identification area.
      return ReadId(id, 0, id.Length);
    }

    ///=-=-=-=-=-=-=-=
    private void GetExclusiveAccess() {
      Log(2, "FrontPanelObject,GetExclusiveAccess()");

      // Blocks without a timeout until ProcessLock is free. m_locked is set only after the wait
      // returns, and DataIOInReportReceived uses that flag to decide whether a command response
      // belongs to this object.
      ProcessLock.WaitOne();

      m_locked = true;
      Log(2, "FrontPanelObject,GetExclusiveAccess(),now locked");
    }

    private void ReleaseExclusiveAccess() {
      Log(2, "FrontPanelObject,ReleaseExclusiveAccess");

      // The flag keeps a second release from reaching ReleaseMutex. ReadId and ExecuteReadCycle
      // call this method early and again from their finally blocks, and only the first call
      // releases the mutex.
      if (m_locked) {
        Log(2, "FrontPanelObject,ReleaseExclusiveAccess(), releasing lock");
        m_locked = false;
        ProcessLock.ReleaseMutex();
      }

      // Thread.Sleep(0) gives up the rest of the time slice, so a thread waiting for the lock can
      // take it.
      Thread.Sleep(0);  // Yield

    }
    ///=-=-=-=-=-=-=-=

    private bool WriteEepromPrivate(byte[] buffer, int address, int length) {
      bool retVal = true;
      byte[] memberCommand;
      int bufIndex = 0;
      int bytesRemainingToWrite = length;
      // 55 data bytes plus the 8-byte header fill the 63-byte m_command. Microchip panels take 32
      // bytes per command instead.
      int maxBytesPerCmdPass = 55;
      int bytesToWriteThisCmd = 0;
      int bytesToVerify;
      int retryCount = 0;
      bool verificationError;
      const int MaxRetryCount = 10;
      // Sized from the 55-byte maximum before it may be lowered to 32, so it fits either chunk
      // size.
      byte[] verificationBuf = new byte[maxBytesPerCmdPass];

      Log(2, "FrontPanelObject,WriteEepromPrivate(),top");

      m_eepromOpPercentComplete = 0;
      // m_writingEeprom stops the verification reads from resetting or overwriting this write's
      // progress figure.
      m_writingEeprom = true;

      if (m_isMicrochipFrontPanel) {
        // Microchip writes must start on a 64-byte boundary; address & 63 is the offset inside a
        // block. WriteEeprom aligns writeAddr before calling.
        if (((int)address & 63) != 0) {
          throw new ArgumentException("address not 64-byte aligned");
        }
        maxBytesPerCmdPass = 32;
      }

      while (bytesRemainingToWrite > 0) {
        // Cleared on each pass so bytes from a longer earlier chunk cannot trail a shorter one.
        Array.Clear(m_command, 0, m_command.Length);
        memberCommand = m_command;

        // Header: byte 0 is 1, byte 1 is command 3, bytes 2-3 hold the little-endian payload
        // length (4 address bytes plus the data), bytes 4-7 hold the little-endian address, and
        // the data starts at byte 8. For example, a 55-byte chunk at 0x1F40 gives length 59 and
        // address bytes 0x40, 0x1F, 0, 0.
        memberCommand[0] = 1;
        memberCommand[1] = 3;

        if (bytesRemainingToWrite <= maxBytesPerCmdPass) {
          bytesToWriteThisCmd = bytesRemainingToWrite;
        }
        else {
          bytesToWriteThisCmd = maxBytesPerCmdPass;
        }

        Log(2, string.Format(CultureInfo.InvariantCulture, "FrontPanelObject,WriteEepromPrivate(),addr:0x{0:x},#imageBytes:0x{1:x}", address, bytesToWriteThisCmd));

        memberCommand[2] = (byte)(4 + bytesToWriteThisCmd);
        memberCommand[3] = 0;

        memberCommand[4] = (byte)((address >> 0) & 0x000000ff);
        memberCommand[5] = (byte)((address >> 8) & 0x000000ff);
        memberCommand[6] = (byte)((address >> 16) & 0x000000ff);
        memberCommand[7] = (byte)((address >> 24) & 0x000000ff);

        Array.Copy(buffer, bufIndex, memberCommand, 8, bytesToWriteThisCmd);
        // The caller already holds ProcessLock, so this private path sends without taking it.
        retVal = SendCommandPrivate(memberCommand, m_cmdResponseBuf);
        if (!retVal) {
          m_writingEeprom = false;
          return retVal; // Error - exit
        }

        verificationError = false;
        // Reads the same chunk back. ReadEepromPrivate zeroes all of verificationBuf before
        // filling it, so bytes it fails to deliver compare as 0.
        retVal = ReadEepromPrivate(verificationBuf, address, bytesToWriteThisCmd);

        if (!retVal) {
          m_writingEeprom = false;
          return retVal; // Error - exit
        }

        for (bytesToVerify = 0; bytesToVerify < bytesToWriteThisCmd; bytesToVerify++) {
          if (verificationBuf[bytesToVerify] != buffer[bufIndex + bytesToVerify]) {
            verificationError = true;
            break;
          }
        }

        // A mismatch repeats the same chunk without advancing. The retry count is shared by the
        // whole write: up to ten mismatches, across any chunks, are retried, and the eleventh
        // throws IOException. The caller's finally block still releases the lock.
        if (verificationError) {
          if (++retryCount <= MaxRetryCount) {
            continue;
          }
          else {
            m_writingEeprom = false;
            throw new System.IO.IOException("can't verify EEPROM write");
          }
        }

        bytesRemainingToWrite -= bytesToWriteThisCmd;
        bufIndex += bytesToWriteThisCmd;
        address += bytesToWriteThisCmd;

        // Percentage of the requested length that is done. Writing 110 bytes in 55-byte chunks
        // gives 50 and then 100.
        m_eepromOpPercentComplete = ((double)(length - bytesRemainingToWrite) / (double)length) * 100;
      }

      // When the last chunk was exactly full (55 bytes, or 32 on Microchip), one more write
      // command with no data bytes is sent at the next address. WriteEeprom hands Microchip panels
      // a whole number of 64-byte blocks, so their last chunk is always 32 and this command is
      // always sent. On other panels it follows only when length is a multiple of 55.
      if (bytesToWriteThisCmd == (byte)maxBytesPerCmdPass) {
        Log(2, "FrontPanelObject,WriteEepromPrivate(),wr pad bytes");

        Array.Clear(m_command, 0, m_command.Length);
        memberCommand = m_command;

        memberCommand[0] = 1;
        memberCommand[1] = 3;
        memberCommand[2] = 4;
        memberCommand[3] = 0;

        memberCommand[4] = (byte)((address >> 0) & 0x000000ff);
        memberCommand[5] = (byte)((address >> 8) & 0x000000ff);
        memberCommand[6] = (byte)((address >> 16) & 0x000000ff);
        memberCommand[7] = (byte)((address >> 24) & 0x000000ff);

        // Its result becomes the return value. This final command is not read back.
        retVal = SendCommandPrivate(memberCommand, m_cmdResponseBuf);
      }

      m_writingEeprom = false;
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/WriteEeprom/*' />
    public bool WriteEeprom(byte[] buffer, int address, int length) {
      bool retVal = false;
      int trailingCount, leadingCount;
      bool b_ok = false;
      bool b_secondCommand = false;
      int keyMapAddr = this.KeyMapAddress;
      int identSize = FrontPanelObject.IdentificationSize;
      // Leaves room for up to 63 preserved bytes on each side of the caller's data; 64 on each
      // side covers both.
      byte[] writeBuf = new byte[(identSize + length + identSize)];
      int writeAddr;
      int writeSize;

      byte[] leadingBuffer = null;
      byte[] trailingBuffer = null;

      Log(2, "FrontPanelObject,WriteEeprom()");

      // Nothing to write, so it returns true without contacting the panel. A length larger than
      // buffer.Length makes the Array.Copy below throw.
      if (length == 0 || buffer.Length == 0) {
        return true;
      }

      // Bounds check against the whole EEPROM. An out-of-range request throws ArgumentException
      // before any device access.
      if (address < 0 || address + length > this.EepromSize) {
        throw new ArgumentException("writes must be 64-byte aligned");
      }

      // A write that starts within the 243 bytes from KeyMapAddress is followed by command 22 once
      // the data is written.
      if (address >= keyMapAddr && address < (keyMapAddr + 243)) {
        b_secondCommand = true;
      }

      leadingCount = 0;
      trailingCount = 0;
      writeAddr = address;
      writeSize = 0;

      // Only Microchip panels are aligned. For other panels, writeAddr and the data stay as
      // passed.
      if (m_isMicrochipFrontPanel) {
        // identSize - 1 is 63, so this is the offset into the 64-byte block. Example: address 100,
        // length 10 gives leadingCount 36 and writeAddr 64, and bytes 64..99 are read so they can
        // be rewritten unchanged.
        leadingCount = ((int)address & (identSize - 1));
        if (leadingCount != 0) {
          writeAddr = address - leadingCount;
          leadingBuffer = new byte[leadingCount];
          // ReadEeprom takes and releases ProcessLock itself, before this method takes the lock
          // for the write.
          ReadEeprom(leadingBuffer, writeAddr, leadingBuffer.Length);
        }

        // Same example: the end is 110, and 110 & 63 = 46, so the 18 bytes from 110 to 127 are
        // read. The combined 36 + 10 + 18 = 64 bytes are then written at 64.
        trailingCount = ((address + length) & (identSize - 1));
        if (trailingCount != 0) {
          trailingBuffer = new byte[identSize - trailingCount];
          ReadEeprom(trailingBuffer, (address + length), trailingBuffer.Length);
        }
      }

      // writeBuf is laid out as the preserved leading bytes, then the caller's data, then the
      // preserved trailing bytes; writeSize ends as their total.
      if (leadingBuffer != null) {
        Array.Copy(leadingBuffer, 0, writeBuf, 0, leadingBuffer.Length);
        writeSize += leadingBuffer.Length;

        Array.Copy(buffer, 0, writeBuf, leadingBuffer.Length, length);
        writeSize += length;
      }
      else {
        Array.Copy(buffer, 0, writeBuf, 0, length);
        writeSize += length;
      }

      if (trailingBuffer != null) {
        Array.Copy(trailingBuffer, 0, writeBuf, writeSize, trailingBuffer.Length);
        writeSize += trailingBuffer.Length;
      }

      try {
        GetExclusiveAccess();

        // One aligned write covers the whole padded range.
        retVal = this.WriteEepromPrivate(writeBuf, writeAddr, writeSize);

        if (b_secondCommand) {
          b_ok = this.ExecuteSimpleCommand(22, 0, m_cmdResponseBuf);
          // retVal stays false if the write failed; otherwise it takes the result of command 22.
          retVal = (retVal == false) ? false : b_ok;
        }
      }
      finally {
        this.ReleaseExclusiveAccess();
      }

      return retVal;
    }

    // WriteId is similar to WriteEeprom, but writes to the id area, doesn't go outside the area,
    // and doesn't have to pad/align writes.
    // Care must be taken by the caller to make sure that id writes don't overlap other important ones.

    private bool WriteId(byte[] buffer, int address, int length) {
      bool retVal = true;
      byte[] memberCommand;
      int bufIndex = 0;
      int bytesRemainingToWrite = length;
      int maxBytesPerCmdPass = 55;
      int bytesToWriteThisCmd = 0;
      int bytesToVerify;
      int retryCount = 0;
      bool verificationError;
      const int MaxRetryCount = 10;
      byte[] verificationBuf = new byte[maxBytesPerCmdPass];

      Log(2, "FrontPanelObject,WriteId()");

      // Address and length are offsets inside the 64-byte identification area, not EEPROM
      // addresses. The range checks run before the zero-length shortcut, so an address above 64
      // throws even when nothing would be written.
      if (address > FrontPanelObject.IdentificationSize) {
        throw new ArgumentException("address > 64");
      }

      if (address + length > FrontPanelObject.IdentificationSize) {
        throw new ArgumentException("address + length > 64");
      }

      if (length == 0) {
        return true;
      }

      if (length < 0) {
        throw new ArgumentException("length < 0");
      }

      if (address < 0) {
        throw new ArgumentException("address < 0");
      }


      // On Microchip panels only offset 0 passes this check together with the checks above, so
      // identification writes there always start at the beginning.
      if (m_isMicrochipFrontPanel) {
        if (((int)address & 63) != 0) {
          throw new ArgumentException("address not 64-byte aligned");
        }
        maxBytesPerCmdPass = 32;
      }


      m_eepromOpPercentComplete = 0;
      // The same progress and writing flags as the EEPROM write, so the ReadId verification leaves
      // the progress figure alone.
      m_writingEeprom = true;

      while (bytesRemainingToWrite > 0) {
        // ProcessLock is taken for each chunk and dropped before the read-back, because ReadId
        // takes the lock on its own.
        try {
          GetExclusiveAccess();

          Array.Clear(m_command, 0, m_command.Length);
          memberCommand = m_command;

          memberCommand[0] = 1;
          // Command 18, with the same header and payload layout as the EEPROM write in
          // WriteEepromPrivate.
          memberCommand[1] = 18;

          // A full 64-byte identification goes out as 55 + 9 bytes, or as 32 + 32 on Microchip.
          if (bytesRemainingToWrite <= maxBytesPerCmdPass) {
            bytesToWriteThisCmd = bytesRemainingToWrite;
          }
          else {
            bytesToWriteThisCmd = maxBytesPerCmdPass;
          }

          memberCommand[2] = (byte)(4 + bytesToWriteThisCmd);
          memberCommand[3] = 0;

          memberCommand[4] = (byte)((address >> 0) & 0x000000ff);
          memberCommand[5] = (byte)((address >> 8) & 0x000000ff);
          memberCommand[6] = (byte)((address >> 16) & 0x000000ff);
          memberCommand[7] = (byte)((address >> 24) & 0x000000ff);

          Array.Copy(buffer, bufIndex, memberCommand, 8, bytesToWriteThisCmd);

          retVal = SendCommandPrivate(memberCommand, m_cmdResponseBuf);
        }
        finally {
          ReleaseExclusiveAccess();
        }

        if (!retVal) {
          m_writingEeprom = false;
          return retVal; // Error - exit
        }

        verificationError = false;
        // Reads back through command 19 at the same offset.
        retVal = ReadId(verificationBuf, address, bytesToWriteThisCmd);

        if (!retVal) {
          m_writingEeprom = false;
          return retVal; // Error - exit
        }

        for (bytesToVerify = 0; bytesToVerify < bytesToWriteThisCmd; bytesToVerify++) {
          if (verificationBuf[bytesToVerify] != buffer[bufIndex + bytesToVerify]) {
            verificationError = true;
            break;
          }
        }

        // Same retry rule as WriteEepromPrivate: up to ten mismatches in total are retried and the
        // eleventh throws. Unlike that method, no empty command follows the last chunk.
        if (verificationError) {
          if (++retryCount <= MaxRetryCount) {
            continue;
          }
          else {
            m_writingEeprom = false;
            throw new System.IO.IOException("can't verify EEPROM write");
          }
        }

        bytesRemainingToWrite -= bytesToWriteThisCmd;
        bufIndex += bytesToWriteThisCmd;
        address += bytesToWriteThisCmd;

        m_eepromOpPercentComplete = ((double)(length - bytesRemainingToWrite) / (double)length) * 100;
      } // while()

      m_writingEeprom = false;
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SimulateFrontPanelActivity/*' />
    public bool SimulateFrontPanelActivity(byte[] info) {
      int i;
      bool retVal = false;

      // A local reply buffer leaves m_cmdResponseBuf untouched; the reply content is not used.
      byte[] responseBuf = new byte[63];

      try {
        GetExclusiveAccess();

        Array.Clear(m_command, 0, m_command.Length);

        i = 0;
        // Command 7. Bytes 2-3 carry info.Length little-endian and info follows from byte 4, so
        // info may be at most 59 bytes; anything longer runs past the 63-byte m_command and makes
        // Array.Copy throw.
        m_command[i++] = 1;
        m_command[i++] = 7;

        m_command[i++] = (byte)((info.Length & 0xff));
        m_command[i++] = (byte)((info.Length & 0xff00) >> 8);

        Array.Copy(info, 0, m_command, i, info.Length);

        retVal = SendCommandPrivate(m_command, responseBuf);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    private bool ReadEepromPrivate(byte[] buffer, int startingAddress, int length) {
      bool retVal = true;
      int bytesLeftToRead = length;
      bool writeInProgress = false;
      int addr = startingAddress;
      int maxNumBytes;
      int bufIndex = 0;
      int i;

      Log(2, "FrontPanelObject,ReadEepromPrivate()");

      // The whole buffer is zeroed, so any bytes the panel does not deliver stay 0.
      Array.Clear(buffer, 0, buffer.Length);

      // During a write the progress figure belongs to WriteEepromPrivate and is left alone.
      if (!m_writingEeprom) {
        m_eepromOpPercentComplete = 0;
      }

      while (bytesLeftToRead > 0 && !writeInProgress) {
        Array.Clear(m_command, 0, m_command.Length);

        i = 0;
        // Command 4 with a 4-byte payload holding the little-endian start address. Each pass asks
        // for data at the current addr.
        m_command[i++] = 1;
        m_command[i++] = 4;
        m_command[i++] = 4;
        m_command[i++] = 0;

        m_command[i++] = (byte)((addr >> 0) & 0x000000ff);
        m_command[i++] = (byte)((addr >> 8) & 0x000000ff);
        m_command[i++] = (byte)((addr >> 16) & 0x000000ff);
        m_command[i++] = (byte)((addr >> 24) & 0x000000ff);

        retVal = SendCommandPrivate(m_command, m_cmdResponseBuf);

        if (!retVal) {
          return retVal;
        }

        // After the handler's copy, byte 0 of the reply is the report reason, byte 2 the number of
        // data bytes returned, and the data starts at byte 3, so at most 60 data bytes fit in one
        // reply.
        maxNumBytes = (int)m_cmdResponseBuf[2];
        // A count of 0 ends the read early and still returns true, leaving the rest of the buffer
        // zeroed.
        if (maxNumBytes == 0) { // no more 
          return retVal;
        }

        // Only what is still needed is kept. For example, reading 100 bytes with 60-byte replies
        // takes 60 and then 40.
        if (maxNumBytes > bytesLeftToRead) {
          maxNumBytes = bytesLeftToRead;
        }

        Array.Copy(m_cmdResponseBuf, 3,
          buffer, bufIndex, maxNumBytes);

        bytesLeftToRead -= maxNumBytes;
        addr += maxNumBytes;
        bufIndex += maxNumBytes;

        if (!m_writingEeprom) {
          m_eepromOpPercentComplete = ((double)(length - bytesLeftToRead) / (double)length) * 100;
        }
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ReadEeprom/*' />
    public bool ReadEeprom(byte[] buffer, int startingAddress, int length) {
      bool retVal = false;

      Log(2, "FrontPanelObject,ReadEeprom()");

      try {
        GetExclusiveAccess();

        // The caller's buffer must be at least length bytes long. It is cleared in full before
        // reading.
        retVal = ReadEepromPrivate(buffer, startingAddress, length);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    private bool ReadId(byte[] buffer, int startingAddress, int length) {
      bool retVal = true;
      int bytesLeftToRead = length;
      bool writeInProgress = false;
      int addr = startingAddress;
      int maxNumBytes;
      int bufIndex = 0;
      int i;

      Log(2, "FrontPanelObject,ReadId()");

      // Bounds are checked against the 64-byte identification area. The length-0 shortcut comes
      // after the upper-bound checks and before the negative checks.
      if (addr > FrontPanelObject.IdentificationSize) {
        throw new ArgumentException("address > 64");
      }

      if (addr + length > FrontPanelObject.IdentificationSize) {
        throw new ArgumentException("address + length > 64");
      }

      if (length == 0) {
        return true;
      }

      if (length < 0) {
        throw new ArgumentException("length < 0");
      }

      if (addr < 0) {
        throw new ArgumentException("address < 0");
      }

      // Unlike ReadEepromPrivate, this path takes ProcessLock itself, which is why WriteId
      // releases the lock before verifying.
      try {
        GetExclusiveAccess();

        Array.Clear(buffer, 0, buffer.Length);

        if (!m_writingEeprom) {
          m_eepromOpPercentComplete = 0;
        }

        while (bytesLeftToRead > 0 && !writeInProgress) {
          Array.Clear(m_command, 0, m_command.Length);

          i = 0;
          m_command[i++] = 1;
          // Command 19, framed like the EEPROM read: a 4-byte payload with the little-endian
          // offset, the count in reply byte 2 and the data from byte 3.
          m_command[i++] = 19;
          m_command[i++] = 4;
          m_command[i++] = 0;

          m_command[i++] = (byte)((addr >> 0) & 0x000000ff);
          m_command[i++] = (byte)((addr >> 8) & 0x000000ff);
          m_command[i++] = (byte)((addr >> 16) & 0x000000ff);
          m_command[i++] = (byte)((addr >> 24) & 0x000000ff);

          retVal = SendCommandPrivate(m_command, m_cmdResponseBuf);

          if (!retVal) {
            // The early release clears m_locked, so the finally block's second call skips
            // ReleaseMutex.
            ReleaseExclusiveAccess();
            return retVal;
          }

          maxNumBytes = (int)m_cmdResponseBuf[2];
          if (maxNumBytes == 0) { // no more 
            ReleaseExclusiveAccess();
            return retVal;
          }

          if (maxNumBytes > bytesLeftToRead) {
            maxNumBytes = bytesLeftToRead;
          }

          Array.Copy(m_cmdResponseBuf, 3,
            buffer, bufIndex, maxNumBytes);

          bytesLeftToRead -= maxNumBytes;
          addr += maxNumBytes;
          bufIndex += maxNumBytes;

          if (!m_writingEeprom) {
            m_eepromOpPercentComplete = ((double)(length - bytesLeftToRead) / (double)length) * 100;
          }

        } // while()

      } // try
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SetMiscLedState/*' />
    public bool SetMiscLedState(bool turnLedOn) {
      bool retVal = true;
      int memberCommandIndex;
      byte ledState = (byte)((turnLedOn) ? 1 : 0);

      Log(2, "FrontPanelObject,SetMiscLedState()");

      try {
        GetExclusiveAccess();

        Array.Clear(m_command, 0, m_command.Length);

        memberCommandIndex = 0;
        // Command 8 is the same write-cycle command that ExecuteWriteCycle builds: the payload is
        // address low, address high, space, value.
        m_command[memberCommandIndex++] = 1;
        m_command[memberCommandIndex++] = 8;

        m_command[memberCommandIndex++] = 4;
        m_command[memberCommandIndex++] = 0;

        // Microchip panels use address 0x0005 (mailbox 5) with space byte 1; other panels use
        // address 0x8006 with space byte 1. The last byte is 1 for on and 0 for off.
        if (m_isMicrochipFrontPanel) {
          byte MailboxID = 5;

          m_command[memberCommandIndex++] = (byte)(MailboxID);
          m_command[memberCommandIndex++] = (byte)0x00;
          m_command[memberCommandIndex++] = (byte)0x01;
          m_command[memberCommandIndex++] = ledState;
        }
        else {
          m_command[memberCommandIndex++] = (byte)0x06;
          m_command[memberCommandIndex++] = (byte)0x80;
          m_command[memberCommandIndex++] = (byte)0x01;
          m_command[memberCommandIndex++] = ledState;
        }

        retVal = SendCommandPrivate(m_command, m_cmdResponseBuf);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ExecuteWriteCycle/*' />
    public bool ExecuteWriteCycle(Int16 address, IOSpace whichSpace, byte dataValue)
    // For Microchip PIC Mailbox ID = 5
    {
      bool retVal = true;

      Log(2, "FrontPanelObject,ExecuteWriteCycle()");

      try {
        GetExclusiveAccess();

        Array.Clear(m_command, 0, m_command.Length);

        int cmdBufIndex = 0;
        // Command 8 with payload length 4: the address little-endian in bytes 4-5, the IOSpace
        // value in byte 6 and the data byte in byte 7. For example, address 0x1234 gives 0x34,
        // 0x12.
        m_command[cmdBufIndex++] = 1;
        m_command[cmdBufIndex++] = 8;

        m_command[cmdBufIndex++] = 4;
        m_command[cmdBufIndex++] = 0;

        m_command[cmdBufIndex++] = (byte)((address >> 0) & 0x00ff);
        m_command[cmdBufIndex++] = (byte)((address >> 8) & 0x00ff);

        m_command[cmdBufIndex++] = (byte)(whichSpace);

        m_command[cmdBufIndex++] = dataValue;
        retVal = SendCommandPrivate(m_command, m_cmdResponseBuf);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ExecuteReadCycle/*' />
    [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "Would be less usable to combine 'out' parameter with return value, Developer agrees")]
    public bool ExecuteReadCycle(Int16 address, IOSpace whichSpace, out byte dataValue)
    // For Microchip PIC Mailbox ID = 5
    {
      bool retVal = true;

      Log(2, "FrontPanelObject,ExecuteReadCycle()");
      // Set before anything else, so the out value is 0 whenever the command fails.
      dataValue = 0;
      try {
        GetExclusiveAccess();

        Array.Clear(m_command, 0, m_command.Length);

        int cmdBufIndex = 0;
        m_command[cmdBufIndex++] = 1;
        // Command 9 with a 3-byte payload: address low, address high, space.
        m_command[cmdBufIndex++] = 9;

        m_command[cmdBufIndex++] = 3;
        m_command[cmdBufIndex++] = 0;

        m_command[cmdBufIndex++] = (byte)((address >> 0) & 0x00ff);
        m_command[cmdBufIndex++] = (byte)((address >> 8) & 0x00ff);

        m_command[cmdBufIndex++] = (byte)(whichSpace);
        retVal = this.SendCommandPrivate(m_command, m_cmdResponseBuf);
        if (!retVal) {
          // The early release clears m_locked, so the finally block does not release the mutex
          // again.
          ReleaseExclusiveAccess();
          return retVal;
        }

        // For this command the value read is reply byte 2.
        dataValue = m_cmdResponseBuf[2];
      } // try
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <summary>
    /// Builds and sends a one-parameter command. Callers must already hold ProcessLock, since
    /// m_command is shared.
    /// </summary>
    private bool ExecuteSimpleCommand(byte cmd, byte parm1, byte[] response) {
      bool retVal = false;
      byte[] memberCommand;
      byte[] resPtr = response;
      Log(1, "FrontPanelObject,ExecuteSimpleCommand()");

      Array.Clear(m_command, 0, m_command.Length);

      memberCommand = m_command;
      // Frame: 1, the command, payload length 1, 0, then the parameter.
      memberCommand[0] = 1;
      memberCommand[1] = cmd;
      memberCommand[2] = 1;
      memberCommand[3] = 0;
      memberCommand[4] = parm1;

      // A null response falls back to m_cmdResponseBuf, so commands whose reply is not wanted
      // still have somewhere to land.
      if (resPtr == null) {
        resPtr = m_cmdResponseBuf;
      }
      Array.Clear(resPtr, 0, resPtr.Length);

      retVal = SendCommandPrivate(memberCommand, resPtr);
      if (retVal) {
        Log(1, "ExecuteSimpleCommand(),sent");
      }
      else {
        Log(1, "ExecuteSimpleCommand(),error sending command");
      }

      return retVal;
    }

    private bool SendCommandPrivate(byte[] cmd, byte[] response) {
      bool retVal = false;

      Log(1, "FrontPanelObject,SendCommandPrivate()");

      // Cleared before the send, so the buffer holds only what the handler copies for this
      // command.
      Array.Clear(m_dataIoInRxBuf, 0, m_dataIoInRxBuf.Length);

      if (response == null) {  // need a buffer that's exactly Setup.DataIoReportSizeBytes-1, just get one "lying around"
        response = m_cmdResponseBuf;
      }

      Array.Clear(response, 0, response.Length);

      Log(1, "SendCommandPrivate(),m_responseReceivedEvent.Reset");
      // Reset before sending so a signal left by an earlier response cannot satisfy the wait for
      // this one. Resetting after the send could lose a fast reply.
      m_responseReceivedEvent.Reset();

      // A failed send returns at once, without waiting.
      retVal = m_DataIOInterface.SendCommand(cmd);

      Log(1, "SendCommandPrivate(),sent cmd");

      if (!retVal) {
        return retVal;
      }

      // Waits up to five seconds for the handler's signal.
      retVal = ReadCommandResponse(response);

      if (retVal) {
        Log(1, "SendCommandPrivate(),got response");
      }
      else {
        Log(1, "SendCommandPrivate(), no response received");
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SendCommand/*' />
    public bool SendCommand(byte[] cmd, byte[] response) {
      bool retVal = false;

      Log(2, "FrontPanelObject,SendCommand()");

      try {
        GetExclusiveAccess();

        // cmd is sent exactly as the caller built it. The reply is handled the same way as for the
        // internal commands.
        retVal = SendCommandPrivate(cmd, response);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    // All methods that access the front panel firmware will use the same response buffer in DataIOInReportReceived().
    //  This method waits until the response buffer is free, then copies the data in preparation for the client to use it.
    // It assumes that the caller gets an exclusive lock via ProcessLock before sending the
    // front panel firmware a command.

    private bool ReadCommandResponse(byte[] response) {
      bool retVal = false;
      // Copies at most 63 bytes, the size of m_dataIoInRxBuf, whatever the response length.
      int bytesRequestedToRead = response.Length;

      Log(1, "FrontPanelObject,ReadCommandResponse()");

      if (bytesRequestedToRead > m_dataIoInRxBuf.Length) {
        bytesRequestedToRead = m_dataIoInRxBuf.Length;
      }

      // On timeout nothing is copied, and response keeps the zeros that SendCommandPrivate wrote.
      retVal = m_responseReceivedEvent.WaitOne(5000, false);

      if (retVal) {
        Log(1, "ReadCommandResponse(),signalled");
        // Reset again after a successful wait, so the next command starts from an unsignalled
        // event.
        m_responseReceivedEvent.Reset();

        if (response != null) {
          Array.Copy(m_dataIoInRxBuf, response, bytesRequestedToRead);
        }
      }
      else {
        Log(1, "ReadCommandResponse(), timeout, not signalled");
      }

      return retVal;
    }

    /// <summary>
    /// Shared 63-byte outgoing command buffer. Every private command builder clears and fills it,
    /// which is why sends happen under ProcessLock.
    /// </summary>
    private byte[] m_command;

    /// <summary>
    /// Progress of the current EEPROM or identification operation, from 0 to 100.
    /// </summary>
    private double m_eepromOpPercentComplete;
    /// <summary>
    /// True while a chunked write runs, so its read-backs leave the progress value alone.
    /// </summary>
    private bool m_writingEeprom;

    private int m_LoggingLevel;

    private int m_xmlContentAddress;
    private int m_keyMapAddress;
    private int m_identificationAddress;
    /// <summary>
    /// Set in initObject from a firmware major version of 3 or higher. It switches the alignment,
    /// chunk size, LED addressing and minimum image size.
    /// </summary>
    private bool m_isMicrochipFrontPanel;
    private int m_EepromSize;

    // We get the info back at random times, not coupled to when we actually need the info, so we buffer it and
    // then signal the event handler to let client know when it's ready
    private byte[] m_dataIoInRxBuf;
    /// <summary>
    /// Default reply target for commands whose callers pass null, and for replies used only inside
    /// this class.
    /// </summary>
    private byte[] m_cmdResponseBuf;
    /// <summary>
    /// True between acquiring and releasing ProcessLock. DataIOInReportReceived drops command
    /// responses while it is false, and Dispose releases the mutex if it is still set.
    /// </summary>
    private bool m_locked;

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/InstrumentKeyPress/*' />
    public event EventHandler<DataIOInReportEventArgs>  InstrumentKeyPress;
    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/RpgSpin/*' />
    public event EventHandler<DataIOInReportEventArgs>  RpgSpin;
    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/RawKeyPress/*' />
    public event EventHandler<DataIOInReportEventArgs>  RawKeyPress;
    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/UniqueReport/*' />
    public event EventHandler<DataIOInReportEventArgs>  UniqueReport;

    /// <summary>
    /// Raises the event only when something is subscribed, passing on the report arguments from
    /// DataIOInterface unchanged.
    /// </summary>
    virtual protected void OnInstrumentKeyPress(DataIOInReportEventArgs e) {
      if (InstrumentKeyPress != null) {
        InstrumentKeyPress(this, e);
      }
    }

    virtual protected void OnUniqueReport(DataIOInReportEventArgs e) {
      if (UniqueReport != null) {
        UniqueReport(this, e);
      }
    }

    virtual protected void OnRawKeyPress(DataIOInReportEventArgs e) {
      if (RawKeyPress != null) {
        RawKeyPress(this, e);
      }
    }

    /// <summary>
    /// Like the other raisers, but logs at level 1 when no handler is attached.
    /// </summary>
    virtual protected void OnRpgSpin(DataIOInReportEventArgs e) {
      if (RpgSpin != null) {
        RpgSpin(this, e);
        return;
      }

      Log(1, "OnRpgSpin,top,RpgSpin null");
    }

    /// <summary>
    /// Called for each input report the session delivers. Byte 1 of the report gives the reason:
    /// key, RPG, unique and raw-key reports go to the matching event, and a command response is
    /// stored for ReadCommandResponse.
    /// </summary>
    private void DataIOInReportReceived(object sender, DataIOInReportEventArgs e) {
      byte[] rcvBuf = e.GetInputReport();
      switch ((InReportReason)rcvBuf[1]) {
        case InReportReason.RowColumnKeyPressEvent:
          Log(1, "FrontPanelObject,DataIOInReportReceived,RowColumnKeyPressEvent");
          OnInstrumentKeyPress(e);
          break;
        case InReportReason.RpgSpinEvent:
          Log(1, "FrontPanelObject,DataIOInReportReceived,RpgSpinEvent");
          OnRpgSpin(e);
          break;
        case InReportReason.UniqueEvent:
          Log(1, "FrontPanelObject,DataIOInReportReceived,UniqueEvent");
          OnUniqueReport(e);
          break;
        case InReportReason.RawKeyPressEvent:
          Log(1, "FrontPanelObject,DataIOInReportReceived,RawKeyPressEvent");
          OnRawKeyPress(e);
          break;
        case InReportReason.CommandResponseEvent:
          // A response is taken only while this object holds ProcessLock; otherwise it is logged
          // and dropped.
          if (m_locked) {
            // Copies 63 bytes starting at report byte 1, so m_dataIoInRxBuf[0] is the reason byte
            // and report byte 3 becomes reply byte 2.
            Array.Copy(rcvBuf, 1, m_dataIoInRxBuf, 0, m_dataIoInRxBuf.Length);
            // The waiting thread reads the buffer only after this signal, by which time the copy
            // is complete.
            m_responseReceivedEvent.Set();
            Thread.Sleep(0); // yield CPU time
          }
          else {
            Log(1, "this DataIo command response is not ours");
          }
          break;
        default:
          Log(1, "FrontPanelObject,DataIOInReportReceived,?");
          break;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetEepromOperationCompletionPercentage/*' />
    public int GetEepromOperationCompletionPercentage {
      get {
        // Truncates the double, so 66.67 reads as 66.
        return (int)m_eepromOpPercentComplete;
      }
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ReadHardwareRevision/*' />
    public int ReadHardwareRevision() {
      int retVal;
      byte[] buf = new byte[2];
      int addr = m_identificationAddress;

      Log(2, "FrontPanelObject,ReadHardwareRevision()");

      try {
        GetExclusiveAccess();

        // Two bytes at the start of the identification block, little-endian: 0x05, 0x01 gives
        // 0x0105 = 261. ReadEepromPrivate zeroes buf first, so a read that returns nothing yields
        // 0.
        ReadEepromPrivate(buf, addr, 2);
        retVal = buf[0];
        retVal += (buf[1] << 8);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/ReadHardwarePartNumber/*' />
    public string ReadHardwarePartNumber() {
      const int NumHwPartNumberChars = 12;
      byte[] buf = new byte[FrontPanelObject.IdentificationSize];
      // Can't read the part# directly into the part# string, have to convert ASCII to
      //   Unicode individually because the firmware doesn't store it with nulls in the data.
      StringBuilder outputPartNumber = new StringBuilder(FrontPanelObject.IdentificationSize);
      // Up to 12 part-number bytes follow the two revision bytes.
      int addr = m_identificationAddress + 2;

      Log(2, "FrontPanelObject,ReadHardwarePartNumber()");

      try {
        GetExclusiveAccess();

        ReadEepromPrivate(buf, addr, NumHwPartNumberChars);

        int i;
        for (i = 0; i < NumHwPartNumberChars; i++) {
          // Stops at the first zero byte, so a shorter part number ends there. Each byte is cast
          // directly to a char, so bytes 0-127 come out as their ASCII characters.
          if (buf[i] == 0) {
            break;
          }
          outputPartNumber.Append((char)(buf[i]));
          Log(2, string.Format(CultureInfo.InvariantCulture, "ReadHardwarePartNumber, appending:{0:x}", (char)(buf[i])));
        }
      }
      finally {
        ReleaseExclusiveAccess();
      }

      Log(2, string.Format(CultureInfo.InvariantCulture, "ReadHardwarePartNumber(),part#:{0}", outputPartNumber.ToString()));
      return outputPartNumber.ToString();
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/BeginNormalOperation/*' />
    public bool BeginNormalOperation() {
      bool retVal = false;

      Log(2, "FrontPanelObject,BeginNormalOperation()");

      try {
        GetExclusiveAccess();

        // Command 20 with no parameter; passing null lets the reply land in m_cmdResponseBuf.
        retVal = ExecuteSimpleCommand(20, 0, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SetSendRawFrontPanelInput/*' />
    public bool SetSendRawFrontPanelInput(bool sendRaw) {

      bool retVal = false;
      byte sendRawState = (byte)((sendRaw) ? 1 : 0);

      Log(2, "FrontPanelObject,SetSendRawFrontPanelInput()");

      try {
        GetExclusiveAccess();

        // Command 12, with the flag sent as 1 or 0.
        retVal = ExecuteSimpleCommand(12, sendRawState, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/DisplayRotationZeroDegrees/*' />
    public bool DisplayRotationZeroDegrees(bool zeroDegrees) {
      bool retVal = false;
      byte displayRotationState = (byte)((zeroDegrees) ? 1 : 0);

      Log(2, "FrontPanelObject,DisplayRotationZeroDegrees()");

      try {
        GetExclusiveAccess();

        // Command 14, with the flag sent as 1 or 0.
        retVal = ExecuteSimpleCommand(14, displayRotationState, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/DisplayOn/*' />
    public bool DisplayOn(bool turnDisplayOn) {
      bool retVal = false;

      byte displayState = (byte)((turnDisplayOn) ? 1 : 0);

      Log(2, "FrontPanelObject,DisplayOn()");

      try {
        GetExclusiveAccess();

        // Command 13, with the flag sent as 1 or 0.
        retVal = ExecuteSimpleCommand(13, displayState, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/PrintHistory/*' />
    public bool PrintHistory() {
      bool retVal = false;

      Log(2, "FrontPanelObject,PrintHistory()");

      try {
        GetExclusiveAccess();

        // Command 15 with no parameter.
        retVal = ExecuteSimpleCommand(15, 0, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/GetRpgSampleClockPeriod/*' />
    public bool GetRpgSampleClockPeriod(byte[] response) {
      bool retVal = false;

      Log(2, "FrontPanelObject,GetRpgSampleClockPeriod()");

      try {
        GetExclusiveAccess();

        // Command 16. The caller's buffer receives up to 63 bytes of the reply, or
        // m_cmdResponseBuf does if the buffer is null.
        retVal = ExecuteSimpleCommand(16, 0, response);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SetRpgSampleClockPeriod/*' />
    public bool SetRpgSampleClockPeriod(byte newRpgSampleClockPeriod) {
      bool retVal = false;
      Log(2, "FrontPanelObject,SetRpgSampleClockPeriod()");

      try {
        GetExclusiveAccess();

        // Command 21, with the new period sent as its parameter.
        retVal = ExecuteSimpleCommand(21, newRpgSampleClockPeriod, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/AudioMute/*' />
    public bool AudioMute(bool muteTheAudio) {
      bool retVal = false;
      byte[] buf = new byte[63];

      Log(2, "FrontPanelObject,AudioMute()");

      try {
        GetExclusiveAccess();

        // Command 17 with 1 or 0. A local buffer takes the reply, so m_cmdResponseBuf is left
        // unchanged.
        retVal = ExecuteSimpleCommand(17, (byte)(muteTheAudio ? 1 : 0), buf);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/DisplayIntensity/*' />
    public bool DisplayIntensity(byte percent) {
      bool retVal = false;

      Log(2, "FrontPanelObject,DisplayIntensity()");

      try {
        GetExclusiveAccess();

        // Command 11, with percent sent as given and no range check.
        retVal = ExecuteSimpleCommand(11, percent, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/Reset/*' />
    public bool Reset() {
      bool retVal = false;

      Log(1, "FrontPanelObject,Reset()");

      try {
        GetExclusiveAccess();

        retVal = ExecuteSimpleCommand(5, 0, null);
        // Command 5, followed by a five-second wait with ProcessLock still held.
        Thread.Sleep(5000);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/BacklightOn/*' />
    public bool BacklightOn(bool turnBacklightOn) {
      bool retVal = false;
      byte backlightState = (byte)((turnBacklightOn) ? 1 : 0);

      Log(2, "FrontPanelObject,BacklightOn()");

      try {
        GetExclusiveAccess();

        // Command 10, with the flag sent as 1 or 0.
        retVal = ExecuteSimpleCommand(10, backlightState, null);
      }
      finally {
        ReleaseExclusiveAccess();
      }
      return retVal;
    }

    /// <include file='Doc/FrontPanelObject.xml' path='AgilentMT/FrontPanelObject/class[@name="FrontPanelObject"]/SetKeyLockout/*' />
    public bool SetKeyLockout(Lockout lockoutValue) {
      bool retVal = false;

      Log(2, "FrontPanelObject,SetKeyLockout()");

      try {
        GetExclusiveAccess();

        // Command 6, with the Lockout value sent as its byte value.
        retVal = ExecuteSimpleCommand(6, (byte)lockoutValue, null);
      } finally {
        ReleaseExclusiveAccess();
      }

      return retVal;
    }
  }
}
