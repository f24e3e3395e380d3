using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// The Windows functions the application calls: window activation, disk space, the user's
    /// region and keyboard layout, and the hot key of the keyboard grabber.
    /// </summary>
    internal static class NativeMethods
    {
        #region Disk space

        /// <summary>
        /// Sizes of the disk that holds a folder, in bytes.
        /// </summary>
        internal struct DiskInfo
        {
            /// <summary>
            /// Free bytes that the current user may use.
            /// </summary>
            public ulong FreeBytesAvailable;

            public ulong TotalNumberOfBytes;

            public ulong TotalNumberOfFreeBytes;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// The sizes of the disk that holds the folder (its drive when the folder does not exist
        /// yet); all zero when they can't be read.
        /// </summary>
        internal static DiskInfo GetCurrentDiskInfo(string folder)
        {
            var diskInfo = new DiskInfo();
            string directory = Directory.Exists(folder) ? folder : Path.GetPathRoot(folder);
            if (!GetDiskFreeSpaceEx(directory, out diskInfo.FreeBytesAvailable, out diskInfo.TotalNumberOfBytes, out diskInfo.TotalNumberOfFreeBytes))
            {
                Global.Log.Warn("GetCurrentDiskInfo: GetDiskFreeSpaceEx failed for " + directory + ", error " + Marshal.GetLastWin32Error());
                diskInfo = new DiskInfo();
            }
            return diskInfo;
        }

        #endregion

        #region Windows

        private const int SwRestore = 9;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        /// <summary>
        /// Restores the window if it is minimized and makes it the foreground window.
        /// </summary>
        internal static void BringToForeground(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            if (IsIconic(handle))
            {
                ShowWindow(handle, SwRestore);
            }
            SetForegroundWindow(handle);
            window.Activate();
        }

        #endregion

        #region Region and keyboard

        /// <summary>
        /// The kinds of geographical location of GetUserGeoID.
        /// </summary>
        internal enum GeoClass
        {
            Nation = 16,
            Region = 14
        }

        [DllImport("kernel32.dll")]
        internal static extern int GetUserGeoID(GeoClass geoClass);

        [DllImport("kernel32.dll")]
        internal static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetGeoInfo(int location, int geoType, StringBuilder lpGeoData, int cchData, int langId);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetKeyboardLayout(uint idThread);

        #endregion

        #region Hot key

        internal const int WmHotKey = 0x0312;
        internal const uint ModAlt = 0x0001;
        internal const uint ModControl = 0x0002;
        internal const uint ModShift = 0x0004;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        #endregion
    }
}
