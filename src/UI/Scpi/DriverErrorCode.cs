/*
 * Driver error codes with explicit numbers; the sequence has gaps (10, 13, 14, 16 and more are
 * unused), so casting an arbitrary integer can produce an unnamed value.
 */
namespace Agilent.Cdf.Api.UI.Scpi {
    public enum DriverErrorCode {
        /// <summary>
        /// Zero maps to None, which is also the enum's default value.
        /// </summary>
        None = 0,
        Syntax = 1,
        Disconnected = 2,
        DeviceNotAccessible = 3,
        InvalidLinkIdentifier = 4,
        ParameterError = 5,
        ChannelNotEstablished = 6,
        InvalidHandle = 7,
        OperationNotSupported = 8,
        OutOfResources = 9,
        DeviceLockedByDifferentLink = 11,
        NoLockThisLink = 12,
        IOTimeout = 15,
        IOError = 17,
        InvalidAddress = 21,
        Abort = 23,
        EofTerminate = 24,
        ChannelAlreadyEstablished = 29,
        SystemError = 30,
        DriverNotFound = 31,
        DeviceClear = 32,
        Deadlock = 33,
        QueryUnterminated = 34,
        QueryInterrupted = 35,
        NoOperation = 36,
        DownloadableProgramSwitchInProgress = 41
    }
}
