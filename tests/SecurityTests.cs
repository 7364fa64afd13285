/*
 * Tests secure storage, where objects are added to named streams, serialized, written to flash and
 * read back. Flash is redirected through CDF_FLASH_DIR to a temporary directory for each test, and
 * the streams used are cleared first so that cached objects from earlier tests do not carry over.
 * The tests cover write and read in both serializations, repair between a primary copy and its
 * mirror, refused writes, dropping the lowest priority when a stream is full, the common area that
 * supplies model and serial numbers, secure erase, and a second file backend chosen by a registry
 * value. Registry values are changed and restored, which is why these tests run in a collection
 * with parallelization turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Agilent.Cdf.Api.Security;
using Microsoft.Win32;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    /// <summary>Tests that change process-wide registry values or the flash run alone, after the others.</summary>
    [CollectionDefinition("Registry and flash", DisableParallelization = true)]
    public class RegistryAndFlashCollection
    {
    }

    /// <summary>A licence-like object kept in secure storage.</summary>
    public class StoredLicence : IPersistedObject
    {
        public string Name;
        public int Level;
        public bool Enabled;

        public StoredLicence() { }
        /// <summary>
        /// Enabled is set true here, which is why every read-back name ends in "/True".
        /// </summary>
        public StoredLicence(string name, int level) { Name = name; Level = level; Enabled = true; }

        /// <summary>
        /// When a write does not fit, the object with the lowest Level is dropped first, as
        /// AWriteThatDoesNotFitDropsTheLowestPriority shows.
        /// </summary>
        public int Priority { get { return Level; } }
    }

    [Collection("Registry and flash")]
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// Each instance, and so each test, gets its own flash directory.
        /// </summary>
        readonly string m_flashDir = Path.Combine(Path.GetTempPath(), "cdf-flash-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the variable's
        /// value before the constructor overwrites it.
        /// </summary>
        readonly string m_previousFlashDir = Environment.GetEnvironmentVariable("CDF_FLASH_DIR");

        public SecurityTests()
        {
            Environment.SetEnvironmentVariable("CDF_FLASH_DIR", m_flashDir);
            // Clear drops the cached objects of these streams, so nothing added by an earlier test
            // is written or retrieved again.
            foreach (SecureStreamId id in new[] { SecureStreamId.Crypto, SecureStreamId.InstrSpecific, SecureStreamId.Scratch1Pad })
                SecureStorage.Clear(id);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CDF_FLASH_DIR", m_previousFlashDir);
            if (Directory.Exists(m_flashDir))
                Directory.Delete(m_flashDir, true);
        }

        /// <summary>Sets a DWORD under HKLM\SOFTWARE\Agilent and returns the value it had.</summary>
        static int SetAgilentValue(string name, int value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Agilent", true))
            {
                // A missing value reads as 0, so restoring it afterwards writes 0 and does not
                // remove the value.
                int previous = (int)key.GetValue(name, 0);
                key.SetValue(name, value, RegistryValueKind.DWord);
                return previous;
            }
        }

        /// <summary>Reads the stored bytes of one copy of a stream through the flash driver.</summary>
        static byte[] FlashCopy(SecureStreamId id)
        {
            StandardSecureStorageStream stream = new StandardSecureStorageStream();
            // Init reports whether the stream could be opened; a failure stops the test here.
            Assert.True(stream.Init(id));
            try
            {
                // The buffer is sized to the stream's length and filled with a single Read.
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return data;
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Writes raw bytes through the flash driver, bypassing SecureStorage, so tests can plant
        /// damaged copies.
        /// </summary>
        static void WriteFlashCopy(SecureStreamId id, byte[] data)
        {
            StandardSecureStorageStream stream = new StandardSecureStorageStream();
            Assert.True(stream.Init(id));
            stream.Write(data, 0, data.Length);
            stream.Close();
        }

        /// <summary>A copy of stored data whose last cipher block is zeroed, as a flash fault would leave it.</summary>
        static byte[] Corrupted(byte[] stored)
        {
            byte[] corrupt = (byte[])stored.Clone();
            // Zeroes the final 16 bytes, one AES block. For 48 stored bytes, bytes 32 to 47 become
            // 0. The input must be at least 16 bytes long.
            for (int i = corrupt.Length - 16; i < corrupt.Length; i++)
                corrupt[i] = 0;
            return corrupt;
        }

        static List<string> Names(ArrayList licences)
        {
            List<string> names = new List<string>();
            // Every entry must be a StoredLicence; the foreach cast throws for any other type.
            foreach (StoredLicence licence in licences)
                names.Add(licence.Name + "/" + licence.Level + "/" + licence.Enabled);
            return names;
        }

        [Fact]
        public void ObjectsSurviveWriteAndRereadInBothSerializations()
        {
            // With no stream named, the object goes to the same stream that Crypto reads, since
            // the retrieve below returns it with the Crypto object.
            SecureStorage.Add(new StoredLicence("Option 010", 5));
            SecureStorage.Add(new StoredLicence("Option 020", 7), SecureStreamId.Crypto);
            // Write returns the room left in the stream, and a negative value when the write is
            // refused.
            Assert.True(SecureStorage.Write() >= 0);
            SecureStorage.Add(new StoredLicence("Network", 1), SecureStreamId.Scratch1Pad);
            // The true argument selects the simple serialization, which must also be passed when
            // reading the stream back.
            Assert.True(SecureStorage.Write(SecureStreamId.Scratch1Pad, true) >= 0);

            // A restart drops the cache; every stream is read from the flash again, twice.
            SecureStorage.Clear(SecureStreamId.Crypto);
            SecureStorage.Read();
            SecureStorage.Read();
            Assert.Equal(new[] { "Option 010/5/True", "Option 020/7/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence))));
            // Reading twice does not duplicate the objects (two come back, not four). Retrieve
            // takes them out, so a second call finds none and throws.
            Assert.Throws<MemberAccessException>(() => SecureStorage.Retrieve(typeof(StoredLicence)));
            SecureStorage.Read(SecureStreamId.Scratch1Pad, true);
            Assert.Equal(new[] { "Network/1/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence), SecureStreamId.Scratch1Pad)));

            // The simple serialization is stored in clear text, the default one is not.
            Assert.Contains("Network", Encoding.Unicode.GetString(FlashCopy(SecureStreamId.Scratch1Pad)));
            Assert.DoesNotContain("Option 010", Encoding.UTF8.GetString(FlashCopy(SecureStreamId.Crypto)));

            // What RetrieveSerializedObject hands out, Add(byte[]) takes back.
            SecureStorage.Read();
            byte[] serialized = SecureStorage.RetrieveSerializedObject(typeof(StoredLicence));
            // Both objects come back from the serialized bytes, in their original order.
            SecureStorage.Add(serialized);
            Assert.Equal(new[] { "Option 010/5/True", "Option 020/7/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence))));
        }

        [Fact]
        public void ReadRestoresACorruptPrimaryCopyFromTheBackup()
        {
            SecureStorage.Add(new StoredLicence("Option 010", 5));
            // Write stores the Crypto stream and its mirror; the check below shows both copies are
            // identical.
            SecureStorage.Write();
            byte[] stored = FlashCopy(SecureStreamId.Crypto);
            Assert.Equal(stored, FlashCopy(SecureStreamId.CryptoMirror));

            byte[] corrupt = Corrupted(stored);
            WriteFlashCopy(SecureStreamId.Crypto, corrupt);

            // Read falls back to the mirror and writes it over the damaged primary copy, restoring
            // the original bytes.
            SecureStorage.Read();
            Assert.Equal(new[] { "Option 010/5/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence))));
            Assert.Equal(stored, FlashCopy(SecureStreamId.Crypto));

            // With both copies corrupt the data is gone and Read says so.
            WriteFlashCopy(SecureStreamId.Crypto, corrupt);
            WriteFlashCopy(SecureStreamId.CryptoMirror, corrupt);
            // With both copies damaged, Read keeps nothing in the cache, so Retrieve throws.
            SecureStorage.Read();
            Assert.Throws<MemberAccessException>(() => SecureStorage.Retrieve(typeof(StoredLicence)));
        }

        [Fact]
        public void ReadRepairsACorruptBackupCopy()
        {
            SecureStorage.Add(new StoredLicence("Option 010", 5));
            SecureStorage.Write();
            byte[] stored = FlashCopy(SecureStreamId.Crypto);
            WriteFlashCopy(SecureStreamId.CryptoMirror, Corrupted(stored));

            // Read copies the good primary over the damaged mirror, so both copies end up equal to
            // what was written.
            SecureStorage.Read();

            Assert.Equal(new[] { "Option 010/5/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence))));
            Assert.Equal(stored, FlashCopy(SecureStreamId.Crypto));
            Assert.Equal(stored, FlashCopy(SecureStreamId.CryptoMirror));
        }

        [Fact]
        public void AWriteThatCannotFitLeavesWhatWasStored()
        {
            SecureStorage.Add(new StoredLicence("Cal", 2), SecureStreamId.InstrSpecific);
            Assert.True(SecureStorage.Write(SecureStreamId.InstrSpecific) >= 0);

            // A plain string is never dropped to make room, so this write is refused.
            SecureStorage.Add((object)new string('x', 1000), SecureStreamId.InstrSpecific);
            // The refused write leaves both flash copies as they were, shown by the re-read and by
            // the primary and mirror still matching.
            Assert.True(SecureStorage.Write(SecureStreamId.InstrSpecific) < 0);

            SecureStorage.Read(SecureStreamId.InstrSpecific);
            Assert.Equal(new[] { "Cal/2/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence), SecureStreamId.InstrSpecific)));
            Assert.Equal(FlashCopy(SecureStreamId.InstrSpecific), FlashCopy(SecureStreamId.InstrSpecificMirror));
        }

        [Fact]
        public void AWriteThatDoesNotFitDropsTheLowestPriority()
        {
            // Each name is about 3000 characters long. All three objects do not fit in one stream,
            // but the two with higher priority do.
            string big = new string('x', 3000);
            SecureStorage.Add(new StoredLicence(big + "B", 2));
            SecureStorage.Add(new StoredLicence(big + "A", 1));
            SecureStorage.Add(new StoredLicence(big + "C", 3));

            // Dropping A (priority 1) lets B and C fit. The return value is the space left: if
            // 6500 bytes are stored, 7160 - 6500 = 660.
            int room = SecureStorage.Write();

            Assert.InRange(room, 0, 7160);
            Assert.Equal(7160 - FlashCopy(SecureStreamId.Crypto).Length, room);
            SecureStorage.Read();
            // The objects that are kept stay in the order they were added.
            Assert.Equal(new[] { big + "B/2/True", big + "C/3/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence))));

            // The Common area cannot be written through Write.
            Assert.Throws<InvalidOperationException>(() => SecureStorage.Write(SecureStreamId.Common));
        }

        [Fact]
        public void ModelAndSerialNumberComeFromTheCommonAreaOrTheEmulator()
        {
            // With the emulator switch off, model and serial come from the common area, which is
            // still empty here and reads as "0".
            int wasEmulator = SetAgilentValue("IsEmulator", 0);
            try
            {
                SecureStorage.ReadCommonArea();
                Assert.Equal("0", SecureStorage.ModelNumber);
                Assert.Equal("0", SecureStorage.SerialNumber);

                // The manufacturing tool writes the Common area, encrypted with the Crypto key.
                StandardSecureStorageStream keys = new StandardSecureStorageStream();
                // Opening the Crypto stream gives access to the key and IV that the common area is
                // encrypted with.
                keys.Init(SecureStreamId.Crypto);
                // Two NUL-terminated fields, model then serial, in the layout that ReadCommonArea
                // splits back apart.
                byte[] plain = Encoding.ASCII.GetBytes("N9918A\0MY12345678\0");
                byte[] cipher;
                using (RijndaelManaged aes = new RijndaelManaged())
                    cipher = aes.CreateEncryptor(keys.CryptoKey, keys.CryptoIV).TransformFinalBlock(plain, 0, plain.Length);
                keys.Close();
                WriteFlashCopy(SecureStreamId.Common, cipher);

                SecureStorage.ReadCommonArea();
                Assert.Equal("N9918A", SecureStorage.ModelNumber);
                Assert.Equal("MY12345678", SecureStorage.SerialNumber);
                // A value the plain text does not contain reads as "0".
                Assert.Equal("0", SecureStorage.CommonAreaValue(SecureStorage.CommonAreaValueNames.cpuID));

                SetAgilentValue("IsEmulator", 1);
                // The emulator switch takes effect without another ReadCommonArea, and fixed
                // values are returned in place of the stored ones.
                Assert.Equal("NEXTGEN", SecureStorage.ModelNumber);
                Assert.Equal("US12345678", SecureStorage.SerialNumber);
            }
            finally
            {
                SetAgilentValue("IsEmulator", wasEmulator);
                // Reading again under the restored switch leaves the model and serial as later
                // tests expect them.
                SecureStorage.ReadCommonArea();
            }
        }

        [Fact]
        public void EraseFlashErasesTheFlashAndReportsItsPhases()
        {
            SecureStorage.Add(new StoredLicence("Option 010", 5));
            SecureStorage.Write();
            List<SecureErasePhase> phases = new List<SecureErasePhase>();
            double last = -1;

            // The callback checks that no error is reported and that the percentage never goes
            // down.
            SecureErase.EraseFlash(delegate(double percent, SecureErasePhase phase, SecureEraseError error)
            {
                Assert.Equal(SecureEraseError.None, error);
                Assert.True(percent >= last);
                last = percent;
                // A phase is recorded only when it differs from the last one, so repeated progress
                // calls for one phase add a single entry.
                if (phases.Count == 0 || phases[phases.Count - 1] != phase)
                    phases.Add(phase);
            });

            Assert.Equal(new[] { SecureErasePhase.Overwriting, SecureErasePhase.Erasing, SecureErasePhase.Verifying, SecureErasePhase.Complete }, phases.ToArray());
            Assert.Equal(100.0, last);
            Assert.Empty(FlashCopy(SecureStreamId.Crypto));
            // Every byte of the backing file is zero after the erase.
            foreach (byte b in File.ReadAllBytes(Path.Combine(m_flashDir, "securestorage.bin")))
                Assert.Equal(0, b);
            SecureStorage.Read();
            Assert.Throws<MemberAccessException>(() => SecureStorage.Retrieve(typeof(StoredLicence)));
        }

        /// <summary>
        /// Array.ForEach calls Clear through a delegate, so the immediate caller of Clear is not
        /// this assembly, and the check refuses it with SecurityException. The direct calls in the
        /// constructor are accepted.
        /// </summary>
        [Fact]
        public void ACallerThatFailsValidationIsRefused()
        {
            // The framework's own assembly (signed with another key) calls SecureStorage here.
            Assert.Throws<SecurityException>(() => Array.ForEach(new[] { SecureStreamId.Crypto }, SecureStorage.Clear));
        }

        [Fact]
        public void TheFieldFoxBackendStoresInItsOwnFiles()
        {
            // The path is taken before the switch is set; it is used for the size check and for
            // removing the files afterwards.
            string cryptoFile = FieldFox.FieldFoxSecureStream.DeveloperMachinePathForStreamID(SecureStreamId.Crypto);
            // With this registry value set to 1, SecureStorage stores its streams in separate
            // files, and the single securestorage.bin file is never created.
            int wasFieldFox = SetAgilentValue("IsFieldFox", 1);
            try
            {
                SecureStorage.Add(new StoredLicence("Option 010", 5));
                Assert.True(SecureStorage.Write() >= 0);
                SecureStorage.Add(new StoredLicence("Cal", 2), SecureStreamId.InstrSpecific);
                Assert.True(SecureStorage.Write(SecureStreamId.InstrSpecific, true) >= 0);

                SecureStorage.Read();
                SecureStorage.Read();
                Assert.Equal(new[] { "Option 010/5/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence))));
                SecureStorage.Read(SecureStreamId.InstrSpecific, true);
                Assert.Equal(new[] { "Cal/2/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence), SecureStreamId.InstrSpecific)));
                // The Crypto file has a fixed size of 7168 bytes, whatever it holds.
                Assert.Equal(7168, new FileInfo(cryptoFile).Length);
                Assert.False(File.Exists(Path.Combine(m_flashDir, "securestorage.bin")));

                SecureStorage.Add(new StoredLicence("Network", 1), SecureStreamId.Scratch1Pad);
                Assert.True(SecureStorage.Write(SecureStreamId.Scratch1Pad, true) >= 0);
                SecureStorage.Read(SecureStreamId.Scratch1Pad, true);
                Assert.Equal(new[] { "Network/1/True" }, Names(SecureStorage.Retrieve(typeof(StoredLicence), SecureStreamId.Scratch1Pad)));

                // The counter beside the data is read back, also after the closed stream is written again.
                FieldFox.FieldFoxSecureStream stream = new FieldFox.FieldFoxSecureStream();
                Assert.True(stream.Init(SecureStreamId.InstrSpecific));
                // Writing the counter 7 beside the data lets the check below read it back.
                stream.WriteMetaData(7);
                Assert.Equal(7, stream.ReadMetaData());
                stream.Close();
                stream.Write(new byte[] { 1 }, 0, 1);
                Assert.Equal(7, stream.ReadMetaData());
                stream.Close();
            }
            finally
            {
                SetAgilentValue("IsFieldFox", wasFieldFox);
                // Removing the directory deletes the files of every stream written in this test.
                string dir = Path.GetDirectoryName(cryptoFile);
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
