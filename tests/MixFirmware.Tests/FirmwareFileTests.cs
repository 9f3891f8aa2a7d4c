/*
 * Exercises the firmware package through fixture files: FirmwareReader's version lookup, the
 * FirmwareFile save and load round trip, the errors that refuse bad packages, S-record checksum
 * validation, and SystemVerifier's choice of file type. Each test builds its files in a directory
 * from Fixtures.NewDir.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MixCommon;
using MixHardware.Delta;
using Xunit;
using static MixFirmware.SystemVerifier;

namespace MixFirmware.Tests
{
    /// <summary>
    /// Reading, writing and checking firmware files.
    /// </summary>
    public class FirmwareFileTests
    {
        [Fact]
        public void ReaderGivesArchiveVersionsAndDefaultsToDeltaBin()
        {
            string archive = Fixtures.Archive(Fixtures.NewDir());
            IFirmwareFile file = new FirmwareReader().CheckVersion(archive);
            Assert.Equal("09.0000.1024", file.FpgaRev);
            Assert.Equal("00000000.1024", file.SysRev);

            // An empty path makes the reader fall back to delta.bin in the application base
            // directory. The copy is removed in finally so no other test finds it.
            string fallback = AppDomain.CurrentDomain.BaseDirectory + "delta.bin";
            File.Copy(archive, fallback, true);
            try
            {
                Assert.Equal("00000000.1024", new FirmwareReader().CheckVersion(String.Empty).SysRev);
            }
            finally
            {
                File.Delete(fallback);
            }
        }

        [Fact]
        public void SavedPackageLoadsWithRevisionsAndGaplessCalibrationEntries()
        {
            string dir = Fixtures.NewDir();
            string sys = Path.Combine(dir, "sys.txt");
            // Only a system image is given, so the loaded package has no FPGA revision.
            File.WriteAllText(sys, Fixtures.SRec("00000000.1024"));
            FirmwareFile file = new FirmwareFile { SysPath = sys, SysRev = "00000000.1024" };
            file.CalData.Add(Entry("<Calibration/>", false));
            // This entry has no CalStream. The loaded list holds two entries, named 0.xml and
            // 1.xml, so such entries are dropped and the rest are numbered without gaps.
            file.CalData.Add(new FirmwareFileCaldata { SerialMin = "1", SerialMax = "2" });
            file.CalData.Add(Entry("<Replaced/>", true));
            string path = Path.Combine(dir, "saved.bin");

            file.Save(path);
            FirmwareFile loaded = FirmwareFile.LoadZip(path);

            Assert.Equal("00000000.1024", loaded.SysRev);
            Assert.Null(loaded.FpgaRev);
            Assert.True(loaded.CoreUpdate);
            Assert.Equal(new[] { "0.xml", "1.xml" }, loaded.CalData.Select(cd => cd.FilePath));
            Assert.Equal(new[] { false, true }, loaded.CalData.Select(cd => cd.Overwrite));
            Assert.Equal("<Replaced/>", Encoding.UTF8.GetString(loaded.CalData[1].CalStream.ToArray()));

            // A loaded package saved again keeps its calibration entries.
            string again = Path.Combine(dir, "again.bin");
            // Saving the loaded package again shows that loaded entries carry their calibration
            // streams, not only their file names.
            loaded.Save(again);
            Assert.Equal("<Replaced/>", Encoding.UTF8.GetString(FirmwareFile.LoadZip(again).CalData[1].CalStream.ToArray()));
        }

        /// <summary>
        /// Builds an entry for serials 100 to 200 whose calibration XML is held in memory.
        /// </summary>
        static FirmwareFileCaldata Entry(string xml, bool overwrite)
        {
            return new FirmwareFileCaldata { SerialMin = "100", SerialMax = "200", Overwrite = overwrite, FileAlreadyExists = true,
                CalStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)) };
        }

        [Fact]
        public void PackagesAreRefused()
        {
            string dir = Fixtures.NewDir();
            string old = Path.Combine(dir, "old.bin");
            File.WriteAllText(old, "old archive");
            // Save refuses a package with nothing to index and leaves the existing file at the
            // path unchanged, as the next assertion shows.
            Assert.Equal("Index file is empty.", Assert.Throws<IOException>(() => new FirmwareFile().Save(old)).Message);
            Assert.Equal("old archive", File.ReadAllText(old));

            string newer = Path.Combine(dir, "newer.bin");
            Fixtures.Zip(newer, "index.xml", "<Firmware version=\"2\"><Update/></Firmware>");
            // An index whose version attribute is 2 is refused, while the package below with
            // version 1 gets past that check.
            Assert.Equal("Invalid version.", Assert.Throws<IOException>(() => FirmwareFile.LoadZip(newer)).Message);

            string bad = Path.Combine(dir, "bad.bin");
            // This record differs from the valid one in the next test only in its checksum, B5
            // instead of B4, so loading stops on the system file.
            Fixtures.Zip(bad, "index.xml", "<Firmware version=\"1\"><Update/></Firmware>", "idax.txt", "S10500001234B5\nS9030000FC\n");
            Assert.Equal("Checksum error occurred when reading system file.", Assert.Throws<IOException>(() => FirmwareFile.LoadZip(bad)).Message);
        }

        [Fact]
        public void SRecordsAreValidOnlyWhenWholeWithMatchingChecksums()
        {
            // An S1 checksum is the ones' complement of the byte sum. Here the bytes 05, 00, 00,
            // 12 and 34 sum to 4B, giving B4. For S9, 03 gives FC.
            Assert.True(SRecordFile.IsValid(Stream("S10500001234B4\nS9030000FC\n")));
            // The rest fail on a wrong checksum, on non-hex data bytes, and on a record with no
            // checksum byte and no closing S9 record.
            Assert.False(SRecordFile.IsValid(Stream("S10500001234B5\nS9030000FC\n")));
            Assert.False(SRecordFile.IsValid(Stream("S1050000ZZ34B4\nS9030000FC\n")));
            Assert.False(SRecordFile.IsValid(Stream("S10500001234")));
        }

        static Stream Stream(string text)
        {
            return new MemoryStream(Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void CheckFileTakesArchivesAndInServiceModeSRecordFilesByExtension()
        {
            string dir = Fixtures.NewDir();
            DeltaInstrument instr = new DeltaInstrument(Fixtures.Port(dir), null);
            string archive = Fixtures.Archive(dir);
            // Built with false, the verifier takes the archive but refuses the S-record file
            // below.
            SystemVerifier verifier = new SystemVerifier(instr, false);
            Assert.True(verifier.CheckFile(new XUserControl(), archive));
            Assert.Equal(FileTypeEnum.Zip, verifier.FileType);
            Assert.Equal(archive, verifier.FileName);

            string txt = Path.Combine(dir, "idax.txt"), exo = Path.Combine(dir, "system.exo"), upper = Path.Combine(dir, "IDAX.TXT");
            foreach (string file in new[] { txt, exo, upper })
                File.WriteAllText(file, Fixtures.SRec("00000000.1024"));
            // Outside service mode, a valid S-record file is still refused.
            Assert.Equal("File could not be validated.", Assert.Throws<Exception>(() => verifier.CheckFile(new XUserControl(), txt)).Message);

            SystemVerifier service = new SystemVerifier(instr, true);
            // In service mode the extension picks the type: .txt gives firmware and .exo gives
            // FPGA. The upper-case .TXT is refused and resets the type to Unknown, so the
            // extension match is case-sensitive.
            Assert.True(service.CheckFile(new XUserControl(), txt));
            Assert.Equal(FileTypeEnum.SRecFw, service.FileType);
            Assert.True(service.CheckFile(new XUserControl(), exo));
            Assert.Equal(FileTypeEnum.SRecFpga, service.FileType);
            Assert.Throws<Exception>(() => service.CheckFile(new XUserControl(), upper));
            Assert.Equal(FileTypeEnum.Unknown, service.FileType);
        }
    }
}
