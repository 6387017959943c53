using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace Autodesk.SmartMonkey.API.Util
{
    /// <summary>
    /// Layout of the native data block passed with a WM_COPYDATA window message: cbData is the byte
    /// count of the buffer at lpData.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// Each string is marshalled inline as a fixed 256-character buffer; longer values are cut off.
    /// With CharSet.Auto the character size follows the platform, so both processes must agree on
    /// it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct CentralFileStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string CentralFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ProjectId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string CentralModelId;
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms679347(v=vs.85).aspx
    /// </summary>
    public struct FLASHWINFO
    {
        /// <summary>
        /// The size of the structure in bytes.
        /// </summary>
        public UInt32 cbSize;
        /// <summary>
        /// A Handle to the detail.Window to be flashed. The detail.Window can be either opened or minimized.
        /// </summary>
        public IntPtr hwnd;
        /// <summary>
        /// The Flash Status.
        /// </summary>
        public UInt32 dwFlags;
        /// <summary>
        /// The number of times to Flash the detail.Window.
        /// </summary>
        public UInt32 uCount;
        /// <summary>
        /// The rate at which the Window is to be flashed, in milli-seconds. If Zero, the function uses the default cursor blink rate.
        /// </summary>
        public UInt32 dwTimeout;
    }
}
