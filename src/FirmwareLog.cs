/*
 * Lets unmanaged callers receive log lines: SetCallback turns a native function pointer into a
 * managed delegate and wraps it in a FirmwareConsole, which forwards each logged line through
 * IConsole to that native function.
 */
using System;
using System.Runtime.InteropServices;
using MixCommon;

namespace MixFirmware
{
    [ComVisibleAttribute(true),
    ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("72FFD1ED-B7ED-4481-83EE-08F3AD2ECCEB")]
    public class FirmwareLog : IFirmwareLog
    {
        public FirmwareConsole Console
        {
            get;
            set;
        }

        public void SetCallback(IntPtr funcPtr, IntPtr thisCall)
        {
            this.Console = new FirmwareConsole(funcPtr, thisCall);
        }
    }

    /// <summary>
    /// IConsole implementation to wrap managed code for unmanaged dlls
    /// </summary>
    public class FirmwareConsole : IConsole
    {
        /// <summary>
        /// The native function must use cdecl and takes the line as a BSTR plus the opaque pointer
        /// given to SetCallback, which is passed back unchanged on every call so the caller can
        /// find its own object.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LogDelegate([MarshalAs(UnmanagedType.BStr)] string line, IntPtr thisCall);
        private LogDelegate logCallback;
        private IntPtr thisCall;
        
        public FirmwareConsole(IntPtr funcPtr, IntPtr thisCall)
        {
            this.thisCall = thisCall;

            // convert callback
            this.logCallback = Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(LogDelegate)) as LogDelegate;
        }

        public void Log(string line)
        {
            this.logCallback(line, this.thisCall);
        }

        /// <summary>
        /// Single bytes are ignored; only whole lines reach the native callback.
        /// </summary>
        public void Log(byte b) { }
    }
}
