// Stand-ins for the driver's instrument classes (devices: not rebuilt). Each is the platform
// stand-in under its model name; see IdaxPlatform.cs.
using MixCommon;

namespace MixHardware.Idax300
{
    public class Idax300Instrument : IdaxPlatform
    {
        public Idax300Instrument(string portName, IConsole console) : base(portName, console, "IDAX 300") { }
    }
}

namespace MixHardware.Delta
{
    public class DeltaInstrument : IdaxPlatform
    {
        public DeltaInstrument(string portName, IConsole console) : base(portName, console, "DELTA") { }
    }
}

namespace MixHardware.Cdax605
{
    public class Cdax605Instrument : IdaxPlatform
    {
        public Cdax605Instrument(string portName, IConsole console) : base(portName, console, "CDAX 605") { }
    }
}
