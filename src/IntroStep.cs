/*
 * Wizard intro step that checks the connection. On entry it disables Next and Back, shows a
 * connecting message and starts a background worker that waits for the instrument to come online.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MixFirmware.Properties;

namespace MixFirmware
{
   public partial class IntroStep : WizardStep
   {
      private BackgroundWorker worker = new BackgroundWorker();
      private bool cancelOk;

      public IntroStep()
      {
         InitializeComponent();
         worker.DoWork += new DoWorkEventHandler( worker_DoWork );
      }

      public override void EnterStep()
      {
         ButtonNext.Enabled = false;
         ButtonBack.Enabled = false;

         ControlInvoke( () => labelIntro.Text = Resources.FirmwareConnecting );

         worker.RunWorkerAsync();
      }

      /// <summary>
      /// Runs off the UI thread, so every control change goes through ControlInvoke. On failure
      /// Next stays disabled and Cancel is relabelled Close.
      /// </summary>
      void worker_DoWork( object sender, DoWorkEventArgs e )
      {
         try
         {
            Instr.WaitOnline();
            ControlInvoke( () => labelIntro.Text = Resources.FirmwareIntro );
            ControlInvoke( () => ButtonNext.Enabled = true );
         }
         catch( Exception )
         {
            ControlInvoke( () => labelIntro.Text = Resources.FirmwareIntroError );
            ControlInvoke( () => ButtonCancel.Text = Resources.Close );
         }

         // Cancel becomes usable only after the wait ends, whether or not it succeeded.
         CancelOk = true;
      }

      public override bool CancelOk
      {
         get { return cancelOk; }
         protected set
         {
            cancelOk = value;
            ControlInvoke( () => ButtonCancel.Enabled = value );
         }
      }
   }
}
