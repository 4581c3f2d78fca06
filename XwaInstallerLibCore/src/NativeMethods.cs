/*
 * Declares three Win32 calls by P/Invoke: the shell's byte-size formatter, and the kernel32 pair
 * that gives the process a new console and frees it again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace XwaInstallerLibCore
{
    static class NativeMethods
    {
        /// <summary>
        /// Writes a size as Windows shows it, for example 2400016 as "2.28 MB".
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrFormatByteSizeW")]
        public static extern IntPtr StrFormatByteSize(long fileSize, StringBuilder buffer, int bufferSize);

        /// <summary>
        /// SetLastError lets a caller read the failure code through Marshal.GetLastWin32Error after
        /// a false result.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FreeConsole();
    }
}
