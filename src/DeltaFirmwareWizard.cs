/*
 * COM-creatable entry point for the Delta instrument. Show builds a DeltaInstrument on portName
 * with the log's console, wraps the owner handle and passes both to the shared Init.
 */
using System;
using System.Windows.Forms;
using MixCommon;
using MixHardware.Delta;
using System.Runtime.InteropServices;

namespace MixFirmware
{
   [Guid( "557783A9-9F06-4903-8092-9EBBF3114B4E" )]
   [ComVisible( true )]
   [ClassInterface( ClassInterfaceType.None )]
   public class DeltaFirmwareWizard : InstrumentFirmwareWizard
   {
      public override bool Show( IntPtr owner, string portName, string archive, bool serviceMode, FirmwareLog log )
      {
         DeltaInstrument instr = new DeltaInstrument( portName, log.Console );

         return Init( new WindowWrapper( owner ), instr, archive, serviceMode, log );
      }
   }
}
