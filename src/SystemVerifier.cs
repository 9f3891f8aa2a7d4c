using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using MixCommon;
using MixFirmware.Properties;
using MixHardware;
using MixHardware.Xvu;

namespace MixFirmware
{
    /// <summary>
    /// Validates a chosen firmware file before upload and keeps its name and type for the upload
    /// step. The file is tried as an archive first; only in service mode is a non-archive file then
    /// tried as an S-record file.
    /// </summary>
    public class SystemVerifier
    {
        public enum FileTypeEnum
        {
            /// <summary>Unknown file extension.</summary>
            Unknown,
            /// <summary>Calboxv2 format archive.</summary>
            Zip,
            /// <summary>SREC formatted FPGA firmware file.</summary>
            SRecFw,
            /// <summary>SREC formatted FPGA bitstream file.</summary>
            SRecFpga,
            /// <summary>SREC formatted AMX firmware file.</summary>
            SRecAmx,
            /// <summary>SREC formatted XVU firmware file.</summary>
            SRecXvu
        };
        private IdaxPlatform Instr { get; set; }
        private bool ServiceMode { get; set; }
        public string FileName { get; private set; }
        public FileTypeEnum FileType { get; private set; }

        /// <summary>
        /// Create a new instance of the SystemVerifier class.
        /// </summary>
        /// <param name="instr">
        /// The IDAX instrument that is going to be programmed.
        /// </param>
        /// <param name="serviceMode">
        /// Wheter we are in service mode or not.
        /// </param>
        public SystemVerifier(IdaxPlatform instr, bool serviceMode)
        {
            Instr = instr;
            ServiceMode = serviceMode;
        }

        /// <summary>
        /// Checks that the selected file is ok and that the firmwware is appropriate to
        /// this IDAX.
        /// </summary>
        /// <param name="parent">This control is the parent control and will
        /// be used for showing dialogboxes.</param>
        /// <param name="fileName">The name of the file to be sent.</param>
        /// <returns>True if everything is ok and the upload may proceed,
        /// otherwise false.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000")]
        public bool CheckFile(XUserControl parent, string fileName)
        {
            bool ok = false;
            string errMessage = String.Empty;
            // Reset on every call so a rejected file never keeps the type found for an earlier
            // one.
            FileType = FileTypeEnum.Unknown;

            // Check if input file is a Calboxv2 archive.
            FirmwareFile fwFile = null;
            try
            {
                // A ZipException only means "not an archive" and is swallowed so the S-record
                // check below can run. Any other exception keeps its message for the throw further
                // down.
                fwFile = FirmwareFile.LoadZip(fileName);
                ok = fwFile != null;
                if (ok)
                    FileType = FileTypeEnum.Zip;
            }
            catch (IOException ex)
            {
                // File name field is probably empty and user has clicked Next button.
                errMessage = ex.Message;
            }
            catch (Ionic.Zip.ZipException)
            {
                // This is not a Calboxv2 archive so theoretically this could
                // be one some other archive format but since we don't support
                // any other archive types we just intercept the error and go
                // on. Eventually, if this is not process further and convert
                // to SREC-format, the ok variable will be false and the user
                // will be notified with the general "Could not validate.. "
                // message.
                errMessage = "File could not be validated.";
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;
            }

            // Outside service mode, a file that is not an archive always fails here.
            if (!ok && ServiceMode)
            {
                string extension = Path.GetExtension(fileName);
                ok = SRecordFile.IsValid(fileName);
                if (ok)
                {
                    // The extension match is case-sensitive: ".HEX" or ".Txt" fall to the default
                    // branch and fail validation.
                    switch (extension)
                    {
                        case ".hex":
                            // FW, FPGA or AMX?
                            var dlg = new FirmwareFileTypeForm(Path.GetFileNameWithoutExtension(fileName));
                            // The user picks the image kind. Cancelling returns false without
                            // throwing, the same result as declining a hardware prompt.
                            if (parent.ControlInvoke<DialogResult>(delegate { return dlg.ShowDialog(); })
                                != DialogResult.OK)
                                return false;

                            switch (dlg.GetSelected())
                            {
                                case FirmwareFileTypeForm.Selected.Amx:
                                    FileType = FileTypeEnum.SRecAmx;
                                    break;

                                // Vax and Crb both upload as an XVU image.
                                case FirmwareFileTypeForm.Selected.Vax:
                                case FirmwareFileTypeForm.Selected.Crb:
                                    FileType = FileTypeEnum.SRecXvu;
                                    break;
                            }
                            break;

                        case ".txt":
                            FileType = FileTypeEnum.SRecFw;
                            break;

                        case ".exo":
                            FileType = FileTypeEnum.SRecFpga;
                            break;

                        default:
                            ok = false;
                            break;
                    }
                }

                // Not OK?
                if (!ok)
                    errMessage = "File could not be validated.";
            }

            // Validation failure throws, while false means the user declined a dialog, so callers
            // must handle both outcomes.
            if (!ok)
                throw new Exception(errMessage);

            // Verify that the file is Ok with the existing hardware.
            if (!CheckHardware(parent, FileType, fwFile))
                return false;

            // Set only after both the file and hardware checks pass, so a rejected file leaves the
            // previous name in place.
            FileName = fileName;
            return true;
        }

        /// <summary>
        /// Check that the new configuration is appropriate for this hardware.
        /// </summary>
        /// <param name="parent">Parent form.</param>
        /// <param name="fileType">Determines what kind of file was selected.</param>
        /// <param name="fwFile">The reference to open FirmwareFile.</param>
        /// <returns>True if the update may proceed, otherwise false.</returns>
        bool CheckHardware(XUserControl parent, FileTypeEnum fileType, FirmwareFile fwFile)
        {
            // Only files that carry an XVU image are checked against the hardware: an SRecXvu
            // file, or an archive with a CrbStream. fwFile is null for every S-record file, so the
            // SRecXvu test must stay first. Every other file passes without contacting the
            // instrument.
            if (fileType != FileTypeEnum.SRecXvu && (fwFile == null || fwFile.CrbStream == null))
                // The selected firmware doesn't include an XVU assembly.
                return true;

            try
            {
                // Talks to the XVU. Which exception it throws decides which prompt the user sees
                // below.
                var config = Instr.Xvu.GetConfig();
                switch (config)
                {
                    case XvuConfig.Base:
                        // Everything is fine.
                        return true;

                    // Proceeds only on an explicit Yes. Button2 (No) is the default, so pressing
                    // Enter does not continue.
                    case XvuConfig.Base_Calbox_FromFactory:
                    {
                        var result = parent.ControlInvoke(delegate
                        {
                            return
                                MessageBox.Show(Resources.FirmwareCalboxDetected, Resources.FirmwareUpdater, MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
                        });
                        return result == DialogResult.Yes;
                    }

                    // Any configuration value not listed above also needs an explicit Yes.
                    default:
                    {
                        // The application doesn't know about the new configuration yet,
                        // ask for permission to update anyway.
                        var result = parent.ControlInvoke(delegate
                        {
                            return
                                MessageBox.Show(Resources.FirmwareXvuUnknownConfiguration, Resources.FirmwareUpdater, MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
                        });
                        return result == DialogResult.Yes;
                    }
                }
            }
            catch (McuVersionException)
            {
                // Failed to communicate with the XVU and it's probably still communicating with
                // a bad protocol version. This is probably an old Calbox with an XVU-Base
                // board where we need to update it to newer firmware.
                var result = parent.ControlInvoke(delegate
                {
                    return
                        MessageBox.Show(Resources.FirmwareXvuUnknown, Resources.FirmwareUpdater, MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                });
                return result == DialogResult.Yes;
            }
            catch (Exception)
            {
                // Failed to communicate with the XVU module. Either it's encrypted
                // or it's not fitted, or there's something wrong with the communication
                var result = DialogResult.No;
                // Service mode and normal mode get different texts, but in both No is the default
                // and only Yes lets the update proceed.
                if (ServiceMode)
                    result = parent.ControlInvoke(delegate
                    {
                        return
                            MessageBox.Show(Resources.FirmwareXvuNoReply, Resources.FirmwareUpdater, MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    });
                else
                    result = parent.ControlInvoke(delegate
                    {
                        return
                            MessageBox.Show(Resources.FirmwareHvuNotPresent, Resources.FirmwareUpdater, MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
                    });
                return result == DialogResult.Yes;
            }
        }
    }
}
