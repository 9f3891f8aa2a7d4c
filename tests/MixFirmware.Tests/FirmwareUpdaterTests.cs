/*
 * Runs FirmwareUpdater directly on a fixture archive with test doubles. An Instrument subclass can
 * fail the backup, the restore or the AMX upload, and counts restore attempts. A Status returns
 * one preset answer to every message box and restarts the instrument when asked. A Console
 * collects the log lines. Assertions read those lines, the updater's version properties and the
 * calibration file found at the port path plus .xml.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using MixCommon;
using MixHardware;
using MixHardware.Delta;
using Xunit;
using static MixFirmware.SystemVerifier;

namespace MixFirmware.Tests
{
    /// <summary>
    /// The update's rules: backup answers, restore retries, failed uploads and calibration entries.
    /// </summary>
    public class FirmwareUpdaterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these fields start fresh every time.
        /// </summary>
        readonly List<string> lines = new List<string>();
        readonly Instrument instr;
        readonly Status status = new Status();
        readonly string dir = Fixtures.NewDir();

        public FirmwareUpdaterTests()
        {
            instr = new Instrument(Fixtures.Port(dir), new Console { Lines = lines });
            status.Instr = instr;
        }

        FirmwareUpdater Run(string archive)
        {
            FirmwareUpdater updater = new FirmwareUpdater(instr, status, false);
            updater.Run(FileTypeEnum.Zip, archive);
            return updater;
        }

        [Fact]
        public void FailedBackupAbortsBeforeAnyUploadOrGoesOnWithoutRestore()
        {
            string archive = Fixtures.Archive(dir);
            instr.FailBackup = true;
            status.Answer = DialogResult.Abort;
            // Answering Abort to the failed backup makes the update throw before any image is
            // written.
            Assert.Equal("Cancel.", Assert.Throws<Exception>(() => Run(archive)).Message);
            Assert.DoesNotContain(lines, line => line.Contains("written"));

            // Ignore carries on without a backup, so the images are written but nothing is
            // restored.
            status.Answer = DialogResult.Ignore;
            Run(archive);
            Assert.Contains(lines, line => line.Contains("Fw image written"));
            Assert.Equal(0, instr.Restores);
        }

        [Fact]
        public void RestoreThatKeepsFailingThrowsAfterThreeTries()
        {
            instr.FailRestore = true;
            Assert.Throws<IOException>(() => Run(Fixtures.Archive(dir)));
            // Each WriteFlash call counts one attempt, so the update gave up and let the
            // IOException through after its third attempt.
            Assert.Equal(3, instr.Restores);
        }

        [Fact]
        public void FailedAmxUploadLeavesItsVersionEmptyAndGoesOn()
        {
            instr.FailAmx = true;
            FirmwareUpdater updater = Run(Fixtures.Archive(dir));
            // A failed AMX upload leaves AmxVersion empty, yet the CRB upload still runs and
            // reports its version.
            Assert.Equal(String.Empty, updater.AmxVersion);
            Assert.Equal("CRB 1.7", updater.CrbVersion);
        }

        [Fact]
        public void OnlyTheFirstCalibrationEntryForThisInstrumentIsWritten()
        {
            // The file ends up holding only 2.xml. So 1.xml, named by the first three entries, is
            // never written, and the trailing merge entry leaves no trace. The fourth entry, with
            // an empty max, is the one taken for this instrument.
            string archive = Fixtures.Archive(dir,
                "<CalData><Serial min=\"100\" max=\"200\"/><Replace>1.xml</Replace><Idax206/></CalData>"
                + "<CalData><Serial min=\"300\" max=\"400\"/><Replace>1.xml</Replace></CalData>"
                + "<CalData><Serial min=\"0\" max=\"100\"/><Replace>1.xml</Replace></CalData>"
                + "<CalData><Serial min=\"100\" max=\"\"/><Replace>2.xml</Replace></CalData>"
                + Fixtures.MergeEntry,
                "1.xml", "<Calibration><N n=\"Wrong\"/></Calibration>", "2.xml", "<Calibration><N n=\"Replaced\"/></Calibration>");
            Run(archive);
            // Line breaks and double spaces are removed so the comparison ignores how the writer
            // indents.
            Assert.Equal("<Calibration><N n=\"Replaced\" /></Calibration>", File.ReadAllText(instr.Port + ".xml").Replace(Environment.NewLine, String.Empty).Replace("  ", String.Empty));
        }

        class Instrument : DeltaInstrument
        {
            public bool FailBackup, FailRestore, FailAmx;
            public int Restores;
            public string Port;

            public Instrument(string port, IConsole console) : base(port, console) { Port = port; }

            /// <summary>
            /// Failing ReadFlash is how these tests make the updater's backup fail.
            /// </summary>
            public override FlashData ReadFlash(bool calibration, bool settings)
            {
                if (FailBackup)
                    throw new IOException("backup failed");
                return base.ReadFlash(calibration, settings);
            }

            public override void WriteFlash(FlashData data)
            {
                // Counted before the possible throw, so failed attempts are tallied too.
                Restores++;
                if (FailRestore)
                    throw new IOException("restore failed");
                base.WriteFlash(data);
            }

            public override string AmxUpdate(Stream stream, BackgroundWorker worker)
            {
                if (FailAmx)
                    throw new IOException("AMX failed");
                return base.AmxUpdate(stream, worker);
            }
        }

        class Status : IUpdateStatus
        {
            /// <summary>
            /// Returned from every ShowMessage call, whatever the message or buttons.
            /// </summary>
            public DialogResult Answer;
            public IdaxPlatform Instr;

            public bool ShowCancelWarning { get; set; }

            /// <summary>
            /// BackgroundWorker.ReportProgress throws unless WorkerReportsProgress is true.
            /// </summary>
            public BackgroundWorker UpdateWorker { get; set; } = new BackgroundWorker { WorkerReportsProgress = true };

            public void SetStatus1(string text) { }

            public void SetStatus2(string text) { }

            public void ShowProgressBar() { }

            /// <summary>
            /// Restarts the instrument, waits for it and always reports success.
            /// </summary>
            public bool RestartMachine()
            {
                Instr.Restart();
                Instr.WaitForRestart();
                return true;
            }

            public DialogResult ShowMessage(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                return Answer;
            }
        }

        class Console : IConsole
        {
            public List<string> Lines;

            public void Log(string line) { Lines.Add(line); }

            /// <summary>
            /// Byte logging is dropped; only text lines are kept.
            /// </summary>
            public void Log(byte b) { }
        }
    }
}
