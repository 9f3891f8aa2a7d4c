// Stand-in for the instrument driver library's platform class and for the instrument behind the
// serial port (a device: not rebuilt). The instrument's memory is the file <portName>.xml in the
// working folder, its calibration document. With no such file no instrument answers on the port,
// and every call that talks to it throws an IOException. Each action logs one line to the console.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MixCommon;
using MixHardware.Xvu;

namespace MixHardware
{
    public abstract class IdaxPlatform
    {
        public enum SRecType { Fw, Fpga }

        private readonly string portName;
        private readonly string model;
        private readonly IConsole console;
        private string sysVersion = String.Empty;

        protected IdaxPlatform(string portName, IConsole console, string model)
        {
            this.portName = portName;
            this.console = console;
            this.model = model;
            Xvu = new XvuModule(this);
        }

        public XvuModule Xvu { get; private set; }

        public XmlDocument CalibrationDoc { get; private set; }

        private string FileName { get { return portName + ".xml"; } }

        internal void Log(string line)
        {
            if (console != null)
                console.Log(model + " on " + portName + ": " + line);
        }

        /// <summary>
        /// Logs the line once the instrument answers on the port; throws when none does.
        /// </summary>
        internal void Talk(string line)
        {
            if (!File.Exists(FileName))
                throw new IOException(String.Format("No instrument answers on port {0}.", portName));
            Log(line);
        }

        private XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileName);
            return doc;
        }

        public virtual void Open() { Log("port opened."); }

        public virtual void Close() { Log("port closed."); }

        public virtual void WaitOnline() { Talk("online."); }

        public virtual void Restart() { Talk("restarting."); }

        public virtual void WaitForRestart() { Talk("restarted."); }

        public virtual void CancelWait() { Log("wait cancelled."); }

        public virtual bool GetIdax206() { Talk("not an IDAX 206."); return false; }

        public virtual string GetVersion()
        {
            Talk("version read.");
            return (model + " " + sysVersion).Trim();
        }

        public virtual FlashData ReadFlash(bool calibration, bool settings)
        {
            Talk("flash backed up.");
            return new FlashData(Load());
        }

        public virtual void WriteFlash(FlashData data)
        {
            Talk("flash restored.");
            data.Document.Save(FileName);
        }

        public virtual void ReadCalibrationData()
        {
            Talk("calibration read.");
            CalibrationDoc = Load();
        }

        public virtual void WriteCalibrationData(XmlDocument doc, DateTime date)
        {
            Talk("calibration written, dated " + date.ToString("s") + ".");
            doc.Save(FileName);
            CalibrationDoc = doc;
        }

        public virtual void BootloaderSRecord(Stream stream, SRecType type, BackgroundWorker worker)
        {
            string version = Upload(stream, type + " image", worker);
            if (type == SRecType.Fw)
                sysVersion = version;
        }

        public virtual void BootloaderSRecord(string fileName, SRecType type, BackgroundWorker worker)
        {
            using (Stream stream = File.OpenRead(fileName))
                BootloaderSRecord(stream, type, worker);
        }

        public virtual string AmxUpdate(Stream stream, BackgroundWorker worker)
        {
            return Upload(stream, "AMX image", worker);
        }

        public virtual string AmxUpdate(string fileName, BackgroundWorker worker)
        {
            using (Stream stream = File.OpenRead(fileName))
                return AmxUpdate(stream, worker);
        }

        /// <summary>
        /// Reads the image's S-records, reporting progress 0..1000, and returns the text of its S0
        /// header as the image's version.
        /// </summary>
        internal string Upload(Stream stream, string image, BackgroundWorker worker)
        {
            string[] lines = new StreamReader(stream).ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string version = String.Empty;
            int bytes = 0;
            for (int ii = 0; ii < lines.Length; ii++)
            {
                string line = lines[ii].Trim();
                byte[] record = Enumerable.Range(0, (line.Length - 2) / 2)
                    .Select(jj => Convert.ToByte(line.Substring(2 + 2 * jj, 2), 16)).ToArray();
                // A record is count, address, data and checksum; S1, S2 and S3 carry 2, 3 and 4
                // address bytes.
                if (line.StartsWith("S0"))
                    version = Encoding.ASCII.GetString(record, 3, record.Length - 4);
                else if (line[0] == 'S' && line[1] >= '1' && line[1] <= '3')
                    bytes += record.Length - (line[1] - '0') - 3;
                worker.ReportProgress((ii + 1) * 1000 / lines.Length);
            }
            Talk(String.Format("{0} written, {1} bytes, version {2}.", image, bytes, version));
            return version;
        }
    }

    /// <summary>
    /// Stand-in for the driver's flash backup: a copy of the calibration document.
    /// </summary>
    public class FlashData
    {
        internal FlashData(XmlDocument document) { Document = document; }

        internal XmlDocument Document { get; private set; }
    }

    /// <summary>
    /// Stand-in for the driver's error on a command the instrument refused.
    /// </summary>
    public class IdaxNakException : Exception { }

    /// <summary>
    /// Stand-in for the driver's error on a module that speaks another protocol version.
    /// </summary>
    public class McuVersionException : Exception { }
}
