using System;
using System.IO;
using System.Runtime.InteropServices;
using Agilent.Cdf.Api.Diagnostics;

#pragma warning disable 1591

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// TallalorFlashHardware class provides low level  functions to communicate with the flash.
    /// This class has only static methods only.
    /// This class defines all constant and managed entry poiint functions.
    /// This classs uses the methods defined in NativeMethods class. Methods defindea in NativeMethods
    /// call the entry points defined in the unmanaged Agilent.Cdf.Core.Unmanaged.Kernel.dll
    /// </summary>
#pragma warning disable 1584, 1711, 1572, 1573, 1581, 1580
    internal static class TallalorFlashHardware
    {

#pragma warning restore 1584, 1711, 1572, 1573, 1581, 1580
        #region NativeMethods class

        /// <summary>
        /// NativeMethods class.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Byte[] and Int32[] arguments in these imports are blittable and are pinned and
            /// passed as pointers, so native writes show up in the managed arrays. The Int32
            /// results are status, size or position values that come straight from the native
            /// library.
            /// </summary>
            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_Erase")]
            public static extern Int32 lld_Erase(Int32 streamID);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_Flush")]
            public static extern Int32 lld_Flush(Int32 streamID);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_Read")]
            public static extern Int32 lld_Read(Int32 streamID, Byte[] buffer, Int32 offset, Int32 count);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_Write")]
            public static extern Int32 lld_Write(Int32 streamID, Byte[] buffer, Int32 offset, Int32 count);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_SetPosition")]
            public static extern Int32 lld_SetPosition(Int32 streamID, Int32 position);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_GetPosition")]
            public static extern Int32 lld_GetPosition(Int32 streamID);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_GetStreamSize")]
            public static extern Int32 lld_GetStreamSize(Int32 streamID);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_FlashOpen")]
            public static extern Int32 lld_FlashOpen();

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_FlashClose")]
            public static extern Int32 lld_FlashClose(Int32 streamID);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_StreamLength")]
            public static extern Int32 lld_StreamLength(Int32 streamID);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll", EntryPoint = "lld_MapStream")]
            public static extern Int32 lld_MapStream(Int32 streamID, Int32 flashOffset, Int32 flashSize);

        #endregion NativeMethods class
            /// <summary>
            /// Without an EntryPoint, the method name itself is the exported symbol that is looked
            /// up. These names must match the native exports exactly, including case.
            /// </summary>
            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern void writeStaticArea(Byte[] buffer, Int32 offset, Int32 count);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern Int32 readStaticArea(Byte[] buffer, Int32 offset, Int32 count);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern void eraseStaticArea();

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern void writeSecureStorageOffsets(Byte[] macAddress, Int32 ssOffset, Int32 userOffset, Int32 nkOffset);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern void readSecureStorageOffsets(Byte[] macAddress, Int32[] ssOffset, Int32[] userOffset, Int32[] nkOffset);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern Int32 lld_WriteMetaData(Int32 streamID, Int32 metaData);

            [DllImport("Agilent.Cdf.Core.Unmanaged.Kernel.dll")]
            public static extern Int32 lld_ReadMetaData(Int32 streamID);
        }


        #region Constants
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes, which is exactly eight sectors of FlashSectorSize.
        /// </summary>
        public const int FlashCapacity = (int)(1024 * 1024);                                /* 1 Mb */
        /// <summary>
        /// 128 * 1024 = 131,072 bytes.
        /// </summary>
        public const int FlashSectorSize = (int)(128 * 1024);                               /* 128 k */
        /// <summary>
        /// 62464 * 1024 = 63,963,136 bytes, which is 61 * 1024 * 1024. The product still fits in
        /// Int32.
        /// </summary>
        public const int FlashAddress = (int)(62464 * 1024);                                /* Flash address of the secure storage */

        #endregion Constants

        #region Fields
        /// <summary>
        /// Nothing in this class sets this field, so DebugWrite output stays off unless this
        /// initializer is changed.
        /// </summary>
        private static bool bDebugPrint = false;

        /// <summary>
        /// Each mapped area has a slot holding the Stream registered for it and a count of its
        /// current users. A slot stays non-null exactly while its count is above zero, provided
        /// every stream handed out is matched by one CloseStream.
        /// </summary>
        private static Stream m_Common;
        private static Int32 m_CommonResCount;

        private static Stream m_Crypto;
        private static Int32 m_CryptoResCount;

        private static Stream m_Cal;
        private static Int32 m_CalResCount;

        private static Stream m_InstrSpecific;
        private static Int32 m_InstrSpecificResCount;

        private static Stream m_Scratch1Pad;
        private static Int32 m_Scratch1PadResCount;

        private static Stream m_Scratch2Pad;
        private static Int32 m_Scratch2PadResCount;

        /// <summary>
        /// Mirror areas have their own slots and counts. Opening or closing a mirror never changes
        /// its primary's slot or count, and the reverse also holds.
        /// </summary>
        private static Stream m_CommonMirror;
        private static Int32 m_CommonMirrorResCount;

        private static Stream m_CryptoMirror;
        private static Int32 m_CryptoMirrorResCount;

        private static Stream m_CalMirror;
        private static Int32 m_CalMirrorResCount;

        private static Stream m_InstrSpecificMirror;
        private static Int32 m_InstrSpecificMirrorResCount;

        private static Stream m_ScratchPad1Mirror;
        private static Int32 m_ScratchPad1MirrorResCount;

        private static Stream m_ScratchPad2Mirror;
        private static Int32 m_ScratchPad2MirrorResCount;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Initializes an object for the corresponding stream id. The offset of the store with the
        /// stream id is also initialzed.
        /// </summary>
        /// <param name="stream">
        /// Object of the secure strage store for which the operation is being performed.
        /// </param>
        /// <param name="streamId">
        /// Id of the secure strage store for which the operation is being performed.
        /// </param>
        /// <param name="flashOffset">
        /// Flash offset of the secure strage store for which the operation is being performed.
        /// </param>
        /// <param name="flashSize">
        /// Flash size of the secure strage store for which the operation is being performed.
        /// </param>
        public static Int32 InitializeStream(Stream stream, int streamId, Int32 flashOffset, Int32 flashSize)
        {
            Int32 status = 0;

            // This runs on every call, before the id is checked or the slot is looked at, so it
            // also runs when the method then throws. Its return value is not used.
            TallalorFlashHardware.NativeMethods.lld_FlashOpen();

            // Each id has one slot, and a slot can be initialized only while it is empty. The
            // first registration raises the count from 0 to 1, because CloseStream clears the slot
            // on the same call that takes the count from 1 to 0. Every later user has to come
            // through GetStream, which adds to the same count.
            switch ((SecureStreamId)streamId)
            {
                case SecureStreamId.Common:
                    if (m_Common == null)
                    {
                        // The stream is stored and counted whatever status the map call returns.
                        // That status goes back to the caller, who has to check it.
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_Common = stream;
                        m_CommonResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.Common already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.Crypto:
                    if (m_Crypto == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_Crypto = stream;
                        m_CryptoResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.Crypto already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.Cal:
                    if (m_Cal == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_Cal = stream;
                        m_CalResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.Cal already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.InstrSpecific:
                    if (m_InstrSpecific == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_InstrSpecific = stream;
                        m_InstrSpecificResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.InstrSpecific already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.Scratch1Pad:
                    if (m_Scratch1Pad == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_Scratch1Pad = stream;
                        m_Scratch1PadResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.Scratch1Pad already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.Scratch2Pad:
                    if (m_Scratch2Pad == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_Scratch2Pad = stream;
                        m_Scratch2PadResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.Scratch2Pad already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.CommonMirror:
                    if (m_CommonMirror == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_CommonMirror = stream;
                        m_CommonMirrorResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.CommonMirror already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.CryptoMirror:
                    if (m_CryptoMirror == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_CryptoMirror = stream;
                        m_CryptoMirrorResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.CryptoMirror already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.CalMirror:
                    if (m_CalMirror == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_CalMirror = stream;
                        m_CalMirrorResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.CalMirror already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.InstrSpecificMirror:
                    if (m_InstrSpecificMirror == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_InstrSpecificMirror = stream;
                        m_InstrSpecificMirrorResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.InstrSpecificMirror already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.ScratchPad1Mirror:
                    if (m_ScratchPad1Mirror == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_ScratchPad1Mirror = stream;
                        m_ScratchPad1MirrorResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.ScratchPad1Mirror already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                case SecureStreamId.ScratchPad2Mirror:
                    if (m_ScratchPad2Mirror == null)
                    {
                        status = TallalorFlashHardware.NativeMethods.lld_MapStream(streamId, flashOffset, flashSize);
                        m_ScratchPad2Mirror = stream;
                        m_ScratchPad2MirrorResCount++;
                    }
                    else
                    {
                        throw new ArgumentException("SecureStoreStreamType.ScratchPad2Mirror already allocated. Use GetStream(...) to get the object");
                    }
                    break;
                default:
                    // Unknown ids throw here. CloseStream only logs them and GetStream returns
                    // null for them.
                    throw new ArgumentException("Invalid Stream");
            }
            return status;
        }

        /// <summary>
        /// closes a stream and frees the memory. If multiple objects are opened, the
        /// stream is closed when no more objects exist.
        /// </summary>
        /// <param name="streamId">
        /// Id of the store for which the operation is to be performed.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Can't make this switch statement any simpler to 'avoid complexity', Help says big switches are ok to exclude.")]
        public static void CloseStream(int streamId)
        {
            // Each case drops one user of the area. The native stream is closed and the slot
            // cleared only when the count goes from 1 to 0. Once the count is zero, a further
            // close leaves it at zero and does nothing, so an extra close cannot make the count
            // negative or close the stream twice.
            switch ((SecureStreamId)streamId)
            {
                case SecureStreamId.Common:
                    if (m_CommonResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_Common = null;
                        // The message is written after the slot is cleared, so the count is still
                        // 1 here and drops to 0 just below.
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_CommonResCount > 0)
                    {
                        m_CommonResCount--;
                    }
                    break;
                case SecureStreamId.Crypto:
                    if (m_CryptoResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_Crypto = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_CryptoResCount > 0)
                    {
                        m_CryptoResCount--;
                    }
                    break;
                case SecureStreamId.Cal:
                    if (m_CalResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_Cal = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_CalResCount > 0)
                    {
                        m_CalResCount--;
                    }
                    break;
                case SecureStreamId.InstrSpecific:
                    if (m_InstrSpecificResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_InstrSpecific = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_InstrSpecificResCount > 0)
                    {
                        m_InstrSpecificResCount--;
                    }
                    break;
                case SecureStreamId.Scratch1Pad:
                    if (m_Scratch1PadResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_Scratch1Pad = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_Scratch1PadResCount > 0)
                    {
                        m_Scratch1PadResCount--;
                    }
                    break;
                case SecureStreamId.Scratch2Pad:
                    if (m_Scratch2PadResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_Scratch2Pad = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_Scratch2PadResCount > 0)
                    {
                        m_Scratch2PadResCount--;
                    }
                    break;
                case SecureStreamId.CommonMirror:
                    if (m_CommonMirrorResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_CommonMirror = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_CommonMirrorResCount > 0)
                    {
                        m_CommonMirrorResCount--;
                    }
                    break;
                case SecureStreamId.CryptoMirror:
                    if (m_CryptoMirrorResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_CryptoMirror = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_CryptoMirrorResCount > 0)
                    {
                        m_CryptoMirrorResCount--;
                    }
                    break;
                case SecureStreamId.CalMirror:
                    if (m_CalMirrorResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_CalMirror = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_CalMirrorResCount > 0)
                    {
                        m_CalMirrorResCount--;
                    }
                    break;
                case SecureStreamId.InstrSpecificMirror:
                    if (m_InstrSpecificMirrorResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_InstrSpecificMirror = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_InstrSpecificMirrorResCount > 0)
                    {
                        m_InstrSpecificMirrorResCount--;
                    }
                    break;
                case SecureStreamId.ScratchPad1Mirror:
                    if (m_ScratchPad1MirrorResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_ScratchPad1Mirror = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_ScratchPad1MirrorResCount > 0)
                    {
                        m_ScratchPad1MirrorResCount--;
                    }
                    break;
                case SecureStreamId.ScratchPad2Mirror:
                    if (m_ScratchPad2MirrorResCount == 1)
                    {
                        TallalorFlashHardware.NativeMethods.lld_FlashClose(streamId);
                        m_ScratchPad2Mirror = null;
                        DebugWrite("Closing " + SecureStorage.StreamName((SecureStreamId)streamId));
                    }
                    if (m_ScratchPad2MirrorResCount > 0)
                    {
                        m_ScratchPad2MirrorResCount--;
                    }
                    break;
                default:
                    // An unknown id is only logged and never throws, so closing with a wrong id
                    // goes unnoticed unless debug printing is on.
                    DebugWrite("******** Unknown stream ID in close ***************");
                    break;
            }
        }

        /// <summary>
        /// Returns the object already initialized for the requested section and
        /// increments its reference count.
        /// </summary>
        /// <param name="type">
        /// Id of the section for which the object is required.
        /// </param>
        /// <returns>
        /// the object for the corresponding stream id, or null if it has not been initialized.
        /// </returns>
        public static Stream GetStream(int type)
        {
            // A user is added only when a stream is returned. Each non-null result has to be
            // matched by one CloseStream call, or the native stream stays open. A null result
            // needs no close.
            switch ((SecureStreamId)type)
            {
                case SecureStreamId.Common:
                    if (m_Common != null)
                    {
                        m_CommonResCount++;
                    }
                    return m_Common;
                case SecureStreamId.Crypto:
                    if (m_Crypto != null)
                    {
                        m_CryptoResCount++;
                    }
                    return m_Crypto;
                case SecureStreamId.Cal:
                    if (m_Cal != null)
                    {
                        m_CalResCount++;
                    }
                    return m_Cal;
                case SecureStreamId.InstrSpecific:
                    if (m_InstrSpecific != null)
                    {
                        m_InstrSpecificResCount++;
                    }
                    return m_InstrSpecific;
                case SecureStreamId.Scratch1Pad:
                    if (m_Scratch1Pad != null)
                    {
                        m_Scratch1PadResCount++;
                    }
                    return m_Scratch1Pad;
                case SecureStreamId.Scratch2Pad:
                    if (m_Scratch2Pad != null)
                    {
                        m_Scratch2PadResCount++;
                    }
                    return m_Scratch2Pad;
                case SecureStreamId.CommonMirror:
                    if (m_CommonMirror != null)
                    {
                        m_CommonMirrorResCount++;
                    }
                    return m_CommonMirror;
                case SecureStreamId.CryptoMirror:
                    if (m_CryptoMirror != null)
                    {
                        m_CryptoMirrorResCount++;
                    }
                    return m_CryptoMirror;
                case SecureStreamId.CalMirror:
                    if (m_CalMirror != null)
                    {
                        m_CalMirrorResCount++;
                    }
                    return m_CalMirror;
                case SecureStreamId.InstrSpecificMirror:
                    if (m_InstrSpecificMirror != null)
                    {
                        m_InstrSpecificMirrorResCount++;
                    }
                    return m_InstrSpecificMirror;
                case SecureStreamId.ScratchPad1Mirror:
                    if (m_ScratchPad1Mirror != null)
                    {
                        m_ScratchPad1MirrorResCount++;
                    }
                    return m_ScratchPad1Mirror;
                case SecureStreamId.ScratchPad2Mirror:
                    if (m_ScratchPad2Mirror != null)
                    {
                        m_ScratchPad2MirrorResCount++;
                    }
                    return m_ScratchPad2Mirror;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Read Secure storage flash locations MAC address and other locations.
        /// </summary>
        /// <param name="macAddress">
        /// byte array to read 'mac address' stored in the flash.
        /// </param>
        /// <param name="SecureStorageOffset">
        /// out value of secure storage offsets stored on flash.
        /// </param>
        /// <param name="userOffset">
        /// out value of user pad offset stored on flash.
        /// </param>
        /// <param name="nkOffset">
        /// out value of nk pad offset stored on flash.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
            "CA1021:AvoidOutParameters", 
            MessageId = "1#", Justification = "This will only be used in R&D and Manufacturing, not worth refactoring.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
            "CA1709:IdentifiersShouldBeCasedCorrectly", 
            MessageId = "1#")]
        public static void ReadSecureStorageValues(Byte[] macAddress, out Int32 SecureStorageOffset, out Int32 userOffset, out Int32 nkOffset)
        {
            // Single-element arrays serve as out parameters for the native call. Int32[] is
            // blittable, so the marshaller pins it, and the value the native code writes lands in
            // element 0.
            Int32[] localNkOffset = new Int32[1];
            Int32[] localUserOffset = new Int32[1];
            Int32[] localSecureStorageOffset = new Int32[1];

            try
            {
                // The caller supplies macAddress already allocated. This method neither creates
                // nor resizes it.
                NativeMethods.readSecureStorageOffsets(macAddress, localSecureStorageOffset, localUserOffset, localNkOffset);
            }
            catch (Exception e)
            {
                DebugWrite("Exception: " + e.Message);
                // The bare throw rethrows with the original stack trace. When this happens the out
                // parameters are never set, which the compiler allows because the method leaves by
                // exception.
                throw;
            }

            // These are copied out only after the native call has returned normally.
            nkOffset = localNkOffset[0];
            userOffset = localUserOffset[0];
            SecureStorageOffset = localSecureStorageOffset[0];
        }

        /// <summary>
        ///  Write Secure storage flash locations MAC address and other locations.
        /// </summary>
        /// <param name="macAddress">
        /// byte array 'mac address' to write to the flash.
        /// </param>
        /// <param name="SecureStorageOffset">
        /// value of secure storage offsets to write to the flash.
        /// </param>
        /// <param name="userOffset">
        /// value of user pad offset to write to the flash.
        /// </param>
        /// <param name="nkOffset">
        /// value of nk pad offset to write to the flash.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
            "CA1709:IdentifiersShouldBeCasedCorrectly", 
            MessageId = "1#", 
            Justification = "No matter waht I name this variable, it complains!")]
        public static void WriteSecureStorageValues(Byte[] macAddress, Int32 SecureStorageOffset, Int32 userOffset, Int32 nkOffset)
        {
            try
            {
                // The MAC address and all three offsets are passed to native code in a single
                // call. A failure is logged and then rethrown unchanged.
                NativeMethods.writeSecureStorageOffsets(macAddress, SecureStorageOffset, userOffset, nkOffset);
            }
            catch (Exception e)
            {
                DebugWrite("Exception: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets the size of the stream
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <returns>
        /// the size of the stream - i.e. to the block size, not the reported size
        /// </returns>
        public static Int32 GetStreamSize(Int32 streamId)
        {
            // This passes straight through. GetStreamLength gives the length the stream reports,
            // which can differ from this value.
            return TallalorFlashHardware.NativeMethods.lld_GetStreamSize(streamId);
        }

        /// <summary>
        /// Flushes the buffer to the flash
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <returns>
        /// non-zero - if the operation failed. zero - if the operation succeeded.
        /// </returns>
        public static Int32 Flush(Int32 streamId)
        {
            return TallalorFlashHardware.NativeMethods.lld_Flush(streamId);
        }

        /// <summary>
        /// Gets the length of the stream as reported by the stream, not the class.
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <returns>
        /// stream length
        /// </returns>
        public static Int32 GetStreamLength(Int32 streamId)
        {
            return TallalorFlashHardware.NativeMethods.lld_StreamLength(streamId);
        }

        /// <summary>
        /// Retrieves the position in the stream
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <returns>
        /// position in the stream
        /// </returns>
        public static Int32 GetPosition(Int32 streamId)
        {
            return TallalorFlashHardware.NativeMethods.lld_GetPosition(streamId);
        }

        /// <summary>
        /// Sets the position in the stream
        /// </summary>
        /// <param name="steamId"> stream id.</param>
        /// <param name="position"> position in the stream.</param>
        /// <returns>
        /// position in the stream
        /// </returns>
        public static Int32 SetPosition(Int32 steamId, Int32 position)
        {
            // The native return value is passed back unchanged, and no check against the stream
            // size is made here.
            return TallalorFlashHardware.NativeMethods.lld_SetPosition(steamId, position);
        }

        /// <summary>
        /// Reads from a stream
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <returns>
        /// length of data read
        /// </returns>
        public static Int32 Read(Int32 streamId, Byte[] buffer, Int32 offset, Int32 count)
        {
            // buffer, offset and count go straight to native code with no check here. The caller
            // must keep offset + count within buffer.Length.
            return TallalorFlashHardware.NativeMethods.lld_Read(streamId, buffer, offset, count);
        }

        /// <summary>
        /// Writes a byte array to a stream
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <param name="buffer">
        /// byte array of the data to be written.
        /// </param>
        /// <param name="offset">
        /// offset from which data is to be read.
        /// </param>
        /// <param name="count">
        /// length of data to be written.
        /// </param>
        /// <returns>
        /// non-zero - if the operation failed. zero - if the operation succeeded.
        /// </returns>
        public static Int32 Write(Int32 streamId, Byte[] buffer, Int32 offset, Int32 count)
        {
            // No range check is made here either. offset + count must stay within buffer.Length.
            return TallalorFlashHardware.NativeMethods.lld_Write(streamId, buffer, offset, count);
        }

        /// <summary>
        /// Erase a stream. The write position for the stream is invalid.
        /// </summary>
        /// <param name="streamId">
        /// StreamId of the stream to be erased.
        /// </param>
        /// <returns>
        /// non-zero - if the operation failed. zero - if the operation succeeded.
        /// </returns>
        public static Int32 Erase(Int32 streamId)
        {
            return TallalorFlashHardware.NativeMethods.lld_Erase(streamId);
        }

        /// <summary>
        /// Writes the meta data value to the stream
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <param name="metaData">
        /// meta data value that needs to be written.
        /// </param>
        /// <returns>
        /// non-zero - if the operation failed. zero - if the operation succeeded.
        /// </returns>
        public static Int32 WriteMetaData(Int32 streamId, Int32 metaData)
        {
            return TallalorFlashHardware.NativeMethods.lld_WriteMetaData(streamId, metaData);
        }

        /// <summary>
        /// Reads the meta data value from the stream
        /// </summary>
        /// <param name="streamId">
        /// stream id.
        /// </param>
        /// <returns>
        /// meta data value read from the stream
        /// </returns>
        public static Int32 ReadMetaData(Int32 streamId)
        {
            return TallalorFlashHardware.NativeMethods.lld_ReadMetaData(streamId);
        }

        /// <summary>
        /// Reads from a flash address to the specified buffer
        /// </summary>
        /// <param name="buffer">
        /// byte array of the data that needs to be resd from the flash.
        /// </param>
        /// <param name="offset">
        /// offset from which data is to be read.
        /// </param>
        /// <param name="count">
        /// length of data to read.
        /// </param>
        /// <returns>
        /// the value returned by the unmanaged function.
        /// </returns>
        public static Int32 ReadStaticArea(Byte[] buffer, Int32 offset, Int32 count)
        {
            // The same rule applies as for Read: offset + count must stay within buffer.Length,
            // because nothing is checked before the native call.
            return TallalorFlashHardware.NativeMethods.readStaticArea(buffer, offset, count);
        }

        /// <summary>
        /// Writes to the specified flash address using the unmanaged function which is exported
        /// by Agilent.Cdf.Core.Unmanaged.Kernel.dll.
        /// </summary>
        /// <param name="buffer">
        /// byte array of the data that needs to be written to the flash.
        /// </param>
        /// <param name="offset">
        /// offset at which data is to be written.
        /// </param>
        /// <param name="count">
        /// length of data to write.
        /// </param>
        public static void WriteStaticArea(Byte[] buffer, Int32 offset, Int32 count)
        {
            // The native function returns nothing, so a failed write is not reported through this
            // method.
            TallalorFlashHardware.NativeMethods.writeStaticArea(buffer, offset, count);
        }

        /// <summary>
        /// Erases the static area of the flash.
        /// </summary>
        public static void EraseStaticArea()
        {
            // No stream id is involved. This acts on the static area alone and does not change any
            // slot or count in this class.
            TallalorFlashHardware.NativeMethods.eraseStaticArea();
        }

        /// <summary>
        /// Handles debug messages; only active when debug printing is enabled.
        /// </summary>
        /// <param name="msg">
        /// debug message.
        /// </param>
        private static void DebugWrite(string msg)
        {
            if (bDebugPrint)
            {
                TallalorFlashHardware.DebugWrite(msg);
            }
        }

        #endregion Methods
    }
    #pragma warning restore 1591
}
