/*
 * Keeps, per secure stream, an in-memory staging area of objects grouped by their runtime type
 * name, and moves it to and from TallalorCryptoStream storage. Callers Add objects and then Write
 * a stream, which serializes each object as length-prefixed XML (or in a simple field-by-field
 * format); if the compressed result does not fit, Write drops the lowest-Priority IPersistedObject
 * and tries again. Read clears a stream's area and refills it from storage, after which Retrieve
 * hands out the objects of one type and removes them. The read-only Common stream is instead
 * parsed into a list of NUL-terminated strings that CommonAreaValue serves. Most public entry
 * points take ProcessLock and run ValidateSignature on this assembly and on the caller before
 * touching the shared static state, and reading the Crypto stream also loads up to five strings
 * into static fields.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using System.Security;
using Microsoft.Win32;
using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI.Gui;
using System.Reflection;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// All state is static and shared by every caller in the process, so each method that reads or
    /// changes objDict, CommonAreaValues or the string fields does so between ProcessLock.WaitOne
    /// and ReleaseMutex, with the release in a finally block.
    /// </summary>
    public static class SecureStorage
    {
        #region member variables
        // persisted objects 
        private static ListDictionary[] objDict =
       {new ListDictionary(), new ListDictionary(), new ListDictionary(),
     new ListDictionary(), new ListDictionary(), new ListDictionary(),
     new ListDictionary(), new ListDictionary(), new ListDictionary(),
     new ListDictionary(), new ListDictionary(), new ListDictionary()};

        // DateTime Standard
        static private string m_dateTimeStandard = "";
        // Last Checked Time
        static private string m_lastCheckedTime = "";
        // Time-based Licenses Disabled stream
        static private string m_timePerishableLicensesDisabled = "";

        // external MAC Address
        static private string m_externalMACAddress = "";

        // the first time the battery failed to maintain charge
        static private string m_firstBatteryFailedTimeStamp = "";

        // path prefix (where the clear text debugging file is located)
        static private string m_path = @"C:\temp\";

        // secure storage null value
        private const string NULLSTRING = "<<<null>>>";

        // names for values in the common storage area
        public enum CommonAreaValueNames
        {
            /// <summary>
            /// Each non-zero value is the 1-based position of a string in the Common stream:
            /// CommonAreaValue reads element value - 1, so serialNumber (2) is the second
            /// NUL-terminated string.
            /// </summary>
            None = 0,
            modelNumber = 1,
            serialNumber = 2,
            /// <summary>
            /// CommonAreaValue rereads the whole Common stream every time this name is requested,
            /// instead of using the cached list.
            /// </summary>
            databasePassword = 3,
            productionDate = 4,
            defaultCalibrationInterval = 5,
            powerSupplyID = 6,
            cpuID = 7,
            frontPanelID = 8,
            manufacturingModelNumber = 9
        }

        // values in the common area of secure storage
        private static ArrayList CommonAreaValues;

        /// <summary>
        /// Set only after InitCryptoStreamStringValues has copied the staged strings. Nothing in
        /// this class resets it, so later Reads of the Crypto stream leave the string list staged
        /// in the area instead of loading it into the fields again.
        /// </summary>
        private static bool cryptoStreamStringValuesInitialized = false;
        #endregion

        #region Static private methods

        /// <summary>
        /// Groups objects by objRef.GetType().ToString(). Each key maps to an ArrayList kept in
        /// insertion order, and Write serializes in dictionary order and then list order. The same
        /// object added twice is stored twice, and a null objRef fails at GetType.
        /// </summary>
        static private void AddToStreamListDictionary(ListDictionary list, object objRef)
        {
            string typeAsString = objRef.GetType().ToString();
            // The first object of a type creates its list; later ones are appended, so Retrieve
            // later returns them in the order they were added or read.
            if (list.Contains(typeAsString))
            {
                ArrayList arrayList = (ArrayList)list[typeAsString];
                arrayList.Add(objRef);
            }
            else
            {
                ArrayList arrayList = new ArrayList();
                arrayList.Add(objRef);
                list.Add(typeAsString, arrayList);
            }
        }
        #endregion

        #region Static public methods

        /// <summary>
        /// Only stages the object; nothing reaches storage until Write is called for the same
        /// stream. The enum's integer value indexes the twelve-slot objDict array.
        /// </summary>
        static public void Add(IPersistedObject objRef, SecureStreamId streamId)
        {
            try
            {
                // WaitOne is inside the try, so the finally releases the lock even when validation
                // or the dictionary update throws.
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                AddToStreamListDictionary(objDict[(int)streamId], objRef);
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// In the nested call Assembly.GetCallingAssembly reports this assembly, so the check that
        /// covers the real caller is the one made here, before delegating with the Crypto stream.
        /// </summary>
        static public void Add(IPersistedObject objRef)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            // Crypto stream is usually the default for Secure Storage operations (most instruments have
            // only one secure stream key)
            Add(objRef, SecureStreamId.Crypto);
        }

        /// <summary>
        /// Takes any object, not only IPersistedObject. Objects that do not implement
        /// IPersistedObject are never chosen by Write's priority pruning, so they are never dropped
        /// to make the data fit.
        /// </summary>
        static public void Add(object objRef, SecureStreamId streamId)
        {
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                AddToStreamListDictionary(objDict[(int)streamId], objRef);
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Defaults to the Crypto stream, validating the real caller here before the nested call.
        /// </summary>
        static public void Add(object objRef)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            // Crypto stream is usually the default for Secure Storage operations (most instruments have
            // only one secure stream key)
            Add(objRef, SecureStreamId.Crypto);
        }

        /// <summary>
        /// Accepts bytes in the format RetrieveSerializedObject produces and stages them in the
        /// Crypto stream.
        /// </summary>
        static public void Add(byte[] serializedObject)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            Add(serializedObject, SecureStreamId.Crypto);
        }

        /// <summary>
        /// Parses a blob of back-to-back records, each made of two length-prefixed XML blocks, and
        /// stages every object under its own type key in the given stream.
        /// </summary>
        static public void Add(byte[] serializedObject, SecureStreamId streamId)
        {
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                // Deserializes the objects one after another, as RetrieveSerializedObject writes them.
                using (MemoryStream ms = new MemoryStream(serializedObject))
                {
                    // Each ClearDeSerializeObject call consumes exactly one record, so the loop
                    // ends when the last record ends at the blob's length. A malformed record
                    // surfaces as TallalorSerializationException from DeSerializeObject.
                    while (ms.Position < ms.Length)
                    {
                        Object objRef = ClearDeSerializeObject(GetClearFormatter(), ms);
                        AddToStreamListDictionary(objDict[(int)streamId], objRef);
                    }
                }
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Discards only the staged objects of this stream; the stored data is untouched. A Write
        /// with an empty area calls the stream's Clear.
        /// </summary>
        static public void Clear(SecureStreamId streamID)
        {
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                ((ListDictionary)objDict.GetValue((int)streamID)).Clear();
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Rebuilds CommonAreaValues on every call from the whole Common stream, decoded as ASCII
        /// and split at NUL characters.
        /// </summary>
        static public void ReadCommonArea()
        {
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                // Replacing the list first means a failure later on leaves an empty list rather
                // than the previous values.
                CommonAreaValues = new ArrayList();
                int nChars = 0;
                ASCIIEncoding ascii = new ASCIIEncoding();
                string contents = "";
                TallalorCryptoStream stream = new TallalorCryptoStream(SecureStreamId.Common);
                if (stream != null)
                {
                    // The assembly that supplies the stream type is checked as a callee before any
                    // data is read from it.
                    ValidateSignature.ValidateAssembly(stream.GetType().Assembly, ValidateSignature.ValidationType.callee);
                    stream.InitRead();
                    // The buffer is sized from stream.Size, but only the nChars bytes Read reports
                    // are decoded.
                    byte[] buffer = new byte[stream.Size];
                    nChars = stream.Read(buffer);
                    contents = ascii.GetString(buffer, 0, nChars);
                    stream.Close();
                }

                int index = 0;
                // For example, "A\0BC\0D" yields "A" and "BC"; the trailing "D" has no terminating
                // NUL and is dropped.
                int iStartValue = contents.IndexOf('\0', index);

                // The test iStartValue > 0 means a stream that starts with NUL yields no values at
                // all, while an empty value later on, as in "A\0\0B\0", is kept as "".
                while (iStartValue > 0 && index < contents.Length)
                {
                    CommonAreaValues.Add(contents.Substring(index, iStartValue - index));
                    index = iStartValue + 1;
                    if (index <= contents.Length)
                    {
                        iStartValue = contents.IndexOf('\0', index);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException and must be caught first. Both
                // paths leave an empty list, so CommonAreaValue then returns NullCommonValue for
                // every name.
                InvalidateCommonAreaValues();
                return;
            }
            catch (IOException)
            {
                InvalidateCommonAreaValues();
                return;
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reads the Common stream lazily on first use. The nested ReadCommonArea takes ProcessLock
        /// again while this method holds it, which needs a lock the owning thread can re-acquire.
        /// </summary>
        static public string CommonAreaValue(CommonAreaValueNames commonAreaValueName)
        {
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                if ((CommonAreaValues == null) || (commonAreaValueName == CommonAreaValueNames.databasePassword))
                {
                    ReadCommonArea();
                }

                // A position past the end of the list yields NullCommonValue; with three strings
                // read, asking for cpuID (7) gives 3 < 7 and returns the sentinel, while
                // modelNumber (1) reads element 0.
                if (CommonAreaValues.Count < (int)commonAreaValueName)
                {
                    return TallalorCryptoStream.NullCommonValue;
                }

                return (string)CommonAreaValues[(int)commonAreaValueName - 1];
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Leaves a non-null empty list, so CommonAreaValue does not reread the stream (except for
        /// databasePassword) and returns NullCommonValue until ReadCommonArea runs again.
        /// </summary>
        static private void InvalidateCommonAreaValues()
        {
            CommonAreaValues = new ArrayList();
        }

        /// <summary>
        /// Retrieve removes the staged string list from the Crypto area. The first five entries, by
        /// position, go into the static fields and are added back so that the next Write keeps
        /// them. Entries beyond the fifth are not added back.
        /// </summary>
        static private void InitCryptoStreamStringValues()
        {
            if (cryptoStreamStringValuesInitialized)
            {
                return;
            }

            ArrayList arrayList = null;
            try
            {
                // MemberAccessException means no strings are staged; returning before the flag is
                // set lets a later call try again.
                arrayList = Retrieve(typeof(string), SecureStreamId.Crypto);
            }
            catch (System.MemberAccessException)
            {
                return;
            }

            if (arrayList == null)
            {
                return;
            }

            // Because Retrieve removed the key, these Add calls build a new string list that
            // starts with the same values in the same order, so each position survives the next
            // Write and Read. With only three strings, the last two fields keep their previous
            // values.
            if (arrayList.Count > 0)
            {
                m_dateTimeStandard = (string)arrayList[0];
                Add((object)(m_dateTimeStandard), SecureStreamId.Crypto);
            }
            if (arrayList.Count > 1)
            {
                m_lastCheckedTime = (string)arrayList[1];
                Add((object)(m_lastCheckedTime), SecureStreamId.Crypto);
            }
            if (arrayList.Count > 2)
            {
                m_timePerishableLicensesDisabled = (string)arrayList[2];
                Add((object)(m_timePerishableLicensesDisabled), SecureStreamId.Crypto);
            }
            if (arrayList.Count > 3)
            {
                m_externalMACAddress = (string)arrayList[3];
                Add((object)(m_externalMACAddress), SecureStreamId.Crypto);
            }
            if (arrayList.Count > 4)
            {
                m_firstBatteryFailedTimeStamp = (string)arrayList[4];
                Add((object)(m_firstBatteryFailedTimeStamp), SecureStreamId.Crypto);
            }

            cryptoStreamStringValuesInitialized = true;
        }
        #endregion

        #region Static public properties 

        /// <summary>
        /// Loads lazily: when the field is empty and the Crypto area holds fewer than three type
        /// keys (Count counts distinct types, not objects), the stream is read, and the staged
        /// strings are then copied if the field is still empty.
        /// </summary>
        static public string ExternalMacAddress
        {
            get
            {
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                if (m_externalMACAddress == null || m_externalMACAddress.Length == 0)
                {
                    if (((ListDictionary)objDict.GetValue((int)(SecureStreamId.Crypto))).Count < 3)
                    {
                        try
                        {
                            // Corrupt data is swallowed here, so a damaged stream yields an empty
                            // string instead of an exception.
                            SecureStorage.Read(SecureStreamId.Crypto);
                        }
                        catch (CorruptDataException)
                        {
                            // will end up falling out with empty value
                        }
                    }
                    if (m_externalMACAddress == null || m_externalMACAddress.Length == 0)
                    {
                        InitCryptoStreamStringValues();
                    }
                }
                return m_externalMACAddress;
            }
        }

        /// <summary>
        /// Follows the same lazy loading as ExternalMacAddress, but a CorruptDataException from
        /// Read propagates to the caller.
        /// </summary>
        static public bool TimePerishableLicensesDisabled
        {
            get
            {
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                if (m_timePerishableLicensesDisabled == null || m_timePerishableLicensesDisabled.Length == 0)
                {
                    if (((ListDictionary)objDict.GetValue((int)(SecureStreamId.Crypto))).Count < 3)
                    {
                        SecureStorage.Read(SecureStreamId.Crypto);
                    }
                    InitCryptoStreamStringValues();
                }

                // The result comes from TimePerishableDisabled built from the stored string, and
                // this also happens when the string stays empty.
                TimePerishableDisabled bDisabled = new TimePerishableDisabled(m_timePerishableLicensesDisabled);
                return bDisabled.Value;
            }
        }

        static public string ModelNumber
        {
            get
            {
                // On the emulator a fixed literal is returned before any validation or storage
                // access.
                if (Utilities.IsEmulator())
                {
                    return "NEXTGEN";
                }

                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                // Served from the Common stream's first string through CommonAreaValue.
                return SecureStorage.CommonAreaValue(CommonAreaValueNames.modelNumber);
            }
        }

        /// <summary>
        /// The sentinel CommonAreaValue returns for values that are not present; compare results
        /// against this and not against null.
        /// </summary>
        static public string NullCommonValue
        {
            get
            {
                return TallalorCryptoStream.NullCommonValue;
            }
        }

        static public string SerialNumber
        {
            get
            {
                // On the emulator a fixed literal is returned before any validation or storage
                // access.
                if (Utilities.IsEmulator())
                {
                    return "US12345678";
                }

                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                // Served from the Common stream's second string through CommonAreaValue.
                return SecureStorage.CommonAreaValue(CommonAreaValueNames.serialNumber);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passes the stream class's key through while holding ProcessLock, after the same
        /// signature checks as the public members.
        /// </summary>
        static internal byte[] HashKey
        {
            get
            {
                try
                {
                    ProcessLock.WaitOne();
                    ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                    return TallalorCryptoStream.HashKey;
                }
                finally
                {
                    ProcessLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Passes the stream class's IV through while holding ProcessLock, after the same signature
        /// checks as the public members.
        /// </summary>
        static internal byte[] HashIV
        {
            get
            {
                try
                {
                    ProcessLock.WaitOne();
                    ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                    return TallalorCryptoStream.HashIV;
                }
                finally
                {
                    ProcessLock.ReleaseMutex();
                }
            }
        }
        #endregion

        #region Static Public Methods

        /// <summary>
        /// Defaults to the Crypto stream; the caller is checked here because nested calls report
        /// this assembly as their caller.
        /// </summary>
        static public void Read()
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            // if called without any parms, then we read the crypto stream
            SecureStorage.Read(SecureStreamId.Crypto);
        }

        /// <summary>
        /// Defaults to the XML record format; the simple format must match how the stream was
        /// written.
        /// </summary>
        static public void Read(SecureStreamId streamId)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            SecureStorage.Read(streamId, false);
        }

        /// <summary>
        /// Clears the stream's staging area before loading, so anything added but not yet written
        /// is lost. On return the area holds every object read, grouped by type.
        /// </summary>
        static public void Read(SecureStreamId streamId, bool doSimpleSerialization)
        {
            // when deserializing an object, it calls the constructor
            // in the constructor we would normally call the Add( .. ) method and add it
            // but since this is our Read() method, we use the objDict property directly
            // (instead of Add) and then clear it for the object we're getting

            TallalorCryptoStream stream = null;
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                ((ListDictionary)objDict.GetValue((int)streamId)).Clear();

                // The formatter only deserializes the record headers; each object payload gets its
                // own serializer for its loaded type.
                Object formatter = SecureStorage.GetFormatter();

                stream = new TallalorCryptoStream(streamId);
                // The stream's own assembly is validated as a callee before InitRead touches
                // storage.
                ValidateSignature.ValidateAssembly(stream.GetType().Assembly, ValidateSignature.ValidationType.callee);
                stream.SimpleSerialization = doSimpleSerialization;
                try
                {
                    stream.InitRead();
                    // Reads objects back to back until the stream position reaches its length. A
                    // truncated final object surfaces as TallalorSerializationException and is
                    // rethrown as CorruptDataException.
                    while (stream.Position < stream.Length)
                    {
                        // The area is filled directly rather than through Add, which would take
                        // ProcessLock and validate again for every object.
                        Object deserializedObj = DeSerializeObject(formatter, stream, doSimpleSerialization);
                        AddToStreamListDictionary(((ListDictionary)objDict.GetValue((int)streamId)), deserializedObj);
                    }

                }
                catch (ArgumentOutOfRangeException e)
                {
                    // decompression errors 
                    throw new CorruptDataException("Cannot deserialize corrupted input stream: " + StreamName(streamId) + "; reinstall software (use a newer version if available), have SecureStorage hardware repaired if this error then reoccurs.", e);
                }
                catch (IOException)
                {
                    // common area values will be invalidated
                    InvalidateCommonAreaValues();
                }
                catch (TallalorSerializationException e)
                {
                    // Objects read before the corrupt one stay staged in the area, because it is
                    // not cleared on this path.
                    throw new CorruptDataException("Cannot deserialize corrupted input stream: " + StreamName(streamId) + "; reinstall software (use a newer version if available), have SecureStorage hardware repaired if this error then reoccurs.", e);
                }

                // An IOException above is swallowed, so this still runs for Crypto after a failed
                // read, but it does nothing once the flag is set.
                if (streamId == SecureStreamId.Crypto)
                {
                    InitCryptoStreamStringValues();
                }
            }
            finally
            {
                // The stream is closed before the lock is released, and the nested finally
                // releases ProcessLock even when Close throws.
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                finally
                {
                    ProcessLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Defaults to the Crypto stream, validating the real caller here.
        /// </summary>
        public static ArrayList Retrieve(Type t)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            // Crypto stream is the default for Secure Storage operations (most instruments have
            // only one crypto key)
            ArrayList retval = Retrieve(t, SecureStreamId.Crypto);

            return retval;
        }
        /// <summary>
        /// Returns the dictionary's own ArrayList. A missing key throws MemberAccessException,
        /// which callers take to mean that nothing of that type is staged.
        /// </summary>
        private static ArrayList RetrieveFromDictionary(ListDictionary dictionary, string key)
        {
            if (dictionary.Contains(key))
            {
                return (ArrayList)dictionary[key];
            }
            else
            {
                throw new System.MemberAccessException();
            }
        }
        // returns an ArrayList of objects filtered by type
        // NOTE: this function modifies the static object; objects of the
        // specified type will be removed from the Securestorage mechanism

        static public ArrayList Retrieve(Type t, SecureStreamId streamId)
        {
            // Checked before the lock is taken, so a null type never waits on ProcessLock.
            if (t == null)
            {
                throw new MemberAccessException("Type passed to Retrieve method is null");
            }

            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                // The key is t.ToString(), as produced by GetType().ToString() in
                // AddToStreamListDictionary, so the match is by exact type: objects of a derived
                // type sit under their own key.
                ArrayList retval = RetrieveFromDictionary(((ListDictionary)objDict.GetValue((int)streamId)), t.ToString());
                ((ListDictionary)objDict.GetValue((int)streamId)).Remove(t.ToString());
                // After the key is removed, a second Retrieve for the same type throws
                // MemberAccessException until the type is added or read again.
                return retval;
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Defaults to the Crypto stream, validating the real caller here.
        /// </summary>
        public static byte[] RetrieveSerializedObject(Type t)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            // Crypto stream is the default for Secure Storage operations (most instruments have
            // only one secure stream key)
            byte[] retval = RetrieveSerializedObject(t, SecureStreamId.Crypto);

            return retval;
        }

        /// <summary>
        /// Removes every staged object of type t and returns them as consecutive XML records, the
        /// format Add(byte[]) parses.
        /// </summary>
        public static byte[] RetrieveSerializedObject(Type t, SecureStreamId streamId)
        {
            if (t == null)
            {
                throw new MemberAccessException("Type passed to Retrieve method is null");
            }

            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                ArrayList retval;
                try
                {
                    retval = RetrieveFromDictionary(((ListDictionary)objDict.GetValue((int)streamId)), t.ToString());
                    ((ListDictionary)objDict.GetValue((int)streamId)).Remove(t.ToString());
                }
                catch (MemberAccessException)
                {
                    // When nothing of the type is staged, the result is a one-byte array, not an
                    // empty one.
                    byte[] simpleReturnArray = new byte[1];
                    return simpleReturnArray;
                }

                MemoryStream ms = new MemoryStream();
                Object formatter = GetClearFormatter();
                foreach (Object obj in retval)
                {
                    // All records share one MemoryStream, so the returned bytes are the records
                    // back to back in list order.
                    ClearSerializeObject(formatter, ms, obj);
                }

                return ms.ToArray();
            }
            finally
            {
                ProcessLock.ReleaseMutex();
            }
        }

        // deserialize an object from a stream
        static internal Object DeSerializeObject(Object formatter, Stream ms)
        {
            // A record is a 4-byte length (BitConverter byte order), an XML-serialized H, a second
            // 4-byte length and the object's own XML. The H's a and t values, set in
            // SerializeObject, name the assembly and the type to load.
            try
            {
                byte[] lenArray = new byte[4];

                // read in class info (assembly name and obj type) and pass to new instance
                ms.Read(lenArray, 0, lenArray.Length);
                int arrayLen = BitConverter.ToInt32(lenArray, 0);
                // Rejects a negative length or one longer than the bytes left, before the array is
                // allocated.
                CheckLength(ms, arrayLen);
                byte[] byteArray = new byte[arrayLen];

                // The MemoryStream shares byteArray, so filling the array on the next line is what
                // the serializer then reads.
                using (MemoryStream mem = new MemoryStream(byteArray))
                {

                    ms.Read(byteArray, 0, arrayLen);

                    XmlSerializer xs = (XmlSerializer)formatter;
                    H myObj = (H)xs.Deserialize(mem);
                    // The assembly is loaded by simple name, because the version was removed when
                    // writing, so stored data binds to whichever version is present.
                    Assembly assem = Assembly.Load(myObj.a);
                    Type t = assem.GetType(myObj.t);

                    // read in obj data, deserialize into new object with previously determined type
                    ms.Read(lenArray, 0, lenArray.Length);
                    arrayLen = BitConverter.ToInt32(lenArray, 0);
                    // The second length is checked the same way before the payload buffer is
                    // sized.
                    CheckLength(ms, arrayLen);
                    byteArray = new byte[arrayLen];

                    ms.Read(byteArray, 0, byteArray.Length);

                    using (MemoryStream memForObjData = new MemoryStream(byteArray))
                    {
                        // A serializer is built for the loaded type; if GetType returned null,
                        // building it fails and the catch reports a
                        // TallalorSerializationException.
                        xs = new XmlSerializer(t);
                        return xs.Deserialize(memForObjData);
                    }

                }
            }
            catch (Exception e)
            {
                // Every failure, including a bad length or an unloadable type, is reported as
                // TallalorSerializationException, which Read maps to CorruptDataException.
                throw new TallalorSerializationException(e.Message);
            }
        }

        // serialize an object from a stream (delegated from the SerializeObject method)
        static internal void SerializeObject(Object formatter, Stream ms, Object obj)
        {
            // Writes the two length-prefixed blocks that DeSerializeObject expects, buffering each
            // block in baos so its length is known before the bytes are written.
            try
            {
                using (MemoryStream baos = new MemoryStream())
                {

                    XmlSerializer xs = (XmlSerializer)formatter;

                    // write out class info (assembly name and obj type)
                    H cInfo = new H();
                    Type objType = obj.GetType();
                    cInfo.t = objType.FullName;
                    string noVersionAssemblyName = objType.Assembly.FullName;
                    // next line is magic that gets rid of the version number of this assembly
                    int firstCommaIndex = noVersionAssemblyName.IndexOf(',');
                    cInfo.a = noVersionAssemblyName.Substring(0, firstCommaIndex);

                    xs.Serialize(baos, cInfo);
                    byte[] byteArray = baos.ToArray();

                    byte[] arrayLen = BitConverter.GetBytes(byteArray.Length);
                    ms.Write(arrayLen, 0, arrayLen.Length);
                    ms.Write(byteArray, 0, byteArray.Length);

                    // write out obj data
                    xs = new XmlSerializer(objType);
                    // Position and length are reset so baos holds only the object payload and not
                    // the header bytes written before it.
                    baos.Position = 0;
                    baos.SetLength(0);
                    xs.Serialize(baos, obj);
                    byteArray = baos.ToArray();
                    arrayLen = BitConverter.GetBytes(byteArray.Length);
                    ms.Write(arrayLen, 0, arrayLen.Length);
                    ms.Write(byteArray, 0, byteArray.Length);
                }
            }
            catch (Exception e)
            {
                // Every failure, including a type XmlSerializer cannot handle, is reported as
                // TallalorSerializationException, which Write turns into a message naming the
                // type.
                throw new TallalorSerializationException(e.Message);
            }
        }

        /// <summary>
        /// Supplies names for exception messages and for the debug file name. Unknown ids give an
        /// empty string.
        /// </summary>
        public static string StreamName(SecureStreamId streamId)
        {
            switch (streamId)
            {

                case SecureStreamId.Common:
                    return "Common";

                case SecureStreamId.Crypto:
                    return "Crypto";

                case SecureStreamId.Cal:
                    return "Cal";

                case SecureStreamId.InstrSpecific:
                    return "InstrSpecific";

                case SecureStreamId.Scratch1Pad:
                    return "Scratch1Pad";

                case SecureStreamId.Scratch2Pad:
                    return "Scratch2Pad";

                case SecureStreamId.CommonMirror:
                    return "CommonMirror";

                case SecureStreamId.CryptoMirror:
                    return "CryptoMirror";

                case SecureStreamId.CalMirror:
                    return "CalMirror";

                case SecureStreamId.InstrSpecificMirror:
                    return "InstrSpecificMirror";

                case SecureStreamId.ScratchPad1Mirror:
                    return "ScratchPad1Mirror";

                case SecureStreamId.ScratchPad2Mirror:
                    return "ScratchPad2Mirror";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Must receive Assembly.GetCallingAssembly() evaluated in the public member itself; inside
        /// this helper the call would report this assembly.
        /// </summary>
        private static void ValidateSelfAndCaller(Assembly callingAssembly)
        {
            ValidateSignature.ValidateAssembly(typeof(SecureStorage).Assembly, ValidateSignature.ValidationType.self);
            ValidateSignature.ValidateAssembly(callingAssembly, ValidateSignature.ValidationType.caller);
        }

        /// <summary>
        /// Defaults to the Crypto stream and the XML record format. It returns the same size value
        /// as the full overload.
        /// </summary>
        static public int Write()
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            // Calls the 1-parm version using the Crypto stream ID, without simple serialization
            return SecureStorage.Write(SecureStreamId.Crypto);
        }

        /// <summary>
        /// Defaults to the XML record format; Read must later be called with the same format
        /// choice.
        /// </summary>
        static public int Write(SecureStreamId streamId)
        {
            ValidateSelfAndCaller(Assembly.GetCallingAssembly());

            return SecureStorage.Write(streamId, false);
        }

        /// <summary>
        /// Serializes every staged object of the stream and returns the compressed size. A negative
        /// result means the data did not fit even after pruning. The staging area is emptied in
        /// every case that returns, so objects must be added or read again before the next Write.
        /// </summary>
        static public int Write(SecureStreamId streamId, bool doSimpleSerialization)
        {
            // see comments in Read as to why we use the Add method
            // and not the collection directly
            // the comment is the same for the Write since we
            // need to serialize these objects

            if (streamId == SecureStreamId.Common)
            {
                // Rejected before the lock is taken, so writing Common never blocks.
                throw new InvalidOperationException("Common SecureStream is read only.");
            }

            TallalorCryptoStream stream = null;
            try
            {
                ProcessLock.WaitOne();
                ValidateSelfAndCaller(Assembly.GetCallingAssembly());

                ArrayList ao;
                Object formatter = SecureStorage.GetFormatter();

                // see if serialization debugging is set and then do
                // a clear serialization (no compression) along with the normal serialization
                bool bSerializerDebugging = false;
                // Any ObjectDisposedException or SecurityException while reading the registry
                // leaves debugging off instead of failing the write.
                try
                {
                    // for debugging, you can turn this on by creating HKLM/SOFTWARE/Agilent/serializerdebugging
                    // and set it to 1 (it is a dWORD)
                    RegistryKey softKey = Registry.LocalMachine.OpenSubKey("Software");
                    if (softKey != null)
                    {
                        RegistryKey agilentKey = softKey.OpenSubKey("Agilent", false);
                        if (agilentKey != null)
                        {
                            foreach (string name in agilentKey.GetValueNames())
                            {
                                if (String.Compare(name.Trim(), "serializerdebugging", true) == 0
                                    && (int)agilentKey.GetValue("serializerdebugging") == 1)
                                {
                                    bSerializerDebugging = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SecurityException)
                {
                }

                // The clear-text dump is written in addition to the real write, for every stream
                // except Cal, and Hashtable objects are left out of it.
                if (bSerializerDebugging && streamId != SecureStreamId.Cal)
                {
                    // the nonpersisted objects will be stored in C:\temp directory
                    Object obfo = SecureStorage.GetClearFormatter();

                    string nonpersistedfilename = m_path + StreamName(streamId) + "EmulClearText.xml";
                    // FileMode.Append means every debug Write adds another copy of the records to
                    // the same file.
                    FileStream obfs = new FileStream(nonpersistedfilename, FileMode.Append);
                    if (((ListDictionary)objDict.GetValue((int)streamId)).Count > 0)
                    {
                        foreach (DictionaryEntry d in ((ListDictionary)objDict.GetValue((int)streamId)))
                        {
                            ao = (ArrayList)d.Value;
                            try
                            {
                                for (int j = 0; j < ao.Count; ++j)
                                {
                                    if (!(ao[j] is Hashtable))
                                    {
                                        SecureStorage.ClearSerializeObject(obfo, obfs, ao[j]);
                                    }
                                }
                            }
                            catch (TallalorSerializationException e)
                            {
                                throw new TallalorSerializationException("Object(s) of type: " + d.Key.ToString() + " must be serializable to be persisted to SecureStorage; " + e.Message);
                            }
                        }
                    }
                    obfs.Close();
                }

                stream = new TallalorCryptoStream(streamId);
                ValidateSignature.ValidateAssembly(stream.GetType().Assembly, ValidateSignature.ValidationType.callee);
                // The format flag is set on the stream before any object is serialized, so the
                // whole stream uses one format.
                stream.SimpleSerialization = doSimpleSerialization;

                // compute the stream length
                int compressedSize = stream.Size;

                // do the actual serialization
                if (((ListDictionary)objDict.GetValue((int)streamId)).Count > 0)
                {
                    try
                    {
                        // Tracks the lowest priority found in the current pruning pass; it is
                        // reset before each search.
                        int previousPriority = int.MaxValue;

                        // Each pass serializes everything still staged and then asks the stream
                        // whether the compressed result fits.
                        do
                        {
                            // foreach type of object on our list
                            foreach (DictionaryEntry d in ((ListDictionary)objDict.GetValue((int)streamId)))
                            {
                                ao = (ArrayList)d.Value;

                                // iterate through all objects of this type
                                try
                                {
                                    for (int j = 0; j < ao.Count; ++j)
                                    {
                                        SecureStorage.SerializeObject(formatter, stream, ao[j], doSimpleSerialization);
                                    }
                                }
                                catch (TallalorSerializationException e)
                                {
                                    // Setting stream to null keeps the finally block from calling
                                    // Close on a stream left half written.
                                    stream = null;
                                    throw new TallalorSerializationException("Object(s) of type: " + d.Key.ToString() + " must be serializable to be persisted to SecureStorage; " + e.Message);
                                }
                            }

                            // attempt to close the stream with no data to compress
                            // this ensures all atoms of data are compressed
                            compressedSize = stream.TryCompressionFit();
                            if (compressedSize >= 0)
                            {
                                // fits, now the caller can close the stream
                                break;
                            }

                            // else does not fit: TryCompressionFit has dropped what was buffered,
                            // the stored copies stay as they are, and the dictionary will traverse
                            // through all types of objects
                            // Each pass removes exactly one object: the lowest Priority across all
                            // types. On a tie the first one found is removed. Then everything is
                            // serialized again.
                            previousPriority = int.MaxValue;

                            // we determine which type of object we should delete based on priority;
                            // this is determined by the class implementing the IPersistedObject interface
                            // note, at this exception impacting point, other exceptions may be thrown, the caller
                            // may want to handle these new exceptions

                            int indexToDelete = -1;
                            string typeToDelete = "";

                            // iterate through all types of objects
                            foreach (DictionaryEntry d in ((ListDictionary)objDict.GetValue((int)streamId)))
                            {
                                ao = (ArrayList)d.Value;
                                // Within one type, the strict comparison keeps the first minimum:
                                // priorities [5, 2, 2] give index 1.
                                int priorityBound = int.MaxValue;
                                int instanceIndexCandidate = -1;

                                // iterate through all objects of this type
                                for (int j = 0; j < ao.Count; ++j)
                                {
                                    // Objects that are not IPersistedObject have no Priority, so
                                    // they cannot be pruned; a type made only of such objects
                                    // keeps priorityBound at int.MaxValue and is never chosen.
                                    if (!(ao[j] is IPersistedObject))
                                    {
                                        // skip this non-IPersistedObject type for determination
                                        continue;
                                    }

                                    IPersistedObject persistedObject = (IPersistedObject)ao[j];
                                    if (priorityBound > persistedObject.Priority)
                                    {
                                        priorityBound = persistedObject.Priority;
                                        instanceIndexCandidate = j;
                                    }
                                }

                                if (priorityBound < previousPriority)
                                {
                                    previousPriority = priorityBound;
                                    indexToDelete = instanceIndexCandidate;
                                    typeToDelete = (string)d.Key.ToString();
                                }
                            }

                            // If no staged object is an IPersistedObject, nothing is removed,
                            // previousPriority stays int.MaxValue, and the loop ends with a
                            // negative compressedSize, writing nothing.
                            if (previousPriority < int.MaxValue)
                            {
                                // it's a typed list, now remove item
                                RetrieveFromDictionary(((ListDictionary)objDict.GetValue((int)streamId)), typeToDelete).RemoveAt(indexToDelete);
                            }

                        }
                        while ((compressedSize < 0) && (previousPriority < int.MaxValue));
                    }
                    catch (ArgumentException e)
                    {
                        // common area values will be invalidated
                        InvalidateCommonAreaValues();
                        // Argument and IO failures during serialization or compression both become
                        // IOException naming the stream, after the cached common values are
                        // dropped.
                        throw new IOException("Error in attempt to compress/encrypt license data being written: " + SecureStorage.StreamName(streamId) + "; details: " + e.Message);
                    }
                    catch (IOException e)
                    {
                        // common area values will be invalidated
                        InvalidateCommonAreaValues();
                        throw new IOException("Error in attempt to compress/encrypt license data being written: " + SecureStorage.StreamName(streamId) + "; details: " + e.Message);
                    }
                }
                else
                {
                    try
                    {
                        // With nothing staged, the stored stream is cleared rather than left
                        // unchanged.
                        stream.Clear();
                    }
                    catch (IOException e)
                    {
                        // common area values will be invalidated
                        InvalidateCommonAreaValues();
                        stream = null;
                        throw new IOException("Error in attempt to clear license data: " + SecureStorage.StreamName(streamId) + "; details: " + e.Message);
                    }
                }

                if (compressedSize >= 0)
                {
                    // it fits, so write out what we've got
                    try
                    {
                        // After Close succeeds, stream is set to null so the finally block does
                        // not close it a second time.
                        stream.Close();
                        stream = null;  // this is used as a write sentinel
                    }
                    catch (ArgumentException e)
                    {
                        InvalidateCommonAreaValues();
                        throw new IOException("Error in attempt to write to license data: " + SecureStorage.StreamName(streamId) + "; details: " + e.Message);
                    }
                    catch (IOException e)
                    {
                        InvalidateCommonAreaValues();
                        throw new IOException("Error in attempt to write to license data: " + SecureStorage.StreamName(streamId) + "; details: " + e.Message);
                    }
                }

                ((ListDictionary)objDict.GetValue((int)streamId)).Clear();

                // A negative value tells the caller that nothing was committed and that all staged
                // objects have been discarded.
                return compressedSize;
            }
            finally
            {
                // The nested finally releases ProcessLock even when the final Close throws.
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                finally
                {
                    ProcessLock.ReleaseMutex();
                }
            }
        }
        #endregion

        #region private methods

        // returns the field (stringified)
        private static string FieldValue(FieldInfo info, object obj)
        {
            // Chooses the text form by the lower-cased type Name, such as "int32", "double",
            // "string" or "boolean"; fields of any other type throw.
            Type t = info.FieldType;
            Object o = info.GetValue(obj);

            string typeName = t.Name.ToLower();
            if (typeName == "int" || typeName == "int32")
            {
                return Convert.ToString((int)o);
            }
            if (typeName == "double")
            {
                // Convert.ToString uses the current culture, and SetFieldValue parses with it too,
                // so reading back under a different culture can change or reject the value.
                return Convert.ToString((double)o);
            }
            if (typeName == "string")
            {
                if (o == null)
                {
                    // A null string is written as the NULLSTRING marker, which SetFieldValue turns
                    // back into null; a real string equal to the marker also comes back as null.
                    return NULLSTRING;
                }
                return (string)o;
            }
            // Booleans are written as "0" or "1", matching SetFieldValue, which treats only "1" as
            // true.
            if (typeName == "boolean")
            {
                bool b = (bool)o;
                if (!b)
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }

            throw new InvalidOperationException("Cannot serialize object fields with type of " + t.FullName);
        }

        /// <summary>
        /// Writes UTF-16 bytes prefixed by their byte count, so "class" is written as the length 10
        /// followed by 10 bytes.
        /// </summary>
        private static void WriteString(String str, Stream stream)
        {
            UnicodeEncoding encoder = new UnicodeEncoding();
            byte[] value = encoder.GetBytes(str);
            byte[] lenArray = BitConverter.GetBytes(value.Length);
            stream.Write(lenArray, 0, lenArray.Length);
            stream.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Writes "class", the type's full name, the assembly's simple name, a name and value pair
        /// for each field, then "class" and the type name again. An unsupported field type raises
        /// InvalidOperationException, which Write does not wrap.
        /// </summary>
        private static void SimpleSerializeObject(Object obj, Stream stream)
        {
            Type objType = obj.GetType();
            string typeName = objType.FullName;
            string noVersionAssemblyName = objType.Assembly.FullName;
            // get rid of the version number of this assembly
            int firstCommaIndex = noVersionAssemblyName.IndexOf(',');
            noVersionAssemblyName = noVersionAssemblyName.Substring(0, firstCommaIndex);

            WriteString("class", stream);
            WriteString(typeName, stream);
            WriteString(noVersionAssemblyName, stream);
            // Public and non-public instance fields of the runtime type are written in the order
            // reflection returns them, each through FieldValue.
            FieldInfo[] fIArray = objType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            foreach (FieldInfo info in fIArray)
            {
                WriteString(info.Name, stream);
                WriteString(FieldValue(info, obj), stream);
            }
            WriteString("class", stream);
            WriteString(typeName, stream);
        }

        // verifies that a length read from the stream fits in the data remaining in it
        private static void CheckLength(Stream stream, int len)
        {
            // For example, at position 10 of a 20-byte stream 10 bytes remain, so a length of 12
            // throws.
            if (len < 0 || len > stream.Length - stream.Position)
            {
                throw new InvalidOperationException("Invalid Serialization Stream, length " + len + " exceeds remaining data");
            }
        }

        /// <summary>
        /// Reverses WriteString: reads a 4-byte byte count, checks it against the bytes left, then
        /// decodes that many bytes as UTF-16.
        /// </summary>
        private static string ReadString(Stream stream)
        {
            byte[] lenArray = new byte[4];
            stream.Read(lenArray, 0, lenArray.Length);
            int len = BitConverter.ToInt32(lenArray, 0);
            CheckLength(stream, len);
            byte[] byteArray = new byte[len];
            stream.Read(byteArray, 0, byteArray.Length);
            UnicodeEncoding encoder = new UnicodeEncoding();
            return encoder.GetString(byteArray, 0, byteArray.Length);
        }

        /// <summary>
        /// Unknown field names are skipped, so a record naming a field the type no longer has still
        /// loads, and fields missing from the record keep the values set by the constructor.
        /// </summary>
        private static void SetFieldValue(Object obj, String identifier, String value)
        {
            FieldInfo fInfo = obj.GetType().GetField(identifier, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fInfo == null)
            {
                return;
            }
            Type infoType = fInfo.FieldType;
            string typeName = infoType.Name.ToLower();
            if (typeName == "int" || typeName == "int32")
            {
                int i = Convert.ToInt32(value);
                fInfo.SetValue(obj, i);
                return;
            }
            if (typeName == "double")
            {
                double d = Convert.ToDouble(value);
                fInfo.SetValue(obj, d);
                return;
            }
            if (typeName == "string")
            {
                if (value == NULLSTRING)
                {
                    value = null;
                }
                fInfo.SetValue(obj, value);
                return;
            }
            if (typeName == "boolean")
            {
                // Only the exact text "1" gives true; any other text gives false.
                bool b = (value == "1") ? true : false;
                fInfo.SetValue(obj, b);
                return;
            }

            throw new InvalidOperationException("Failed deserializing type " + infoType.FullName);
        }

        /// <summary>
        /// Creates the object through Activator.CreateInstance, so the stored type needs a public
        /// parameterless constructor, then applies name and value pairs until the closing "class"
        /// marker.
        /// </summary>
        private static Object SimpleDeserializeObject(Stream stream)
        {
            string strFromStream = ReadString(stream);
            if (strFromStream != "class")
            {
                throw new InvalidOperationException("Invalid Serialization Stream, expected value \"class\", got " + strFromStream);
            }
            string typeName = ReadString(stream);
            String assemblyName = ReadString(stream);
            // Loads the assembly by the simple name written at serialization time.
            Assembly assem = Assembly.Load(assemblyName);
            Type newType = assem.GetType(typeName);
            object retObj = Activator.CreateInstance(newType);
            while (true)
            {
                String identifier = ReadString(stream);
                if (identifier == "class")
                {
                    break;
                }
                string value = ReadString(stream);
                SetFieldValue(retObj, identifier, value);
            }
            // The closing type name is read and discarded so that the stream is positioned at the
            // next record.
            ReadString(stream);
            return retObj;
        }

        /// <summary>
        /// Returns the same formatter as GetFormatter, so the clear records use the same XML header
        /// format as the stored ones.
        /// </summary>
        private static Object GetClearFormatter()
        {
            // no compression
            return SecureStorage.GetFormatter();
        }

        private static Object GetFormatter()
        {
            // Builds a serializer for H only, used for each record's header; each object payload
            // gets its own serializer.
            return new XmlSerializer(typeof(H));
        }

        // deserialize an object from a memory stream using the clear text formatter
        private static object ClearDeSerializeObject(Object formatter, MemoryStream ms)
        {
            // Always uses the XML record format, regardless of the stream's simple-serialization
            // setting.
            return DeSerializeObject(formatter, ms, false);
        }
        /// <summary>
        /// Picks the record format; it must match the flag the data was written with.
        /// </summary>
        private static object DeSerializeObject(Object formatter, Stream ms, bool doSimpleSerialization)
        {
            if (doSimpleSerialization)
            {
                return SimpleDeserializeObject(ms);
            }
            else
            {
                return DeSerializeObject(formatter, ms);
            }
        }

        /// <summary>
        /// Picks the record format; the flag must match the one Read will later be given.
        /// </summary>
        private static void SerializeObject(Object formatter, Stream ms, Object obj, bool doSimpleSerialization)
        {
            if (doSimpleSerialization)
            {
                SimpleSerializeObject(obj, ms);
            }
            else
            {
                SerializeObject(formatter, ms, obj);
            }
        }

        // serialize an object to a memory stream using the clear text formatter
        private static void ClearSerializeObject(Object formatter, Stream stream, Object obj)
        {
            // Always writes the XML record format, which Add(byte[]) and ClearDeSerializeObject
            // expect.
            SerializeObject(formatter, stream, obj, false);
        }
        #endregion
    }
}
