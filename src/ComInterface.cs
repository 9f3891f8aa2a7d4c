using System;
using System.Runtime.InteropServices;

namespace MixFirmware
{
    /// <summary>
    /// FirmwareUpdateWizard interface.
    /// </summary>
    [ComVisible(true), Guid("2FE75FF4-640A-41D5-8789-73D8C476E7CD")]
    public interface IInstrumentWizard
    {
        /// <summary>
        /// These GUIDs identify the interfaces to COM clients. Changing a GUID, or adding, removing
        /// or reordering members, breaks clients already built against them. The owner is a raw
        /// window handle.
        /// </summary>
        bool Show(IntPtr owner, string portName, string archive, bool serviceMode, FirmwareLog log);
    }

    /// <summary>
    /// COM interface for exposing firmware attributes.
    /// </summary>
    [Guid("835C3142-EBF1-43B0-93F5-AD91AC95131A"), ComVisible(true)]
    public interface IFirmwareFile
    {
        /// <summary>
        /// Fpga version is a human readable version of the format tt.rrrr.yyww,
        /// where tt = two digit type number, rrrr = 0000 (reserved), yy is the last
        /// two digits of the year the firmware was build and ww is the work week number.
        /// E.g. "09.0000.1024".
        /// </summary>
        string FpgaRev { get; set; }

        /// <summary>
        /// Firmware version, reported by the AMX, in a human readable format "rrrrbbb.yyww",
        /// where rrrr = 0000 (reserved), bbb = 000 (reserved), yy is the last two digits of the
        /// year the firmware was built and ww is the work week number.
        /// E.g. "00000000.1024".
        /// </summary>
        string SysRev { get; set; }
    }

    /// <summary>
    /// COM interface for setting the logging callback.
    /// </summary>
    [ComVisible(true), Guid("0DDE6F5D-7CF8-405B-84C6-7423B6AB530E")]
    public interface IFirmwareLog
    {
        /// <summary>
        /// Both pointers cross COM as raw IntPtr values.
        /// </summary>
        void SetCallback(IntPtr funcPtr, IntPtr thisCall);
    }

    /// <summary>
    /// COM interface for reading the versions in a firmware archive.
    /// </summary>
    [Guid("FEB6AA46-5247-4396-9FE6-6494FC46C883"), ComVisible(true)]
    public interface IFirmwareReader
    {
        /// <summary>
        /// The archive path is passed as given. The versions come back through IFirmwareFile.
        /// </summary>
        IFirmwareFile CheckVersion(string archive);
    }
}
