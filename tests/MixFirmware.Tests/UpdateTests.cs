/*
 * Starts the update the way a host does, through a firmware wizard's Show with a fixture port,
 * file and log. The tests then check the returned result, the calibration file written at the port
 * path plus .xml, and the collected log lines. The last test builds the Wizard directly around an
 * instrument whose Restart always throws IdaxNakException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MixCommon;
using MixHardware;
using MixHardware.Delta;
using Xunit;

namespace MixFirmware.Tests
{
    /// <summary>
    /// The firmware update as the host starts it, and its log lines.
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public void HostUpdateUploadsImagesMergesCalibrationAndLogs()
        {
            string dir = Fixtures.NewDir();
            string port = Fixtures.Port(dir);
            string archive = Fixtures.Archive(dir);
            List<string> lines = new List<string>();

            bool updated = Fixtures.Modal(() => new DeltaFirmwareWizard().Show(IntPtr.Zero, port, archive, false, Fixtures.Log(lines)));

            Assert.True(updated);
            // SerialNr keeps 150, Gain takes the archive's 2.5 and Added is appended. So the
            // archive's calibration was merged into the existing one, with missing values added.
            Assert.Equal("<Calibration><N n=\"System\"><V n=\"SerialNr\">150</V><V n=\"Gain\">2.5</V><V n=\"Added\">yes</V></N></Calibration>",
                File.ReadAllText(port + ".xml").Replace(Environment.NewLine, String.Empty).Replace("  ", String.Empty));
            // Only the presence of each line is checked, not their order.
            foreach (string expected in new[] { "flash backed up", "Fpga image written, 32 bytes, version 09.0000.1024",
                "Fw image written, 32 bytes, version 00000000.1024", "version AMX 3.2", "version CRB 1.7", "flash restored", "calibration written" })
                Assert.Contains(lines, line => line.Contains(expected));
        }

        [Fact]
        public void HostUpdateWithMissingArchiveClosesWithFalse()
        {
            string dir = Fixtures.NewDir();
            string port = Fixtures.Port(dir);
            List<string> lines = new List<string>();

            // With no archive at the path, Show returns false and no image is written.
            Assert.False(Fixtures.Modal(() => new IdaxFirmwareWizard().Show(IntPtr.Zero, port, Path.Combine(dir, "none.bin"), false, Fixtures.Log(lines))));
            Assert.DoesNotContain(lines, line => line.Contains("written"));
        }

        [Fact]
        public void ServiceModeHexFileUploadsTheChosenImage()
        {
            string dir = Fixtures.NewDir();
            string port = Fixtures.Port(dir);
            // The crb prefix of the name selects the CRB image, as FirmwareFileTypeForm's
            // preselection does in CommonTests.
            string hex = Path.Combine(dir, "crb_v2.hex");
            File.WriteAllText(hex, Fixtures.SRec("CRB 1.8"));
            List<string> lines = new List<string>();

            // The fourth argument is true here, and the .hex file is uploaded directly rather than
            // as an archive.
            Assert.True(Fixtures.Modal(() => new Cdax605FirmwareWizard().Show(IntPtr.Zero, port, hex, true, Fixtures.Log(lines))));
            Assert.Contains(lines, line => line.Contains("CRB image written, 32 bytes, version CRB 1.8"));
        }

        [Fact]
        public void RefusedRestartStillFinishesTheUpdate()
        {
            string dir = Fixtures.NewDir();
            NakInstrument instr = new NakInstrument(Fixtures.Port(dir));
            // Built with ShowSteps.Upload and the archive path, so the dialog starts at the update
            // without the browse step.
            Wizard wizard = new Wizard(instr, Fixtures.Archive(dir), false, null, Wizard.ShowSteps.Upload);

            Assert.Equal(System.Windows.Forms.DialogResult.OK, Fixtures.Modal(() => wizard.ShowDialog()));
            // A positive count shows a restart was tried and refused, yet the dialog still closed
            // with OK.
            Assert.True(instr.Naks > 0);
        }

        class NakInstrument : DeltaInstrument
        {
            public int Naks;

            public NakInstrument(string port) : base(port, null) { }

            public override void Restart()
            {
                Naks++;
                throw new IdaxNakException();
            }
        }
    }
}
