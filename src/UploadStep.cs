using System;
using System.ComponentModel;
using System.Windows.Forms;
using MixCommon;
using MixFirmware.Properties;
using MixHardware;

namespace MixFirmware
{
    /// <summary>
    /// A wizard step for uploading a new firmware archive to the instrument.
    /// </summary>
    public class UploadStep : WizardStep, IUpdateStatus
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Label labelStatus2;

        /// <summary>
        /// Gets and sets the FirmwareUpdater instance.
        /// </summary>
        FirmwareUpdater FirmwareUpdater { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelStatus2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // progressBar
            //
            this.progressBar.Location = new System.Drawing.Point(0, 214);
            this.progressBar.Maximum = 1000;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(300, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 0;
            this.progressBar.Visible = false;
            //
            // labelStatus
            //
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(10, 10);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(10);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(280, 90);
            this.labelStatus.TabIndex = 1;
            this.labelStatus.Text = "labelStatus";
            //
            // labelStatus2
            //
            this.labelStatus2.Location = new System.Drawing.Point(10, 110);
            this.labelStatus2.Margin = new System.Windows.Forms.Padding(10);
            this.labelStatus2.Name = "labelStatus2";
            this.labelStatus2.Size = new System.Drawing.Size(280, 91);
            this.labelStatus2.TabIndex = 2;
            this.labelStatus2.Text = "labelStatus2";
            //
            // UploadStep
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelStatus2);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.progressBar);
            this.Name = "UploadStep";
            this.Size = new System.Drawing.Size(300, 240);
            this.ResumeLayout(false);
        }

        public UploadStep()
        {
            InitializeComponent();

            // One worker per step instance, with its handlers wired once here.
            UpdateWorker = new BackgroundWorker();
            UpdateWorker.WorkerReportsProgress = true;
            UpdateWorker.RunWorkerCompleted += updater_RunWorkerCompleted;
            UpdateWorker.ProgressChanged += updater_ProgressChanged;
            UpdateWorker.DoWork += updater_DoWork;
            labelStatus.Text = String.Empty;
        }

        public override void EnterStep()
        {
            // A new FirmwareUpdater is created on every entry. RunWorkerAsync throws
            // InvalidOperationException if the worker is still busy, so the step must not be
            // entered again while an update runs.
            FirmwareUpdater = new FirmwareUpdater(Instr, this, ServiceMode);

            // Next and Back stay disabled from here on, so the user cannot leave the step while
            // the update runs.
            ButtonNext.Enabled = false;
            ButtonBack.Enabled = false;
            ShowCancelWarning = false;
            progressBar.Style = ProgressBarStyle.Marquee;

            UpdateWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Returning false keeps the wizard open. On true, Instr.CancelWait is called first, with
        /// the wait cursor shown while it blocks.
        /// </summary>
        public override bool Closing()
        {
            if (ShowCancelWarning)
            {
                // Really?
                DialogResult dr = MessageBox.Show("Firmware update has not finished yet. If you cancel now the state of the system may be unknown." + Environment.NewLine +
                    "Really cancel?", Resources.FirmwareUpdater, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (dr == DialogResult.No)
                    return false;
            }

            // Waiting for programmer to complete, set cursor
            Cursor = Cursors.WaitCursor;
            Instr.CancelWait();
            Cursor = Cursors.Default;
            return true;
        }

        /// <summary>
        /// Called when the back ground worker is activated.
        /// </summary>
        private void updater_DoWork(object sender, DoWorkEventArgs e)
        {
            // The inner catch reports any failure, and the outer finally clears the warning and
            // hides the bar on both success and failure.
            try
            {
                try
                {
                    // Runs on the worker thread, so every UI change from here goes through
                    // ControlInvoke.
                    FirmwareUpdater.Run(Wizard.SystemVerifier.FileType, Wizard.SystemVerifier.FileName);

                    // Write back name of new fpga version
                    string message = String.Format(Resources.FirmwareUpdateComplete, Instr.GetVersion());
                    if (!String.IsNullOrEmpty(FirmwareUpdater.AmxVersion))
                        message += Environment.NewLine + String.Format(Resources.FirmwareUpdateCompleteAmx, FirmwareUpdater.AmxVersion);
                    if (!String.IsNullOrEmpty(FirmwareUpdater.CrbVersion))
                        message += Environment.NewLine + String.Format(Resources.FirmwareUpdateCompleteCrb, FirmwareUpdater.CrbVersion);
                    SetStatus1(message);
                    ControlInvoke(new ControlInvokeDelegate<string>(delegate { return ButtonCancel.Text = Resources.Finish; }));
                    // Set only on success. Wizard.OnClosing turns this into DialogResult.OK.
                    Wizard.Finished = true;
                }
                catch (Exception ex)
                {
                    this.ControlInvoke(delegate { return MessageBox.Show(Resources.FirmwareUpdateFailed + Environment.NewLine + ex.Message,
                                                                          Resources.FirmwareUpdateFailed, MessageBoxButtons.OK,
                                                                          MessageBoxIcon.Error); });
                    // The error is also written to the labels, so it stays visible after the
                    // message box is dismissed.
                    SetStatus(Resources.FirmwareUpdateFailed, ex.Message);
                    ControlInvoke(new ControlInvokeDelegate<string>(delegate { return ButtonCancel.Text = Resources.Close; }));
                }
            }
            finally
            {
                ShowCancelWarning = false;
                ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return progressBar.Visible = false; }));
            }
        }

        /// <summary>
        /// Set both status log lines. Called from inside the programmer thread.
        /// </summary>
        /// <param name="text1">First status text or null.</param>
        /// <param name="text2">Second status text or null.</param>
        void SetStatus(string text1, string text2)
        {
            ControlInvoke(new ControlInvokeDelegate<string>(delegate { return labelStatus.Text = text1; }));
            ControlInvoke(new ControlInvokeDelegate<string>(delegate { return labelStatus2.Text = text2; }));
        }

        /// <summary>
        /// Set status log, first line. Called from inside programmer thread.
        /// </summary>
        /// <param name="text1">Status text to set.</param>
        public void SetStatus1(string text1)
        {
            ControlInvoke(new ControlInvokeDelegate<string>(delegate { return labelStatus.Text = text1; }));
            ControlInvoke(new ControlInvokeDelegate<string>(delegate { return labelStatus2.Text = String.Empty; }));
        }

        /// <summary>
        /// Set status log, second line. Called from inside programmer thread.
        /// </summary>
        /// <param name="text2">Status text to set.</param>
        public void SetStatus2(string text2)
        {
            ControlInvoke(new ControlInvokeDelegate<string>(delegate { return labelStatus2.Text = text2; }));
        }

        /// <summary>
        /// Shows the progress bar.
        /// </summary>
        public void ShowProgressBar()
        {
            ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return progressBar.Visible = true; }));
        }

        /// <summary>
        /// ProgressChanged event handler. Updates the progressbar.
        /// </summary>
        private void updater_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage goes straight into a bar whose Maximum is 1000, so reporters send
            // 0..1000, not 0..100. For example, 500 shows half full. A value above 1000 makes the
            // Value setter throw. At exactly 1000 the bar returns to Marquee.
            progressBar.Value = e.ProgressPercentage;
            if (progressBar.Value == progressBar.Maximum)
                progressBar.Style = ProgressBarStyle.Marquee;
            else
                progressBar.Style = ProgressBarStyle.Continuous;
        }

        /// <summary>
        /// RunWorkerCompleted event handler. Allows the user to close the wizard.
        /// </summary>
        void updater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancel is re-enabled whether the update succeeded or failed. DoWork catches its own
            // exceptions, so e.Error is not examined.
            CancelOk = true;
        }

        /// <summary>
        /// Restart the AMX or Signal Board.
        /// </summary>
        /// <returns>True if the restart went well.</returns>
        public bool RestartMachine()
        {
            // Cancel stays enabled while waiting for the restart and is disabled again afterwards.
            // If WaitForRestart throws, it is left enabled.
            var restarted = false;
            CancelOk = true;
            ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return progressBar.Visible = false; }));

            try
            {
                Instr.Restart();
                restarted = true;
            }
            catch (IdaxNakException)
            {
                // A NAK is not fatal. The status line is updated, the restart is still awaited,
                // and false is returned.
                SetStatus1(Resources.FirmwareRestart);
            }

            // Wait until restart and check the version number
            Instr.WaitForRestart();
            CancelOk = false;
            return restarted;
        }

        bool cancelOk;

        /// <summary>
        /// Get or sets if Cancel is ok.
        /// </summary>
        public override bool CancelOk
        {
            get
            {
                return cancelOk;
            }
            protected set
            {
                cancelOk = value;
                // Keeps the Cancel button in step with the flag. It goes through ControlInvoke
                // because the worker thread also sets it.
                ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return ButtonCancel.Enabled = value; }));
            }
        }

        /// <summary>
        /// Gets or sets wheter or not to show warning when user clicks cancel.
        /// </summary>
        public bool ShowCancelWarning { get; set; }

        /// <summary>
        /// Gets/sets the background thread.
        /// </summary>
        public BackgroundWorker UpdateWorker { get; set; }

        /// <summary>
        /// Show a message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        /// <param name="buttons">The buttons to show.</param>
        /// <param name="icon">The icon to show.</param>
        /// <returns>The DialogResult.</returns>
        public DialogResult ShowMessage(String message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowMessage(this, message, buttons, icon);
        }
    }
}
