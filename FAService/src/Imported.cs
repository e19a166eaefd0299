using System;
using System.Runtime.InteropServices;

namespace flashaccel
{
    /// <summary>
    /// kernel32 calls for reading a volume's disk extents. Off Windows every call fails, and the
    /// caller's catch gives no drive letters.
    /// </summary>
    internal static class Imported
    {
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Opens a volume device such as \\.\Volume{x} for queries; IntPtr.Zero on failure, with the
        /// error left for Marshal.GetLastWin32Error.
        /// </summary>
        public static IntPtr OpenFile(string deviceid)
        {
            IntPtr handle = CreateFile(deviceid, 0, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            return (handle == new IntPtr(-1)) ? IntPtr.Zero : handle;
        }
    }

    internal static class DevConst
    {
        /// <summary>
        /// CTL_CODE(IOCTL_VOLUME_BASE 'V', 0, METHOD_BUFFERED, FILE_ANY_ACCESS).
        /// </summary>
        public const uint IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
    }
}
