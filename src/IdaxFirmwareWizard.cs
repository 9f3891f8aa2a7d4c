/*
 * COM-creatable entry point for the Idax300. Show builds the instrument on portName with the log's
 * console and hands it to the shared Init.
 */
using System;
using System.Runtime.InteropServices;
using MixHardware.Idax300;

namespace MixFirmware
{
   [Guid( "D0659FA9-29C4-462C-ACA2-88BE2A1A0A6A" )]
   [ComVisible( true )]
   [ClassInterface( ClassInterfaceType.None )]
   public class IdaxFirmwareWizard : InstrumentFirmwareWizard
   {
      public override bool Show( IntPtr owner, string portName, string archive, bool serviceMode, FirmwareLog log )
      {
         Idax300Instrument instr = new Idax300Instrument( portName, log.Console );

         return Init( new WindowWrapper( owner ), instr, archive, serviceMode, log );
      }
   }
}
