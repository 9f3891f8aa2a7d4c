/*
 * COM-creatable entry point for the Cdax605. Show builds the instrument on portName with the log's
 * console and runs the shared Init, returning true only if the wizard ends with OK.
 */
using System;
using System.Runtime.InteropServices;
using MixCommon;
using MixHardware.Cdax605;

namespace MixFirmware
{
   [ClassInterface( ClassInterfaceType.None )]
   [Guid( "2294B60D-8C13-4C4D-952C-5FB98CAE7837" )]
   [ComVisible( true )]
   public class Cdax605FirmwareWizard : InstrumentFirmwareWizard
   {
      public override bool Show( IntPtr owner, string portName, string archive, bool serviceMode, FirmwareLog log )
      {
         Cdax605Instrument instr = new Cdax605Instrument( portName, log.Console );

         return Init( new WindowWrapper( owner ), instr, archive, serviceMode, log );
      }
   }
}
