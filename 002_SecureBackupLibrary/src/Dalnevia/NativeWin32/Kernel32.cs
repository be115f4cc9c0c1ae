/*
 * Declares kernel32 calls for files, folders, file finding and disk space, together with the flag
 * values they take. Two helpers join the pairs of 32-bit halves that Win32 returns into one 64-bit
 * value. Calls declared with SetLastError keep their error code for Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
namespace Dalnevia.NativeWin32
{
    /// <summary>
    /// Only static P/Invoke declarations of kernel32, so the class is never instantiated.
    /// </summary>
    public abstract class Kernel32
    {
        /// <summary>
        /// A Flags enum, so access rights can be combined with |.
        /// </summary>
        [Flags]
        public enum FILE_ACCESS : uint
        {
            FILE_APPEND_DATA = 0x0004,
            FILE_GENERIC_READ = 0x00120089,
            FILE_ALL_ACCESS = 0x001F01FF
        }
        public enum CREATION_DISPOSITION : uint
        {
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4
        }
        [Flags]
        public enum FILE_SHARE : uint
        {
            FILE_SHARE_READ = 0x00000001
        }

        /// <summary>
        /// On failure the returned handle is -1, the value User32.INVALID_HANDLE_VALUE_IntPtr
        /// holds; a valid handle is released with FindClose.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool DeleteFile(string lpFileName);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool RemoveDirectory(string lpPathName);
        /// <summary>
        /// With bFailIfExists true the copy fails when the destination already exists; with false
        /// it overwrites the destination.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, bool bFailIfExists);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);
        /// <summary>
        /// Returns -1 when the attributes can't be read, for example for a missing path.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetFileAttributes(string lpFileName);
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SetFileAttributes(string lpFileName, int dwFileAttributes);
        /// <summary>
        /// The SafeFileHandle closes the handle when it is disposed, so CloseHandle is not called
        /// on it.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, FILE_ACCESS dwDesiredAccess, FILE_SHARE dwShareMode,
            IntPtr lpSecurityAttributes, CREATION_DISPOSITION dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);
        [DllImport("kernel32", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// lpFreeBytesAvailable counts only what the calling user may use, which quotas can make
        /// smaller than lpTotalNumberOfFreeBytes.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
        [DllImport("kernel32")]
        public static extern int GetLastError();

        /// <summary>
        /// A FILETIME counts 100 ns intervals since 1601 (UTC): the result is in local time.
        /// </summary>
        public static DateTime FILETIMEToDateTime(FILETIME fileTime)
        {
            // The high half is widened to long before the 32-bit shift, since shifting an int by
            // 32 leaves it unchanged. The low half goes through uint so that a set top bit is not
            // sign-extended over the high half. Example: high 1 and low 0x80000000 give
            // 6442450944.
            return DateTime.FromFileTime(((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }

        public static long FileSizeToLong(uint high, uint low)
        {
            // Example: high 1 and low 5 give 4294967296 + 5 = 4294967301.
            return ((long)high << 32) | low;
        }
    }
}
