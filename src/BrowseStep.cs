/*
 * Lets the user name a firmware file, typed or picked in an open-file dialog, and has the wizard's
 * SystemVerifier check it when Next is clicked. EnterStep subscribes to the wizard's NextClick and
 * LeaveStep unsubscribes, so the check only runs while this step is current. The status label
 * shows a prompt while the box is empty, a loading text during the check, and the check's
 * exception message if it fails.
 */
using System;
using System.Windows.Forms;
using MixFirmware.Properties;

namespace MixFirmware
{
    /// <summary>
    /// A wizard step where the user picks the firmware file. Next checks the file and stays on the
    /// step unless it may be uploaded.
    /// </summary>
    public class BrowseStep : WizardStep
    {
        private System.Windows.Forms.TextBox textBoxFile;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label labelStatus;

        private void InitializeComponent()
        {
            this.textBoxFile = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // textBoxFile
            //
            this.textBoxFile.Location = new System.Drawing.Point(10, 11);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Size = new System.Drawing.Size(199, 20);
            this.textBoxFile.TabIndex = 0;
            this.textBoxFile.TextChanged += new System.EventHandler(this.textBoxFile_TextChanged);
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new System.Drawing.Point(215, 10);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 1;
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // labelStatus
            //
            this.labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(10, 50);
            this.labelStatus.Margin = new System.Windows.Forms.Padding(10);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(280, 180);
            this.labelStatus.TabIndex = 2;
            //
            // BrowseStep
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textBoxFile);
            this.Name = "BrowseStep";
            this.Size = new System.Drawing.Size(300, 240);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public BrowseStep()
        {
            InitializeComponent();
            buttonBrowse.Text = Resources.FirmwareBrowse;
            labelStatus.Text = Resources.NoFileSelected;
        }

        public override void EnterStep()
        {
            ButtonNext.Enabled = true;
            ButtonBack.Enabled = true;
            CancelOk = true;
            // Paired with the removal in LeaveStep; without it, each new entry would add another
            // handler and one click would check the file several times.
            Wizard.NextClick += Wizard_NextClick;
        }

        public override void LeaveStep()
        {
            Wizard.NextClick -= Wizard_NextClick;
        }

        /// <summary>
        /// Checks the chosen file. The wizard stays on this step when the check throws, whose
        /// message is shown, or when the user declines a prompt.
        /// </summary>
        void Wizard_NextClick(out bool cancel)
        {
            // Starts as true so that a throwing check keeps the wizard on this step.
            cancel = true;
            labelStatus.Text = Resources.LoadingFile;
            // Repaints now, because the check below runs on the same thread and would otherwise
            // hold up painting of the loading text.
            labelStatus.Refresh();
            try
            {
                cancel = !Wizard.SystemVerifier.CheckFile(this, textBoxFile.Text);
                labelStatus.Text = String.Empty;
            }
            catch (Exception ex)
            {
                labelStatus.Text = ex.Message;
            }
        }

        void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    textBoxFile.Text = dialog.FileName;
            }
        }

        void textBoxFile_TextChanged(object sender, EventArgs e)
        {
            labelStatus.Text = String.IsNullOrEmpty(textBoxFile.Text) ? Resources.NoFileSelected : String.Empty;
        }
    }
}
