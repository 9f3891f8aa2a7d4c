using System;
using System.ComponentModel;
using System.Windows.Forms;
using MixFirmware.Properties;

namespace MixFirmware
{
    /// <summary>
    /// A wizard step that checks the archive it was given and, when it may be uploaded, goes on to
    /// the next step by itself.
    /// </summary>
    public class AutoBrowseStep : WizardStep
    {
        private System.Windows.Forms.Label labelStatus;
        private BackgroundWorker worker = new BackgroundWorker();
        private string archive;
        private bool cancelOk;

        private void InitializeComponent()
        {
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // labelStatus
            //
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(10, 10);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(10);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(280, 220);
            this.labelStatus.TabIndex = 0;
            //
            // AutoBrowseStep
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelStatus);
            this.Name = "AutoBrowseStep";
            this.Size = new System.Drawing.Size(300, 240);
            this.ResumeLayout(false);
        }

        public AutoBrowseStep(string archive)
        {
            InitializeComponent();
            this.archive = archive;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        }

        /// <summary>
        /// The wizard enters its first step before it is shown, so the check starts only once the
        /// step's window is made: its results must reach the UI thread. The start is posted to
        /// that thread, since the window may still be in the making while the step loads.
        /// </summary>
        public override void EnterStep()
        {
            ButtonNext.Enabled = false;
            ButtonBack.Enabled = false;
            labelStatus.Text = Resources.LoadingFile;

            if (Created)
                worker.RunWorkerAsync();
            else
                Load += delegate { BeginInvoke(new MethodInvoker(worker.RunWorkerAsync)); };
        }

        /// <summary>
        /// Runs on a worker thread. On success the wizard goes on to the upload; otherwise the
        /// error is shown and Cancel becomes Close.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string message = Resources.FirmwareUpdateFailed;
            try
            {
                if (Wizard.SystemVerifier.CheckFile(this, archive))
                {
                    ControlInvoke(delegate { Wizard.DoNext(); return true; });
                    return;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            ControlInvoke(() => labelStatus.Text = message);
            ControlInvoke(() => ButtonCancel.Text = Resources.Close);
            CancelOk = true;
        }

        public override bool CancelOk
        {
            get { return cancelOk; }
            // Mirrors the flag into the Cancel button's enabled state.
            protected set
            {
                cancelOk = value;
                ControlInvoke(() => ButtonCancel.Enabled = value);
            }
        }
    }
}
