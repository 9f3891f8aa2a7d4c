/*
 * Builds and reads firmware update packages: zip archives holding an index.xml plus optional
 * system, FPGA, AMX, CRB and calibration payloads. Save first builds index.xml from whichever
 * paths are set, assigning calibration entry names, then writes a fresh archive with CreateZip,
 * which takes each payload either from a file path or from a stream held in memory. LoadZip goes
 * the other way: it extracts and checksum-checks the payload streams, then ReadIndexXml fills the
 * paths, revisions, calibration list and AlreadyExists flags. Because of those flags, saving a
 * loaded package writes the extracted streams back instead of reading from disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MixCommon;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using Ionic.Zip;
using System.Xml.XPath;
using System.Globalization;

namespace MixFirmware
{
    /// <summary>
    /// COM visible interface wrapper class.
    /// To be used by external unmanaged applications.
    /// </summary>
    [ComVisibleAttribute(true),
    ClassInterfaceAttribute(ClassInterfaceType.AutoDispatch)]
    [Guid("42CE4BB6-CE04-415A-8CBF-8D2DB3BA18BB")]
    public class FirmwareFile : IFirmwareFile
    {
        #region Constants

        /// <summary>
        /// Fixed entry names inside the archive; index.xml refers to payloads by these names, and
        /// ReadIndexXml stores them into the path properties of a loaded package.
        /// </summary>
        private const string FpgaFile = "system.exo";
        private const string SysFile = "idax.txt";
        private const string IndexFile = "index.xml";
        private const string AmxFile = "amx.hex";
        private const string CrbFile = "crb.hex";
        /// <summary>
        /// Highest index format version written and accepted; ReadIndexXml rejects any larger
        /// version attribute.
        /// </summary>
        private const int Version = 1;

        #endregion

        #region Public properties
        
        /// <summary>
        /// Path to fpga file
        /// </summary>
        internal string FpgaPath { get; set; }

        /// <summary>
        /// Path to system file
        /// </summary>
        internal string SysPath { get; set; }

        /// <summary>
        /// Path to AMX file
        /// </summary>
        internal string AmxPath { get; set; }

        /// <summary>
        /// Path to CRB file
        /// </summary>
        internal string CrbPath { get; set; }

        /// <summary>
        /// Fpga rev (null if not present)
        /// </summary>
        public string FpgaRev { get; set; }

        /// <summary>
        /// System rev (null if not present)
        /// </summary>
        public string SysRev { get; set; }

        /// <summary>
        /// True if fpga file already exists in zip file
        /// </summary>
        internal bool FpgaAlreadyExists { get; set; }

        /// <summary>
        /// True if sys file already exists in zip file
        /// </summary>
        internal bool SysAlreadyExists { get; set; }

        /// <summary>
        /// True if Amx file already exists in zip file
        /// </summary>
        internal bool AmxAlreadyExists { get; set; }

        /// <summary>
        /// True if Crb file already exists in zip file
        /// </summary>
        internal bool CrbAlreadyExists { get; set; }

        /// <summary>
        /// Sys file
        /// </summary>
        internal MemoryStream SysStream { get; set; }

        /// <summary>
        /// Fpga file
        /// </summary>
        internal MemoryStream FpgaStream { get; set; }

        /// <summary>
        /// AMX file
        /// </summary>
        internal MemoryStream AmxStream { get; set; }

        /// <summary>
        /// CRB file
        /// </summary>
        internal MemoryStream CrbStream { get; set; }

        /// <summary>
        /// True if fpga or system file exists.
        /// </summary>
        internal bool CoreUpdate { get; private set; }

        /// <summary>
        /// Calibration files
        /// </summary>
        internal List<FirmwareFileCaldata> CalData { get; set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        internal FirmwareFile()
        {
            // An empty calibration list lets CreateIndexXml and CreateZip iterate without a null
            // check, and the false flags make every payload of a new package be read from its
            // path.
            this.CalData = new List<FirmwareFileCaldata>();
            this.FpgaAlreadyExists = false;
            this.SysAlreadyExists = false;
            this.AmxAlreadyExists = false;
            this.CrbAlreadyExists = false;
        }

        /// <summary>
        /// Save file to archive with filename
        /// </summary>
        /// <param name="fileName"></param>
        internal void Save(string fileName)
        {
            // Order matters: CreateIndexXml assigns each calibration entry's NewFileName, which
            // CreateZip then uses as the archive entry name; it also throws before any file is
            // deleted when there is nothing to package.
            MemoryStream indexStream = this.CreateIndexXml();
            this.CreateZip(fileName, indexStream);
        }

        /// <summary>
        /// Creates the index.xml file.
        /// </summary>
        /// <returns>Index file stream.</returns>
        private MemoryStream CreateIndexXml()
        {
            // At end, check if true.
            bool onceHere = false;

            // onceHere records whether any payload section was emitted; it is checked at the end
            // to refuse an empty package.
            XmlDocument document = new XmlDocument();

            // Header
            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", null, null);
            document.AppendChild(xmldecl);

            // Firmware
            XmlElement firmware = document.CreateElement("Firmware");
            // Written with the invariant culture so the attribute reads 1 on any locale, matching
            // the invariant parse in ReadIndexXml.
            firmware.SetAttribute("version", Version.ToString(CultureInfo.InvariantCulture));
            document.AppendChild(firmware);

            // Fpga
            if (!String.IsNullOrEmpty(this.FpgaPath))
            {
                // A section is emitted only for a non-empty path, and its File element holds the
                // fixed entry name rather than the source path, so the index matches the archive
                // layout wherever the source file lived.
                XmlElement fpga = document.CreateElement("Fpga");

                // Rev is optional: a null revision leaves the element out, while an empty string
                // still writes an empty Rev element.
                if (this.FpgaRev != null)
                {
                    XmlElement fpgaRev = document.CreateElement("Rev");
                    fpgaRev.InnerXml = this.FpgaRev;
                    fpga.AppendChild(fpgaRev);
                }

                XmlElement fpgaFile = document.CreateElement("File");
                fpgaFile.InnerXml = FirmwareFile.FpgaFile;
                fpga.AppendChild(fpgaFile);

                firmware.AppendChild(fpga);
                // Only FPGA and system sections set CoreUpdate; AMX, CRB and calibration sections
                // leave it unchanged.
                this.CoreUpdate = true;
                onceHere = true;
            }

            // Sys
            if (!String.IsNullOrEmpty(this.SysPath))
            {
                XmlElement sys = document.CreateElement("Sys");

                if (this.SysRev != null)
                {
                    XmlElement sysRev = document.CreateElement("Rev");
                    sysRev.InnerXml = this.SysRev;
                    sys.AppendChild(sysRev);
                }

                XmlElement sysFile = document.CreateElement("File");
                sysFile.InnerXml = FirmwareFile.SysFile;
                sys.AppendChild(sysFile);

                firmware.AppendChild(sys);
                this.CoreUpdate = true;
                onceHere = true;
            }

            // Amx
            if (!String.IsNullOrEmpty(this.AmxPath))
            {
                // AMX and CRB sections carry no Rev element, only the file name.
                XmlElement amx = document.CreateElement("AMX");
                XmlElement amxFile = document.CreateElement("File");
                amxFile.InnerXml = FirmwareFile.AmxFile;
                amx.AppendChild(amxFile);

                firmware.AppendChild(amx);
                onceHere = true;
            }

            // Crb
            if (!String.IsNullOrEmpty(this.CrbPath))
            {
                XmlElement crb = document.CreateElement("CRB");
                XmlElement crbFile = document.CreateElement("File");
                crbFile.InnerXml = FirmwareFile.CrbFile;
                crb.AppendChild(crbFile);

                firmware.AppendChild(crb);
                onceHere = true;
            }

            // Cal
            int calCounter = 0;

            // Update
            XmlElement update = document.CreateElement("Update");

            // Entries without a stream are left out of the index and do not advance the counter,
            // so names stay consecutive: with streams on the first and third entries only, they
            // get 0.xml and 1.xml.
            foreach (FirmwareFileCaldata caldata in this.CalData)
            {
                if (caldata.CalStream != null)
                {
                    XmlElement calData = document.CreateElement("CalData");
                    XmlElement serial = document.CreateElement("Serial");
                    // A null bound omits the attribute; ReadIndexXml reads an absent attribute
                    // back as an empty string, not null.
                    if (caldata.SerialMin != null)
                    {
                        serial.SetAttribute("min", caldata.SerialMin);
                    }
                    if (caldata.SerialMax != null)
                    {
                        serial.SetAttribute("max", caldata.SerialMax);
                    }
                    calData.AppendChild(serial);
                    // The element name carries the mode: Replace when Overwrite is set, Merge
                    // otherwise, with the entry name as its text.
                    string replace = caldata.Overwrite ? "Replace" : "Merge";

                    XmlElement calFile = document.CreateElement(replace);
                    string calDataName = calCounter.ToString() + ".xml";
                    calFile.InnerXml = calDataName;
                    // Stored on the entry so CreateZip adds the calibration data under the same
                    // name the index points to; a loaded package is renumbered this way on every
                    // save.
                    caldata.NewFileName = calDataName;
                    calData.AppendChild(calFile);

                    if (caldata.Idax206)
                    {
                        XmlElement idax206 = document.CreateElement("Idax206");
                        calData.AppendChild(idax206);
                    }

                    if (caldata.Idax300)
                    {
                        XmlElement idax300 = document.CreateElement("Idax300");
                        calData.AppendChild(idax300);
                    }

                    update.AppendChild(calData);
                    calCounter++;
                    onceHere = true;
                }
            }
            // The Update element is appended even when it has no CalData children.
            firmware.AppendChild(update);

            if (!onceHere)
            {
                // Reached when no FPGA, system, AMX or CRB path is set and no calibration entry
                // has a stream.
                throw new IOException("Index file is empty.");
            }
            else
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "\t";
                settings.NewLineHandling = NewLineHandling.Replace;
                settings.Encoding = new UTF8Encoding(false);
                // The returned stream is left positioned at its end; UpdateZipFile rewinds it
                // before adding the entry.
                MemoryStream indexStream = new MemoryStream();
                StreamWriter streamWriter = new StreamWriter(indexStream, Encoding.UTF8);
                XmlWriter writer = XmlWriter.Create(streamWriter, settings);
                document.Save(writer);
                writer.Close();
                return indexStream;
            }
        }

        /// <summary>
        /// Create zip file from stream
        /// </summary>
        /// <param name="fileName">Path to archive</param>
        private void CreateZip(string fileName, MemoryStream indexStream)
        {
            // Delete archive if it exists.
            if (File.Exists(fileName))
            {
                // Deleting first means the ZipFile below starts empty, so Save writes a new
                // archive rather than updating an existing one.
                File.Delete(fileName);
            }

            ZipFile updateZip = new ZipFile(fileName);

            // index.xml always comes from the in-memory stream built by CreateIndexXml.
            this.UpdateZipFile(updateZip, indexStream, null, IndexFile, true);
            // For a loaded package (AlreadyExists true), the stream extracted at load time is
            // written. Otherwise the file at the path is read, and an absent file is silently
            // left out.
            this.UpdateZipFile(updateZip, this.SysStream, this.SysPath, SysFile, this.SysAlreadyExists);
            this.UpdateZipFile(updateZip, this.FpgaStream, this.FpgaPath, FpgaFile, FpgaAlreadyExists);
            this.UpdateZipFile(updateZip, this.AmxStream, this.AmxPath, AmxFile, AmxAlreadyExists);
            this.UpdateZipFile(updateZip, this.CrbStream, this.CrbPath, CrbFile, CrbAlreadyExists);

            // Each calibration entry is added under NewFileName, which is only current because
            // Save ran CreateIndexXml just before.
            foreach (FirmwareFileCaldata caldata in this.CalData)
            {
                this.UpdateZipFile(updateZip, caldata.CalStream, caldata.FilePath, caldata.NewFileName, caldata.FileAlreadyExists);
            }

            // Nothing reaches disk until Save; Dispose then releases the archive.
            updateZip.Save();
            updateZip.Dispose();
        }

        /// <summary>
        /// With useStream true the given stream is used as is. With it false the file at path is
        /// read into memory, so the file is not held open. The entry is skipped when that file is
        /// missing or the stream is null.
        /// </summary>
        private void UpdateZipFile(ZipFile zip, Stream stream, string path, string name, bool useStream)
        {
            if (!useStream)
            {
                // File.Exists returns false for a null or empty path, so a payload with no path is
                // skipped here.
                if (!File.Exists(path))
                {
                    return;
                }
                stream = new MemoryStream(File.ReadAllBytes(path));
            }
            if (stream == null)
            {
                return;
            }
            // The entry is placed at the archive root. AddEntry reads from the stream's position,
            // so it is rewound to write the whole stream.
            stream.Position = 0;
            zip.AddEntry(name, stream);
        }

        /// <summary>
        /// Loads firmware file from archive
        /// </summary>
        /// <param name="fileName"></param>
        internal static FirmwareFile LoadZip(string fileName)
        {
            // Test if zip exists and is readable.
            using (FileStream stream = File.OpenRead(fileName))
            {
                // Opening and closing the file first makes a missing or unreadable archive fail
                // with the usual file exception before the zip library reads it.
                stream.Close();
            }

            FirmwareFile firmwareFile = new FirmwareFile();
            using (ZipFile zip = ZipFile.Read(fileName))
            {
                MemoryStream indexStream = new MemoryStream();
                // index.xml is extracted first but parsed last, once the payload streams are in
                // place; an archive without it is not caught here and ends the load with an
                // exception.
                zip[IndexFile].Extract(indexStream);
                indexStream.Position = 0;

                // Sys file
                try
                {
                    // Each payload follows one pattern: the indexer yields null for an absent
                    // entry, Extract then throws NullReferenceException, and the catch leaves the
                    // stream null. A present entry is rewound and checked with
                    // SRecordFile.IsValid; a failed check throws IOException out of LoadZip.
                    firmwareFile.SysStream = new MemoryStream();
                    zip[SysFile].Extract(firmwareFile.SysStream);
                    firmwareFile.SysStream.Position = 0;
                    if (!SRecordFile.IsValid(firmwareFile.SysStream))
                    {
                        throw new IOException("Checksum error occurred when reading system file.");
                    }
                    // Only a present system or FPGA entry marks the loaded package as a core
                    // update.
                    firmwareFile.CoreUpdate = true;
                }
                catch (NullReferenceException)
                {
                    firmwareFile.SysStream = null;
                }

                // Fpga file
                try
                {
                    firmwareFile.FpgaStream = new MemoryStream();
                    zip[FpgaFile].Extract(firmwareFile.FpgaStream);
                    firmwareFile.FpgaStream.Position = 0;
                    if (!SRecordFile.IsValid(firmwareFile.FpgaStream))
                    {
                        throw new IOException("Checksum error occurred when reading FPGA file.");
                    }
                    firmwareFile.CoreUpdate = true;
                }
                catch (NullReferenceException)
                {
                    firmwareFile.FpgaStream = null;
                }

                // Amx file
                try
                {
                    firmwareFile.AmxStream = new MemoryStream();
                    zip[AmxFile].Extract(firmwareFile.AmxStream);
                    firmwareFile.AmxStream.Position = 0;
                    if (!SRecordFile.IsValid(firmwareFile.AmxStream))
                    {
                        firmwareFile.AmxStream = null;
                        throw new IOException("Checksum error occurred when reading AMX file.");
                    }
                }
                catch (NullReferenceException)
                {
                    firmwareFile.AmxStream = null;
                }

                // Crb file
                try
                {
                    firmwareFile.CrbStream = new MemoryStream();
                    zip[CrbFile].Extract(firmwareFile.CrbStream);
                    firmwareFile.CrbStream.Position = 0;
                    if (!SRecordFile.IsValid(firmwareFile.CrbStream))
                    {
                        firmwareFile.CrbStream = null;
                        throw new IOException("Checksum error occurred when reading CRB file.");
                    }
                }
                catch (NullReferenceException)
                {
                    firmwareFile.CrbStream = null;
                }

                // Called inside the using block because calibration streams are extracted from the
                // still-open archive by the names the index lists.
                firmwareFile.ReadIndexXml(indexStream, zip);
            }

            return firmwareFile;
        }

        /// <summary>
        /// Read index.xml stream
        /// </summary>
        /// <param name="stream"></param>
        private void ReadIndexXml(MemoryStream stream, ZipFile zip)
        {
            // Open stream
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With DTD processing prohibited, an index.xml containing a DTD makes reading throw,
            // and no external resources are resolved.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            XPathDocument document = new XPathDocument(XmlReader.Create(stream, readerSettings));
            XPathNavigator nav = document.CreateNavigator();

            // Version
            int version;
            try
            {
                // Any failure, whether a missing attribute, non-numeric text or a value above
                // Version, becomes the same IOException: version 1 is accepted, 2 is rejected.
                version = Int32.Parse(nav.SelectSingleNode("/Firmware/@version").Value, CultureInfo.InvariantCulture);
                if (version > Version)
                {
                    throw new IOException("Invalid version.");
                }
            }
            catch (Exception)
            {
                throw new IOException("Invalid version.");
            }

            // Fpga
            try
            {
                // Each optional field relies on SelectSingleNode returning null for an absent
                // node, so .Value throws and the empty catch keeps the default. A present File
                // element sets the path to the entry name and marks the payload as already in
                // memory, so CreateZip writes the extracted stream.
                this.FpgaPath = nav.SelectSingleNode("/Firmware/Fpga/File").Value;
                this.FpgaAlreadyExists = true;
            }
            catch (NullReferenceException) { }

            // Fpga Rev
            try
            {
                // Rev is read independently of File, so a Rev element alone still sets the
                // revision.
                this.FpgaRev = nav.SelectSingleNode("/Firmware/Fpga/Rev").Value;
            }
            catch (NullReferenceException) { }

            // Sys
            try
            {
                this.SysPath = nav.SelectSingleNode("/Firmware/Sys/File").Value;
                this.SysAlreadyExists = true;
            }
            catch (NullReferenceException) { }

            // Sys Rev
            try
            {
                this.SysRev = nav.SelectSingleNode("/Firmware/Sys/Rev").Value;
            }
            catch (NullReferenceException) { }

            // AMX
            try
            {
                this.AmxPath = nav.SelectSingleNode("/Firmware/AMX/File").Value;
                this.AmxAlreadyExists = true;
            }
            catch (NullReferenceException) { }

            // CRB
            try
            {
                this.CrbPath = nav.SelectSingleNode("/Firmware/CRB/File").Value;
                this.CrbAlreadyExists = true;
            }
            catch (NullReferenceException) { }

            // CalData
            XPathNodeIterator calData = nav.Select("/Firmware/Update/CalData");
            if (calData == null)
            {
                return;
            }

            FirmwareFileCaldata caldata;
            string merge;
            foreach (XPathNavigator this_node in calData)
            {
                caldata = new FirmwareFileCaldata();

                // Serial
                try
                {
                    // A Serial element lacking min or max yields an empty string from
                    // GetAttribute, not null; only a missing Serial element leaves both bounds
                    // null.
                    caldata.SerialMin = this_node.SelectSingleNode("Serial").GetAttribute("min", String.Empty);
                    caldata.SerialMax = this_node.SelectSingleNode("Serial").GetAttribute("max", String.Empty);
                }
                catch (NullReferenceException) { }


                // Merge and Replace
                merge = null;
                // Merge is tested before Replace, so a node holding both is treated as Merge; a
                // node holding neither gets no file path, no stream and FileAlreadyExists false.
                if (this_node.SelectSingleNode("Merge") != null)
                {
                    merge = "Merge";
                    caldata.Overwrite = false;
                }
                else if (this_node.SelectSingleNode("Replace") != null)
                {
                    merge = "Replace";
                    caldata.Overwrite = true;
                }
                if (!String.IsNullOrEmpty(merge))
                {
                    caldata.FilePath = this_node.SelectSingleNode(merge).Value;
                    caldata.CalStream = new MemoryStream();
                    // The entry named in the index must exist in the archive, as a missing one is
                    // not caught here. The extracted stream is left at its end, which
                    // UpdateZipFile corrects by rewinding.
                    zip[caldata.FilePath].Extract(caldata.CalStream);
                    caldata.FileAlreadyExists = true;
                }

                // Idax206
                if (this_node.SelectSingleNode("Idax206") != null)
                {
                    caldata.Idax206 = true;
                }

                // Idax300
                if (this_node.SelectSingleNode("Idax300") != null)
                {
                    caldata.Idax300 = true;
                }

                // Every CalData node is added, including those without Merge or Replace.
                this.CalData.Add(caldata);
            }
        }

    }
}
