// Stand-in for the driver's XVU module of the instrument (a device: not rebuilt). It answers
// through the instrument it belongs to, whose <portName>.xml file stands for the device.
using System.ComponentModel;
using System.IO;

namespace MixHardware.Xvu
{
    public enum XvuConfig { Base, Base_Calbox_FromFactory }

    public class XvuModule
    {
        private readonly IdaxPlatform instr;

        internal XvuModule(IdaxPlatform instr) { this.instr = instr; }

        public virtual XvuConfig GetConfig()
        {
            instr.Talk("XVU configuration is Base.");
            return XvuConfig.Base;
        }

        public virtual string Update(Stream stream, BackgroundWorker worker)
        {
            return instr.Upload(stream, "CRB image", worker);
        }

        public virtual string Update(string fileName, BackgroundWorker worker)
        {
            using (Stream stream = File.OpenRead(fileName))
                return Update(stream, worker);
        }
    }
}
