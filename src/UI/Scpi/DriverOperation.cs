/*
 * Numbers each driver operation; members sharing a name prefix sit in one numeric band, such as
 * Control at 30 through 59 and Status at 60 through 89.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Scpi {
    /// <summary>
    /// The values are plain numbers, not bits: OR-ing OpenDriver (1) and CloseDriver (2) gives 3,
    /// which is Disconnect, so members cannot be combined as flags.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "Enum values are 99% contiguous and cannot be flags, CA should not warn here (bug in CA)")]
    public enum DriverOperation {
        None = 0,
        OpenDriver = 1,
        CloseDriver = 2,
        Disconnect = 3,
        DeviceClearReport = 4,
        DeviceClearRelease = 5,
        SystemUtility = 6,
        RegisterHandle = 8,
        GetHandle = 9,
        RegisterFunction = 10,
        GetFunction = 11,
        GetCharacter = 14,
        UngetCharacter = 15,
        GetBlock = 16,
        PutCharacter = 20,
        PutBlock = 21,
        PutBlockUnbuffered = 22,
        PutCall = 23,
        PutWait = 24,
        /// <summary>
        /// Control (30) heads its band; specific controls follow at 31 to 47, and
        /// ControlCommandExtension sits at the band's top, 59.
        /// </summary>
        Control = 30,
        ControlClearInput = 31,
        ControlClearOutput = 32,
        ControlReturnToLocal = 33,
        ControlSetAddress = 34,
        ControlSetInputDwell = 35,
        ControlSetOutputDwell = 36,
        ControlReleaseError = 37,
        ControlEndOfMessageParsed = 38,
        ControlValidQueryParsed = 39,
        ControlMepeOff = 40,
        ControlEofTerminate = 41,
        ControlSetUserPointer = 42,
        ControlResetDriver = 43,
        ControlTelnetPrompt = 44,
        ControlTelnetEchoMode = 45,
        ControlDeviceClear = 46,
        ControlFlushOutput = 47,
        ControlCommandExtension = 59,
        /// <summary>
        /// Status (60) heads its band likewise, with specific queries at 61 to 73 and
        /// StatusCommandExtension at 89.
        /// </summary>
        Status = 60,
        StatusInputBufferCount = 61,
        StatusGetInputDwell = 62,
        StatusGetOutputDwell = 63,
        StatusGetAddress = 64,
        StatusAddressStatus = 65,
        StatusConnectionType = 66,
        StatusGetUserPointer = 67,
        StatusDriverStatus = 68,
        StatusHostName = 69,
        StatusIPAddress = 70,
        StatusSocketsPortNumber = 71,
        StatusTelnetPrompt = 72,
        StatusTelnetEchoMode = 73,
        StatusCommandExtension = 89,
        /// <summary>
        /// Serial poll operations occupy 90 to 94, with read and set kept distinct.
        /// </summary>
        SerialPollSet = 90,
        SerialPollClear = 91,
        SerialPollRead = 92,
        SerialPollEnableSet = 93,
        SerialPollEnableRead = 94,
        /// <summary>
        /// The three Mepe members take 97 to 99, just below DriverRoutine at 100.
        /// </summary>
        MepeDeadlocked = 97,
        MepeQueryUnterminated = 98,
        MepeQueryInterrupted = 99,
        DriverRoutine = 100
    }
}
