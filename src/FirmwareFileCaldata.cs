/*
 * Holds one calibration entry of a firmware package: serial bounds, the Idax206 and Idax300 flags,
 * the source path or extracted stream, the Merge or Replace choice, and the entry name assigned
 * when the index is written.
 */
using System.IO;

namespace MixFirmware
{
    public class FirmwareFileCaldata
    {
        public MemoryStream CalStream { get; set; }

        public string SerialMin { get; set; }

        public string SerialMax { get; set; }

        public string NodeName { get; set; }

        public bool Idax206 { get; set; }

        public bool Idax300 { get; set; }

        public string FilePath { get; set; }

        public bool FileAlreadyExists { get; set; }

        public string NewFileName { get; set; }

        public bool Overwrite { get; set; }

        /// <summary>
        /// Equality and hash both compare the ToString result: min 1, max 5, flags False and True,
        /// path 0.xml give 15FalseTrue0.xml.
        /// </summary>
        public override bool Equals(object otherObj)
        {
            return this.ToString() == otherObj.ToString();
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            return this.SerialMin.ToString() + this.SerialMax.ToString() + this.Idax206 + this.Idax300 + this.FilePath;
        }
    }
    
}
