/*
 * Loads a firmware package for COM callers, using the configured default archive in the
 * application directory when no path is given.
 */
using System;
using System.Windows.Forms;
using MixCommon;
using System.Runtime.InteropServices;
using MixFirmware.Properties;

namespace MixFirmware
{
    /// <summary>
    /// COM visible interface wrapper class.
    /// To be used by external unmanaged applications.
    /// </summary>
    [GuidAttribute("6EF8E7BD-C7A6-45DE-9AC7-FCEB97116494")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    public class FirmwareReader : IFirmwareReader
    {
        public IFirmwareFile CheckVersion([MarshalAs(UnmanagedType.BStr)] string archive)
        {
            if (String.IsNullOrEmpty(archive))
            {
                // The base directory is joined with the FirmwareArchive setting; LoadZip then
                // throws on a missing file, failed checksum or unsupported index version.
                archive = AppDomain.CurrentDomain.BaseDirectory + Settings.Default.FirmwareArchive;
            }

            return FirmwareFile.LoadZip(archive);
        }
    }
}
