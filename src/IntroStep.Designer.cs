namespace MixFirmware
{
   partial class IntroStep
   {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose( bool disposing )
      {
         if( disposing && (components != null) )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
         this.labelIntro = new System.Windows.Forms.Label();
         this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
         this.flowLayoutPanel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // labelIntro
         // 
         this.labelIntro.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.labelIntro.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
         this.labelIntro.Location = new System.Drawing.Point( 10, 10 );
         this.labelIntro.Margin = new System.Windows.Forms.Padding( 10 );
         this.labelIntro.Name = "labelIntro";
         this.labelIntro.Size = new System.Drawing.Size( 280, 220 );
         this.labelIntro.TabIndex = 3;
         this.labelIntro.Text = "labelIntro";
         // 
         // flowLayoutPanel1
         // 
         this.flowLayoutPanel1.Controls.Add( this.labelIntro );
         this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
         this.flowLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
         this.flowLayoutPanel1.Name = "flowLayoutPanel1";
         this.flowLayoutPanel1.Size = new System.Drawing.Size( 300, 240 );
         this.flowLayoutPanel1.TabIndex = 3;
         // 
         // IntroStep
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add( this.flowLayoutPanel1 );
         this.Name = "FirmwareIntro";
         this.Size = new System.Drawing.Size( 300, 240 );
         this.flowLayoutPanel1.ResumeLayout( false );
         this.ResumeLayout( false );
      }

      private System.Windows.Forms.Label labelIntro;
      private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
   }
}
