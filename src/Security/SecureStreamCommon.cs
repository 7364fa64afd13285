/*
 * Holds values shared by the secure stream classes: a folder path built from the per-user
 * application-data folder and a fixed subfolder name, the byte width of a stored length field, a
 * file-access hook, and an obsolete stream enum with its name lookup.
 */
using System.IO;
using System;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.Security;

using CA = System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>Common elements and constants shared between secure storage and secure stream classes.</summary>
    internal struct SpecialFolderPath
    {
        /// <summary>
        /// Computed once, when the type is first used; it holds the same value as
        /// SecureStreamCommon.c_specialFolderPath.
        /// </summary>
        internal static readonly string c_specialFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Agilent Technologies, Inc");
    }

    internal static class SecureStreamCommon
    {
        /// <summary>
        /// Marked obsolete as an error, so any use fails to compile; the names match
        /// SecureStorage.StreamName's cases one for one.
        /// </summary>
        [Obsolete("This enum 'SecureStreamCommon.StreamID' has been deprecated.  Please use the enum SecureStreamId instead (identical fields and values, just a name change).  Obsoleted in Beta on 24 Jan 2007 as ERROR not warning.", true)]
        public enum StreamID { Common, Crypto, Cal, InstrSpecific,
                               Scratch1Pad, Scratch2Pad, CommonMirror,
                               CryptoMirror, CalMirror, InstrSpecificMirror,
                               ScratchPad1Mirror, ScratchPad2Mirror}

        /// <summary>
        /// Marked obsolete as an error; it returns the same names as SecureStorage.StreamName and
        /// an empty string for unknown values.
        /// </summary>
        [Obsolete("This method has been deprecated.  Please use the equivalent method 'SecureStorage.StreamName()' instead.  Obsoleted in Beta on 24 Jan 2007 as ERROR not warning.", true)]
        public static string StreamName(StreamID streamId)
        {
            switch (streamId)
            {
                case StreamID.Common:
                    return "Common";
                case StreamID.Crypto:
                    return "Crypto";
                case StreamID.Cal:
                    return "Cal";
                case StreamID.InstrSpecific:
                    return "InstrSpecific";
                case StreamID.Scratch1Pad:
                    return "Scratch1Pad";
                case StreamID.Scratch2Pad:
                    return "Scratch2Pad";
                case StreamID.CommonMirror:
                    return "CommonMirror";
                case StreamID.CryptoMirror:
                    return "CryptoMirror";
                case StreamID.CalMirror:
                    return "CalMirror";
                case StreamID.InstrSpecificMirror:
                    return "InstrSpecificMirror";
                case StreamID.ScratchPad1Mirror:
                    return "ScratchPad1Mirror";
                case StreamID.ScratchPad2Mirror:
                    return "ScratchPad2Mirror";
                default:
                    return "";
            }
        }

        /// <summary>The number of bytes used to store the length of the stream in the file.</summary>
        internal const int LengthFieldByteCount = 4;
        
        /// <summary>
        /// Built the same way as SpecialFolderPath.c_specialFolderPath, so both fields hold the
        /// same path.
        /// </summary>
        internal static readonly string c_specialFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Agilent Technologies, Inc");


        /// <summary>As secure storage files have restricted access, use this method to change the permissions to that file to allow read and write.</summary>
        [CA.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "fileName", Justification = "method is a no-op for WindowsXP, warning is only suppressed in Full Framework")]
        internal static void ChangeFileAccess(string fileName)
        {
            // No-OP for Win XP.
        }
    }
}
