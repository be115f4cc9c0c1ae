using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Dalnevia.NativeWin32.IO
{
    /// <summary>
    /// Supporta i long filename File, Directory
    /// </summary>
    public class FileSystemLongNames
    {
        /// <summary>
        /// This is a field-by-field copy of the struct, so each entry added to fullInfo is
        /// independent of the findData variable that FindNextFile keeps overwriting.
        /// </summary>
        static WIN32_FIND_DATA Copy(WIN32_FIND_DATA original)
        {
            WIN32_FIND_DATA returnThis = new WIN32_FIND_DATA();
            returnThis.cAlternate = original.cAlternate;
            returnThis.cFileName = original.cFileName;
            returnThis.dwFileAttributes = original.dwFileAttributes;
            returnThis.dwReserved0 = original.dwReserved0;
            returnThis.dwReserved1 = original.dwReserved1;
            returnThis.ftCreationTime = original.ftCreationTime;
            returnThis.ftLastAccessTime = original.ftLastAccessTime;
            returnThis.ftLastWriteTime = original.ftLastWriteTime;
            returnThis.nFileSizeHigh = original.nFileSizeHigh;
            returnThis.nFileSizeLow = original.nFileSizeLow;
            return returnThis;
        }

        /// <summary>
        /// Converts the directory name if it has the \\?\ or \\?\UNC\ prefix
        /// </summary>
        /// <param name="dir">fullpath to the directory</param>
        /// <returns></returns>
        static string CheckUnicodeDir(string dir)
        {
            // Both "\\?\" and "\\?\UNC\" paths start with "\\?\", so this first test catches both
            // and the UNC test below never matches on its own. The order still matters: the plain
            // "\\" test must come after them, or an already-prefixed path would be wrapped a
            // second time.
            if (dir.StartsWith(@"\\?\"))
                return dir;
            //It's a UNC name
            else if (dir.StartsWith(@"\\?\UNC\"))
                return dir;
            else if (dir.StartsWith(@"\\"))
                return @"\\?\UNC\" + dir.Substring(2);
            else if (dir.EndsWith(@":\") && dir.Length == 3)
                return dir;
            else
                return dir = @"\\?\" + dir;

        }

        /// <summary>
        /// Searches a directory for subdirectories and returns their names
        /// </summary>
        /// <param name="dirName">Directory to search</param>
        /// <param name="recursive">true to look into subdirectories also</param>
        /// <param name="files">true if the search should return matching files.</param>
        /// <param name="directories">true if the search should return matching directories</param>
        /// <returns></returns>
        public static string[] FindFilesAndDirectories(string dirName, bool recursive, bool files, bool directories)
        {
            List<WIN32_FIND_DATA> fullInfo = null;
            return FindFilesAndDirectories(dirName, recursive, files, directories, ref fullInfo);
        }


        /// <summary>
        /// Searches a directory for subdirectories and returns their names
        /// </summary>
        /// <param name="dirName">Directory to search</param>
        /// <param name="recursive">true to look into subdirectories also</param>
        /// <param name="files">true if the search should return matching files.</param>
        /// <param name="directories">true if the search should return matching directories</param>
        /// <param name="fullInfo">list of WIN32_FIND_DATAs for each found item. This is a complete
        /// WIN API class that has all info that Kernel32 can safely export</param>
        /// <returns></returns>
        public static string[] FindFilesAndDirectories(string dirName,
            bool recursive, bool files, bool directories, ref List<WIN32_FIND_DATA> fullInfo)
        {
            string searchdir = CheckUnicodeDir(dirName);
            // The trailing separator is needed so that appending "*" lists the folder's contents
            // instead of matching the folder itself.
            if (!searchdir.EndsWith(@"\")) searchdir += @"\";




            List<string> foundItems = new List<string>();
            WIN32_FIND_DATA findData;
            IntPtr findHandle = Kernel32.FindFirstFile(searchdir + "*", out findData);

            // When FindFirstFile fails, for example on a missing or unreadable folder, the result
            // is simply an empty array; no error is reported to the caller.
            if (findHandle != User32.INVALID_HANDLE_VALUE_IntPtr)
            {
                bool found;
                do
                {
                    string currentFile = findData.cFileName;

                    if ((findData.dwFileAttributes & (int)FileAttributes.Directory) != 0)
                    {
                        // The "." and ".." entries have to be skipped, or the recursion would loop
                        // on itself and climb into the parent.
                        if (currentFile != "." && currentFile != "..")
                        {
                            // Returned names are built from the caller's dirName without the
                            // "\\?\" prefix; only the search path carries it.
                            if (directories)
                            {
                                // Add the directory
                                foundItems.Add(Path.Combine(dirName, currentFile));

                                // fullInfo stays parallel to the returned names, one entry per
                                // item in the same order, because each recursive call adds its
                                // entries before its names are appended here.
                                if (fullInfo != null)
                                    fullInfo.Add(Copy(findData));

                            }

                            if (recursive)
                            {
                                // Recurse into this directory
                                string[] returnValues =
                                    FindFilesAndDirectories(Path.Combine(dirName, currentFile),
                                    recursive, files, directories, ref fullInfo);

                                foundItems.AddRange(returnValues);
                            }
                        }

                    }
                    else
                    {
                        // It's a file.
                        if (files)
                        {
                            foundItems.Add(Path.Combine(dirName, currentFile));
                            if (fullInfo != null)
                                fullInfo.Add(Copy(findData));
                        }

                    }

                    // Find next item;

                    found = Kernel32.FindNextFile(findHandle, out findData);
                }
                while (found);
            }

            // FindClose is also reached when the handle is invalid.
            Kernel32.FindClose(findHandle);

            return foundItems.ToArray();
        }



        /// <summary>
        /// Retrieval WIN32_FIND file data
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static WIN32_FIND_DATA GetFileInfo(string file) {

            // If the file is not found, the handle is invalid and the returned struct stays
            // zero-filled, so callers cannot tell a missing file from an empty one.
            WIN32_FIND_DATA findData = new WIN32_FIND_DATA();

            file = CheckUnicodeDir(file);
            IntPtr findHandle = Kernel32.FindFirstFile(file, out findData);
            Kernel32.FindClose(findHandle);

            return findData;
        }






        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="fileName">full path of file to delete. Long filenames supported.</param>
        /// <returns></returns>
        public static bool DeleteFile(string fileName)
        {
            fileName = CheckUnicodeDir(fileName);
            return Kernel32.DeleteFile(fileName);
        }


        /// <summary>
        /// Deletes a directory.
        /// </summary>
        /// <param name="path">full path of directory to delete. Long filenames supported.</param>
        /// <returns></returns>
        public static bool DeleteDirectory(string path)
        {
            path = CheckUnicodeDir(path);
            return Kernel32.RemoveDirectory(path);
        }

        /// <summary>
        /// Copies a file
        /// </summary>
        /// <param name="fileNameSrc">source. Long filenames are allowed</param>
        /// <param name="fileNameDst">destination. Long filenames are allowed</param>
        /// <param name="overwrite">true if overwritting is allowed</param>
        /// <returns></returns>
        public static bool CopyFile(string fileNameSrc, string fileNameDst, bool overwrite)
        {
            fileNameSrc = CheckUnicodeDir(fileNameSrc);
            fileNameDst = CheckUnicodeDir(fileNameDst);
            // The Win32 third argument means "fail if the file exists", so it is the inverse of
            // overwrite.
            return Kernel32.CopyFile(fileNameSrc, fileNameDst, !overwrite);
        }

        /// <summary>
        /// Moves of renames a file
        /// </summary>
        /// <param name="fileNameSrc">source. Long filenames are allowed.</param>
        /// <param name="fileNameDst">destination</param>
        /// <returns></returns>
        public static bool MoveFile(string fileNameSrc, string fileNameDst)
        {
            fileNameSrc = CheckUnicodeDir(fileNameSrc);
            fileNameDst = CheckUnicodeDir(fileNameDst);

            return Kernel32.MoveFile(fileNameSrc, fileNameDst);
        }



        /// <summary>
        /// Creates a new directory
        /// </summary>
        /// <param name="path">name of the directory to be created</param>
        /// <returns></returns>
        public static bool CreateDirectory(string path)
        {
            path = CheckUnicodeDir(path);
            return Kernel32.CreateDirectory(path, IntPtr.Zero);
        }




        public static int GetFileAttributes(string path)
        {
            path = CheckUnicodeDir(path);
            return Kernel32.GetFileAttributes(path);
        }


        public static int SetFileAttributes(string filename, int attributes)
        {
            filename = CheckUnicodeDir(filename);
            return Kernel32.SetFileAttributes(filename, attributes);
        }



        /// <summary>
        /// Throws Win32Exception.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="fileAccess"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileShare"></param>
        /// <returns></returns>
        public static SafeFileHandle CreateFile(string filename, Kernel32.FILE_ACCESS fileAccess, Kernel32.CREATION_DISPOSITION fileMode, Kernel32.FILE_SHARE fileShare)
        {
            filename = CheckUnicodeDir(filename);
            SafeFileHandle handle = Kernel32.CreateFile(filename, fileAccess, fileShare, IntPtr.Zero, fileMode, 0, IntPtr.Zero);
            // The last error has to be read right after the native call, before any other call can
            // overwrite it.
            int error = Marshal.GetLastWin32Error();
            if (handle.IsInvalid)
            {
                throw new Win32Exception(error);
            }

            return handle;
        }

    }
}
