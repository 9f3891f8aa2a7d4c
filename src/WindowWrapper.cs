using System;
using System.Security.Permissions;
using System.Windows.Forms;

namespace MixFirmware
{
    /// <summary>
    /// Handle owning windows when using IWin32 interface.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Lets a raw window handle, such as an owner passed in over COM, be used as an
        /// IWin32Window owner. The handle is only stored, never released.
        /// </summary>
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }

        IntPtr _hwnd;
    }
}
