/*
 * Modal dialog asking which target a firmware file is for: AMX, CRB or VAX. The constructor
 * preselects a radio button from the file name, the caller reads the choice with GetSelected after
 * OK, and Cancel or Escape close it with DialogResult.Cancel through CancelButton.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MixFirmware
{
    public class FirmwareFileTypeForm : Form
    {
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel2;
        private PictureBox messageIcon;
        private Label labelMessage;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button buttonOk;
        private Button buttonCancel;
        private FlowLayoutPanel flowLayoutPanel3;
        private RadioButton radioButtonAmx;
        private RadioButton radioButtonCrb;
        private Panel panel1;
        private RadioButton radioButtonVax;

        public FirmwareFileTypeForm(string fileName)
        {
            this.InitializeComponent();
            this.messageIcon.Image = SystemIcons.Question.ToBitmap();
            this.labelMessage.Text = "Select target for firmware update.";
            this.Text = Properties.Resources.FirmwareUpdater;

            // The prefix test ignores case through ToUpper: crb_main.hex selects CRB, vax1.hex
            // selects VAX, and any other name selects AMX.
            if(fileName.ToUpper().StartsWith("CRB"))
            {
                radioButtonCrb.Checked = true;
            }
            else if(fileName.ToUpper().StartsWith("VAX"))
            {
                radioButtonVax.Checked = true;
            }
            else
            {
                radioButtonAmx.Checked = true;
            }
        }

        public enum Selected
        {
            Amx,
            Crb,
            Vax,
        }

        /// <summary>
        /// VAX is the fallback whenever neither the AMX nor the CRB button is checked.
        /// </summary>
        public Selected GetSelected()
        {
            if (this.radioButtonAmx.Checked) { return Selected.Amx; }
            else if (this.radioButtonCrb.Checked) { return Selected.Crb; }
            else { return Selected.Vax; }
        }

        /// <summary>
        /// OK has no DialogResult of its own, so setting it here before Close is what makes
        /// ShowDialog return OK.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        { 
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a three-column, two-row table whose first row is a header spanning all
        /// columns with the icon and message, and whose second row holds a spacer panel, the radio
        /// buttons and the OK and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.messageIcon = new PictureBox();
            this.labelMessage = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.flowLayoutPanel3 = new FlowLayoutPanel();
            this.radioButtonAmx = new RadioButton();
            this.radioButtonCrb = new RadioButton();
            this.radioButtonVax = new RadioButton();
            this.panel1 = new Panel();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            ((ISupportInitialize)(this.messageIcon)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel3, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(568, 187);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.BackColor = SystemColors.Window;
            this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel2, 3);
            this.flowLayoutPanel2.Controls.Add(this.messageIcon);
            this.flowLayoutPanel2.Controls.Add(this.labelMessage);
            this.flowLayoutPanel2.Dock = DockStyle.Top;
            this.flowLayoutPanel2.Location = new Point(0, 0);
            this.flowLayoutPanel2.Margin = new Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(568, 72);
            this.flowLayoutPanel2.TabIndex = 12;
            // 
            // messageIcon
            // 
            this.messageIcon.Location = new Point(21, 20);
            this.messageIcon.Margin = new Padding(21, 20, 21, 20);
            this.messageIcon.MinimumSize = new Size(10, 10);
            this.messageIcon.Name = "messageIcon";
            this.messageIcon.Size = new Size(32, 32);
            this.messageIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            this.messageIcon.TabIndex = 8;
            this.messageIcon.TabStop = false;
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.BackColor = SystemColors.Window;
            this.labelMessage.Dock = DockStyle.Fill;
            this.labelMessage.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelMessage.Location = new Point(81, 6);
            this.labelMessage.Margin = new Padding(7, 6, 7, 6);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new Size(77, 60);
            this.labelMessage.TabIndex = 7;
            this.labelMessage.Text = "Message...";
            this.labelMessage.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.buttonOk);
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Location = new Point(348, 147);
            this.flowLayoutPanel1.Margin = new Padding(4, 4, 4, 4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(216, 36);
            this.flowLayoutPanel1.TabIndex = 13;
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new Point(4, 4);
            this.buttonOk.Margin = new Padding(4, 4, 4, 4);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(100, 28);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(112, 4);
            this.buttonCancel.Margin = new Padding(4, 4, 4, 4);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(100, 28);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel3.Controls.Add(this.radioButtonAmx);
            this.flowLayoutPanel3.Controls.Add(this.radioButtonCrb);
            this.flowLayoutPanel3.Controls.Add(this.radioButtonVax);
            this.flowLayoutPanel3.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel3.Location = new Point(97, 76);
            this.flowLayoutPanel3.Margin = new Padding(4, 4, 4, 4);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new Size(66, 87);
            this.flowLayoutPanel3.TabIndex = 14;
            // 
            // radioButtonAmx
            // 
            this.radioButtonAmx.AutoSize = true;
            this.radioButtonAmx.Checked = true;
            this.radioButtonAmx.Location = new Point(4, 4);
            this.radioButtonAmx.Margin = new Padding(4, 4, 4, 4);
            this.radioButtonAmx.Name = "radioButtonAmx";
            this.radioButtonAmx.Size = new Size(58, 21);
            this.radioButtonAmx.TabIndex = 2;
            this.radioButtonAmx.TabStop = true;
            this.radioButtonAmx.Text = "AMX";
            this.radioButtonAmx.UseVisualStyleBackColor = true;
            // 
            // radioButtonCrb
            // 
            this.radioButtonCrb.AutoSize = true;
            this.radioButtonCrb.Location = new Point(4, 33);
            this.radioButtonCrb.Margin = new Padding(4, 4, 4, 4);
            this.radioButtonCrb.Name = "radioButtonCrb";
            this.radioButtonCrb.Size = new Size(57, 21);
            this.radioButtonCrb.TabIndex = 3;
            this.radioButtonCrb.TabStop = true;
            this.radioButtonCrb.Text = "CRB";
            this.radioButtonCrb.UseVisualStyleBackColor = true;
            // 
            // radioButtonVax
            // 
            this.radioButtonVax.AutoSize = true;
            this.radioButtonVax.Location = new Point(4, 62);
            this.radioButtonVax.Margin = new Padding(4, 4, 4, 4);
            this.radioButtonVax.Name = "radioButtonVax";
            this.radioButtonVax.Size = new Size(56, 21);
            this.radioButtonVax.TabIndex = 4;
            this.radioButtonVax.TabStop = true;
            this.radioButtonVax.Text = "VAX";
            this.radioButtonVax.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Location = new Point(4, 76);
            this.panel1.Margin = new Padding(4, 4, 4, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(85, 12);
            this.panel1.TabIndex = 15;
            // 
            // FirmwareFileTypeForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(568, 187);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareFileTypeForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FirmwareFileTypeForm";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((ISupportInitialize)(this.messageIcon)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
