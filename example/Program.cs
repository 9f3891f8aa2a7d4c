// The host's part: calls the library's COM classes the way the host application does, with the
// MixHardware stand-in instrument (the <port>.xml file in the working folder).
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using MixFirmware;
using MixHardware;
using MixHardware.Cdax605;
using MixHardware.Delta;
using MixHardware.Idax300;

static class Program
{
    static Delegate callback;

    static int Main(string[] args)
    {
        try
        {
            if (args.Length >= 1 && args[0] == "check")
            {
                IFirmwareFile file = new FirmwareReader().CheckVersion(args.Length > 1 ? args[1] : null);
                Console.WriteLine("FpgaRev: " + file.FpgaRev);
                Console.WriteLine("SysRev: " + file.SysRev);
                return 0;
            }
            bool service = args.Length > 3 && args[args.Length - 1] == "service";
            if (args.Length >= 4 && args[0] == "update")
            {
                InstrumentFirmwareWizard wizard = args[1] == "delta" ? new DeltaFirmwareWizard()
                    : args[1] == "cdax605" ? (InstrumentFirmwareWizard)new Cdax605FirmwareWizard() : new IdaxFirmwareWizard();
                Console.WriteLine("Show returned " + wizard.Show(IntPtr.Zero, args[2], args[3], service, CreateLog()));
                return 0;
            }
            if (args.Length >= 3 && args[0] == "wizard")
            {
                FirmwareLog log = CreateLog();
                IdaxPlatform instr = args[1] == "delta" ? new DeltaInstrument(args[2], log.Console)
                    : args[1] == "cdax605" ? (IdaxPlatform)new Cdax605Instrument(args[2], log.Console) : new Idax300Instrument(args[2], log.Console);
                instr.Open();
                Console.WriteLine("Wizard returned " + new Wizard(instr, null, service, log.Console, Wizard.ShowSteps.All).ShowDialog());
                instr.Close();
                return 0;
            }
            Console.WriteLine("Example.exe check [ARCHIVE] | update idax|delta|cdax605 PORT ARCHIVE [service] | wizard idax|delta|cdax605 PORT [service]");
            return 2;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return 1;
        }
    }

    /// <summary>
    /// A log whose callback prints each line. Mono hands back the managed delegate behind a
    /// function pointer, so the callback is made as the log's own delegate type.
    /// </summary>
    static FirmwareLog CreateLog()
    {
        Type type = typeof(FirmwareConsole).GetNestedType("LogDelegate", BindingFlags.NonPublic);
        callback = Delegate.CreateDelegate(type, typeof(Program).GetMethod("Print", BindingFlags.Static | BindingFlags.NonPublic));
        FirmwareLog log = new FirmwareLog();
        log.SetCallback(Marshal.GetFunctionPointerForDelegate(callback), IntPtr.Zero);
        return log;
    }

    static void Print(string line, IntPtr thisCall)
    {
        Console.WriteLine("log: " + line);
    }
}
