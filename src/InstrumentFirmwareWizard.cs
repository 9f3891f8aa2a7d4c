/*
 * Base class for the COM wizard entry points. Subclasses build an instrument for the port and call
 * Init.
 */
using System;
using MixHardware;

namespace MixFirmware
{
   public abstract class InstrumentFirmwareWizard : IInstrumentWizard
   {
      public abstract bool Show( IntPtr owner, string portName, string archive, bool serviceMode, FirmwareLog log );

      /// <summary>
      /// Opens the instrument and shows the wizard modally in upload mode. It then disposes the
      /// wizard and closes the instrument, returning true only for DialogResult.OK.
      /// </summary>
      protected bool Init( System.Windows.Forms.IWin32Window owner, IdaxPlatform instr, string archive, bool serviceMode, FirmwareLog log )
      {
         instr.Open();

         Wizard wizard = new Wizard( instr, archive, serviceMode, log.Console, Wizard.ShowSteps.Upload );
         bool retVal = System.Windows.Forms.DialogResult.OK == wizard.ShowDialog( owner );
         wizard.Dispose();

         instr.Close();
         return retVal;
      }
   }
}
