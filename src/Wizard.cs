using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MixCommon;
using MixFirmware.Properties;
using MixHardware;

namespace MixFirmware
{
    /// <summary>
    /// Hosts the steps inside panelStep, with only the step at index StepIndex visible. The Cancel
    /// button is the form's CancelButton, so Escape also starts a close.
    /// </summary>
    public class Wizard : XForm
    {
        List<WizardStep> Steps { get; set; }
        int StepIndex { get; set; }
        private System.ComponentModel.IContainer components;
        private Button buttonNext;
        private Button buttonBack;
        private Button buttonCancel;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panelStep;

        /// <summary>
        /// Gets and sets the SystemVerifier instance which is used for checking and
        /// managing hardware settings.
        /// </summary>
        public SystemVerifier SystemVerifier { get; private set; }

        /// <summary>
        /// Gets or sets whether the firmware update has finished successfully.
        /// </summary>
        public bool Finished { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panelStep = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // buttonNext
            //
            this.buttonNext.Location = new System.Drawing.Point(84, 3);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(75, 23);
            this.buttonNext.TabIndex = 0;
            this.buttonNext.Text = "Next >";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            //
            // buttonBack
            //
            this.buttonBack.Location = new System.Drawing.Point(3, 3);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 23);
            this.buttonBack.TabIndex = 1;
            this.buttonBack.Text = "< Back";
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            //
            // buttonCancel
            //
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(175, 3);
            this.buttonCancel.Margin = new System.Windows.Forms.Padding(13, 3, 3, 3);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            //
            // flowLayoutPanel1
            //
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.buttonBack);
            this.flowLayoutPanel1.Controls.Add(this.buttonNext);
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(59, 263);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(253, 29);
            this.flowLayoutPanel1.TabIndex = 3;
            //
            // panelStep
            //
            this.panelStep.Location = new System.Drawing.Point(12, 12);
            this.panelStep.Margin = new System.Windows.Forms.Padding(0);
            this.panelStep.Name = "panelStep";
            this.panelStep.Size = new System.Drawing.Size(300, 240);
            this.panelStep.TabIndex = 4;
            //
            // Wizard
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(324, 304);
            this.ControlBox = false;
            this.Controls.Add(this.panelStep);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Wizard";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FirmwareWizard";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Button Event implementation.
        /// </summary>
        /// <param name="cancel">Set to true to stop the default handling.</param>
        public delegate void ButtonClickHandler(out bool cancel);

        /// <summary>
        /// Occurs when user clicks Next button.
        /// </summary>
        public event ButtonClickHandler NextClick;

        /// <summary>
        /// Occurs when user clicks Back button.
        /// </summary>
        public event ButtonClickHandler BackClick;

        /// <summary>
        /// Defines what items we want to display in the Firmware Update Wizard.
        /// </summary>
        public enum ShowSteps
        {
            /// <summary>
            /// Show all wizard items (intro, browse and upload pages).
            /// </summary>
            All,
            /// <summary>
            /// Only show update page.
            /// </summary>
            Upload
        }

        /// <summary>
        /// Create a new instance of the Wizard class.
        /// </summary>
        /// <param name="instr">The instrument to update.</param>
        /// <param name="archive">Firmware archive name.</param>
        /// <param name="serviceMode">Service mode status.</param>
        /// <param name="console">The console that should receive event log messages.</param>
        /// <param name="showSteps">The steps to show.</param>
        public Wizard(IdaxPlatform instr, string archive, bool serviceMode, IConsole console,
            ShowSteps showSteps)
        {
            InitializeComponent();

            SystemVerifier = new SystemVerifier(instr, serviceMode);

            buttonBack.Enabled = false;
            buttonNext.Enabled = false;
            StepIndex = 0;

            // Add the steps that should be added to the wizard.
            switch (showSteps)
            {
                case ShowSteps.All:
                    Steps = new List<WizardStep> { new IntroStep(), new BrowseStep(), new UploadStep() };
                    break;
                case ShowSteps.Upload:
                    Steps = new List<WizardStep> { new AutoBrowseStep(archive), new UploadStep() };
                    break;
            }
            // Steps are added to the panel first, then given the shared buttons and context below.
            Controls["panelStep"].Controls.AddRange(Steps.ToArray());

            // Set the objects to all steps and make them invisible.
            foreach (WizardStep ws in Steps)
            {
                ws.Visible = false;
                ws.ButtonNext = buttonNext;
                ws.ButtonBack = buttonBack;
                ws.ButtonCancel = buttonCancel;
                ws.Wizard = this;
                ws.Instr = instr;
                ws.ServiceMode = serviceMode;
                ws.Console = console;
            }
            Text = Resources.FirmwareUpdater;
            // The first step is entered from the constructor, before the form is shown.
            EnterStep();
        }

        /// <summary>
        /// Enter current step.
        /// </summary>
        void EnterStep()
        {
            foreach (var control in Steps)
                ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return control.Visible = false; }));
            ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return Steps[StepIndex].Visible = true; }));
            Steps[StepIndex].EnterStep();
            // Read after the step's EnterStep, which may change CancelOk.
            ControlInvoke(new ControlInvokeDelegate<bool>(delegate { return buttonCancel.Enabled = Steps[StepIndex].CancelOk; }));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Either check can keep the form open. The step's Closing runs first, so its side
            // effects happen even when CancelOk then vetoes the close.
            if (!Steps[StepIndex].Closing())
            {
                e.Cancel = true;
                return;
            }
            else
            {
                e.Cancel = !Steps[StepIndex].CancelOk;
                // Only a finished update yields OK. Any other close reports Cancel to the caller.
                DialogResult = Finished ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Go to previous step.
        /// </summary>
        public void GoBack()
        {
            Steps[StepIndex].LeaveStep();
            // At the first step the index is clamped back to 0 and EnterStep is not called.
            if (--StepIndex < 0)
            {
                StepIndex = 0;
                return;
            }
            EnterStep();
        }

        /// <summary>
        /// Back button event implementation.
        /// </summary>
        void buttonBack_Click(object sender, EventArgs e)
        {
            DoBack();
        }

        /// <summary>
        /// Next button event implementation.
        /// </summary>
        void buttonNext_Click(object sender, EventArgs e)
        {
            DoNext();
        }

        /// <summary>
        /// Handle Next event
        /// </summary>
        public void DoNext()
        {
            // First check if there's a delegate attached to the Next event.
            bool cancel = false;
            // A handler can veto with cancel = true. With several handlers attached, only the last
            // one's out value counts.
            if (NextClick != null)
                NextClick(out cancel);

            // If not go on with normal hadling code and proceed to the next step.
            if (cancel)
                return;

            Steps[StepIndex].LeaveStep();
            // At the last step Next clamps the index and does not re-enter the step.
            if (++StepIndex >= Steps.Count)
            {
                StepIndex = Steps.Count - 1;
                return;
            }

            EnterStep();
        }

        /// <summary>
        /// Handles back
        /// </summary>
        public void DoBack()
        {
            bool cancel = false;
            if (BackClick != null)
                BackClick(out cancel);

            if (cancel)
                return;

            GoBack();
        }
    }
}
