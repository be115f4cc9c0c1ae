/*
 * Static helpers that choose, filter and handle files for backup jobs, with almost every operation
 * offered in two forms picked by FileManagerType: Win32 calls through FileSystemLongNames and
 * Kernel32, or the .NET System.IO classes. SelectFiles first gathers the folders, then lists each
 * folder's files and narrows them in three stages (name masks, last write age, archive bit). Each
 * stage removes entries in place from a DynamicArray and, for Win32, from a parallel list of find
 * records that must stay index-aligned with it. Name masks are '|'-separated lists tested
 * case-insensitively by MatchFile_FilenameMask. The other members wrap single file operations,
 * turn the option enums into Italian labels and expand date placeholders in text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using Dalnevia;
using Microsoft.Win32.SafeHandles;
using Dalnevia.NativeWin32;
using Dalnevia.NativeWin32.IO;

namespace SecureBackupLibrary
{
    /// <summary>
    /// The class has no fields and every member is static, so no call depends on an earlier one and
    /// callers share no state.
    /// </summary>
    public class FileSupport
    {
        #region - METODI -

        /// <summary>
        /// Returns the labels of the five usable time references in enum order, Now first and
        /// FirstOfYear last; DontUse is not offered.
        /// </summary>
        public static string[] GetEnumList_TimeReference()
        {
            string[] values = new string[5];
            values[0] = ToString(EAge_TimeReference.Now);
            values[1] = ToString(EAge_TimeReference.Midnight);
            values[2] = ToString(EAge_TimeReference.FirstOfWeek);
            values[3] = ToString(EAge_TimeReference.FirstOfMonth);
            values[4] = ToString(EAge_TimeReference.FirstOfYear);

            return values;
        }

        /// <summary>
        /// Maps each time reference to its Italian label; the same text is what
        /// GetEnumList_TimeReference fills its array with.
        /// </summary>
        public static string ToString(EAge_TimeReference timeReference)
        {
            switch (timeReference)
            {
                case EAge_TimeReference.DontUse: return "Non usare";
                case EAge_TimeReference.Now: return "Ora";
                case EAge_TimeReference.Midnight: return "Mezzanotte";
                case EAge_TimeReference.FirstOfWeek: return "Inizio settimana";
                case EAge_TimeReference.FirstOfMonth: return "Inizio mese";
                case EAge_TimeReference.FirstOfYear: return "Inizio anno";
                // Any value outside the six handled ones throws instead of returning a label, so a
                // new enum member needs its own case here.
                default: throw new System.Exception(timeReference + " non gestito");
            }
        }

        /// <summary>
        /// Italian label for the three archive flag choices; other values throw, as in the time
        /// reference overload.
        /// </summary>
        public static string ToString(EFileFlag archiveFlag)
        {
            switch (archiveFlag)
            {
                case EFileFlag.DontUse: return "Non usare";
                case EFileFlag.Checked: return "Impostato";
                case EFileFlag.Unchecked: return "Non impostato";
                default: throw new System.Exception(archiveFlag + " non gestito");
            }
        }

        /// <summary>
        /// Tests a name against one mask: the mask is cut at each '*' and every fragment must
        /// appear in the name, in mask order and without overlapping, but anywhere, since the
        /// name's start is not anchored. A trailing "$" also demands that the name end with the
        /// last fragment. For example "C:\Data\Notes.TXT" against "*.txt$" becomes
        /// "c:\data\notes.txt" and ".txt", which is found at index 13, and the name ends with it,
        /// so the result is true.
        /// </summary>
        protected static bool MatchFile_FilenameMask(string filename, string mask)
        {
            // Both sides are lowered, so matching ignores case: "*.TXT" and "*.txt" select the
            // same files.
            string f = filename.ToLower();
            string m = mask.ToLower();
            bool result = true;

            // The end marker is removed before splitting so that "$" is not searched for as text;
            // the original mask is checked again further down to apply it.
            if (m.EndsWith("$"))
                m = m.Substring(0, m.Length - 1);
            
            int fLength = -1;
            // Empty pieces are dropped, so "**" behaves like "*", and a mask of only stars gives
            // no fragments, which leaves result true and matches every name.
            string[] maskSplit = m.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
            
            for (int i = 0; i < maskSplit.Length; i++)
            {
                // Each search starts just after the end of the previous fragment's match.
                // This is what makes fragments count only in mask order, without overlapping:
                // "a*b" matches "xaxb" but not "xbxa".
                fLength = f.IndexOf(maskSplit[i], fLength+1);
                
                if (fLength < 0)
                {
                    result = false;
                    break;
                }
                // fLength now points at the last character of the match. For "ab*c" on "abc", "ab"
                // is found at 0, fLength becomes 0 + 2 - 1 = 1, and "c" is searched from 2, where
                // it is found.
                fLength += maskSplit[i].Length - 1;
            }

            // The original mask is tested because m has lost its "$". With no fragments the anchor
            // has nothing to test and the earlier true stands.
            if (result && mask.EndsWith("$") && maskSplit.Length > 0)
            {                
                result = f.EndsWith(maskSplit[maskSplit.Length - 1]);
            }

            return result;
        }

        /// <summary>
        /// Tells whether one file passes the age window. A minimum age keeps the file only if it
        /// was last written before its reference time, and a maximum age only if it was written
        /// after its reference. DontUse on either side switches that side off, and with both off
        /// the result is true.
        /// </summary>
        public static bool MatchFile_NET(System.IO.FileInfo file, Parameter_Age minAge, Parameter_Age maxAge)
        {
            bool result = true;
            DateTime reference;

            // The reference comes from two Age helpers: first the base date for the chosen
            // reference, then the configured span applied to it.
            if (minAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(minAge.Value_Reference);
                reference = minAge.Value_Age.AddTimeSpan(reference, true);

                try
                {
                    result = file.LastWriteTime < reference;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    DateTime now = DateTime.Now;
                    file.LastWriteTime = now;
                    result = file.LastWriteTime < reference;
                }
            }

            // The maximum side is checked only while result is still true, so a file that already
            // failed the minimum side is not read again.
            if (result && maxAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(maxAge.Value_Reference);
                reference = maxAge.Value_Age.AddTimeSpan(reference, true);

                try
                {
                    result = file.LastWriteTime > reference;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    DateTime now = DateTime.Now;
                    file.LastWriteTime = now;
                    result = file.LastWriteTime > reference;
                }
            }

            return result;
        }

        /// <summary>
        /// Same age rule as the .NET version, but it reads the time from an already collected find
        /// record and avoids a second call to the file system. fullPath is the record's file, which
        /// gets the stamp when its time cannot be read.
        /// </summary>
        public static bool MatchFile_WIN32(string fullPath, WIN32_FIND_DATA file, Parameter_Age minAge, Parameter_Age maxAge)
        {
            // Start from true so that a file passes when both age limits are DontUse.
            bool result = true;
            DateTime reference;

            if (minAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(minAge.Value_Reference);
                reference = minAge.Value_Age.AddTimeSpan(reference, true);

                try
                {
                    // FILETIMEToDateTime converts the time stored in the find record; only this
                    // conversion is guarded by the catch below.
                    result = Kernel32.FILETIMEToDateTime(file.ftLastWriteTime) < reference;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // The new time is written through fullPath and compared directly as now,
                    // without reading the file again.
                    DateTime now = DateTime.Now;
                    System.IO.File.SetLastWriteTime(fullPath, now);
                    result = now < reference;
                }
            }

            if (result && maxAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(maxAge.Value_Reference);
                reference = maxAge.Value_Age.AddTimeSpan(reference, true);

                try
                {
                    result = Kernel32.FILETIMEToDateTime(file.ftLastWriteTime) > reference;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    DateTime now = DateTime.Now;
                    System.IO.File.SetLastWriteTime(fullPath, now);
                    result = now > reference;
                }
            }

            return result;
        }

        /// <summary>
        /// List form of the age filter for FileInfo entries: files outside the window are removed
        /// from fileList in place, and nothing is returned.
        /// </summary>
        public static void MatchFile_NET(Dalnevia.Collections.Generic.DynamicArray<System.IO.FileInfo> fileList, Parameter_Age minAge, Parameter_Age maxAge)
        {
            DateTime reference;
            int fileListCount;

            if (minAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(minAge.Value_Reference);
                reference = minAge.Value_Age.AddTimeSpan(reference, true);
                fileListCount = fileList.Count;
                
                // Walking from the end lets RemoveAt drop entry i without shifting the entries
                // still to be visited.
                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    try
                    {
                        // The minimum pass removes files written after the reference; a time
                        // exactly equal to the reference stays in the list.
                        if (fileList[i].LastWriteTime > reference)
                            fileList.RemoveAt(i);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        // As in the single file form, an unreadable time is replaced on disk by
                        // now, and the file is judged with that value.
                        DateTime now = DateTime.Now;
                        fileList[i].LastWriteTime = now;
                        if (now > reference)
                            fileList.RemoveAt(i);
                    }
                }
            }

            // The maximum pass runs on whatever the minimum pass left, whether or not the minimum
            // side was used.
            if (maxAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(maxAge.Value_Reference);
                reference = maxAge.Value_Age.AddTimeSpan(reference, true);
                // Count is read again because the minimum pass may have shortened the list.
                fileListCount = fileList.Count;
                
                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    try
                    {
                        if (fileList[i].LastWriteTime < reference)
                            fileList.RemoveAt(i);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = DateTime.Now;
                        fileList[i].LastWriteTime = now;
                        if (now < reference)
                            fileList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Same age filter for plain paths; every entry costs a separate GetLastWriteTime call on
        /// the file system.
        /// </summary>
        public static void MatchFile_NET(Dalnevia.Collections.Generic.DynamicArray<string> fileList, Parameter_Age minAge, Parameter_Age maxAge)
        {
            DateTime reference;
            int fileListCount;

            if (minAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(minAge.Value_Reference);
                reference = minAge.Value_Age.AddTimeSpan(reference, true);
                fileListCount = fileList.Count;

                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    try
                    {
                        // GetLastWriteTime is the call guarded here; other exceptions, such as for
                        // a path that cannot be read, leave this method.
                        if (System.IO.File.GetLastWriteTime(fileList[i]) > reference)
                            fileList.RemoveAt(i);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = DateTime.Now;
                        // The path itself is used to stamp the file with the current time before
                        // it is compared.
                        System.IO.File.SetLastWriteTime(fileList[i], now);
                        if (now > reference)
                        {
                            fileList.RemoveAt(i);
                        }
                    }
                }
            }

            if (maxAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(maxAge.Value_Reference);
                reference = maxAge.Value_Age.AddTimeSpan(reference, true);
                fileListCount = fileList.Count;
                
                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    try
                    {
                        // The maximum pass removes paths written before the reference, keeping
                        // only newer ones.
                        if (System.IO.File.GetLastWriteTime(fileList[i]) < reference)
                            fileList.RemoveAt(i);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = DateTime.Now;
                        System.IO.File.SetLastWriteTime(fileList[i], now);
                        if (now < reference)
                        {
                            fileList.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Age filter over a path list and its parallel list of find records: index i in both must
        /// describe the same file, and every removal is made in both to keep that pairing.
        /// </summary>
        public static void MatchFile_WIN32(Dalnevia.Collections.Generic.DynamicArray<string> fileList, List<WIN32_FIND_DATA> fileListInfo, Parameter_Age minAge, Parameter_Age maxAge)
        {
            DateTime reference;
            int fileListCount;

            if (minAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(minAge.Value_Reference);
                reference = minAge.Value_Age.AddTimeSpan(reference, true);
                fileListCount = fileList.Count;

                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    try
                    {
                        // The time is read from the stored find record, so no further call is made
                        // to the file system for files whose time converts.
                        if (Kernel32.FILETIMEToDateTime(fileListInfo[i].ftLastWriteTime) > reference)
                        {
                            // fileList and fileListInfo lose the same index together; removing
                            // from only one would shift every later pairing.
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = DateTime.Now;
                        // The path from fileList is used to stamp the file when its recorded time
                        // cannot be converted.
                        System.IO.File.SetLastWriteTime(fileList[i], now);
                        if (now > reference)
                        {                            
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                }
            }

            if (maxAge.Value_Reference != EAge_TimeReference.DontUse)
            {
                reference = Age.GetDateReference(maxAge.Value_Reference);
                reference = maxAge.Value_Age.AddTimeSpan(reference, true);
                // Count is taken again after the minimum pass, since both lists may have shrunk.
                fileListCount = fileList.Count;

                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    try
                    {
                        if (Kernel32.FILETIMEToDateTime(fileListInfo[i].ftLastWriteTime) < reference)
                        {
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = DateTime.Now;
                        System.IO.File.SetLastWriteTime(fileList[i], now);
                        if (now < reference)
                        {
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies include and then exclude masks to FileInfo entries. With includes set, a file
        /// stays only if at least one include mask matches; then any file matching an exclude mask
        /// is dropped. An empty mask value skips that side entirely.
        /// </summary>
        public static void MatchFile_NET(Dalnevia.Collections.Generic.DynamicArray<System.IO.FileInfo> fileList, Parameter_MaskFilename includeMask, Parameter_MaskFilename excludeMask)
        {
            string[] masks;
            int masksCount, fileListCount;
            bool result;
            int lastindexOfDirectorySeparator;
            int lastindexOfDot;
            int lastindexOfStar;
            string path;

            #region - include mask -

            // Masks are separated by '|', and empty pieces such as those from "a||b" are ignored.
            if (includeMask.Value != "")
            {
                masks = includeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    fileListCount = fileList.Count;

                    for (int i = fileListCount - 1; i >= 0; i--)
                    {
                        // result starts false so that a file matching none of the masks is treated
                        // as not matched.
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            path = masks[j];

                            // A mask whose last '.' lies in the last path segment and after every
                            // '*' gets the end marker: "*.txt" becomes "*.txt$" and must end the
                            // name, while "*.t*", "report.*" and "docs\*" stay unanchored.
                            lastindexOfDirectorySeparator = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            lastindexOfDot = path.LastIndexOf(".");
                            if (lastindexOfDot > lastindexOfDirectorySeparator)
                            {
                                lastindexOfStar = path.LastIndexOf("*");
                                if (lastindexOfStar < lastindexOfDot)
                                    path += "$";
                            }

                            // The whole path is tested, not just the file name, so a mask "backup"
                            // also matches every file inside a folder whose path contains
                            // "backup".
                            result |= MatchFile_FilenameMask(fileList[i].FullName, path);

                            // One matching mask is enough, so the remaining masks are not tried.
                            if (result)
                            {
                                break;
                            }
                        }

                        // Include side: files matched by no include mask are removed.
                        if (!result)
                            fileList.RemoveAt(i);
                    }
                }
            }

            #endregion

            #region - exclude mask -

            // The exclude pass only sees files that survived the include pass.
            if (excludeMask.Value != "")
            {
                masks = excludeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    fileListCount = fileList.Count;

                    for (int i = fileListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            path = masks[j];

                            lastindexOfDirectorySeparator = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            lastindexOfDot = path.LastIndexOf(".");
                            if (lastindexOfDot > lastindexOfDirectorySeparator)
                            {
                                lastindexOfStar = path.LastIndexOf("*");
                                if (lastindexOfStar < lastindexOfDot)
                                    path += "$";
                            }

                            result |= MatchFile_FilenameMask(fileList[i].FullName, path);

                            if (result)
                            {
                                break;
                            }
                        }

                        // Exclude side: files matched by any exclude mask are removed.
                        if (result)
                            fileList.RemoveAt(i);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Same include and exclude logic as the FileInfo form, applied to path strings.
        /// </summary>
        public static void MatchFile_NET(Dalnevia.Collections.Generic.DynamicArray<string> fileList, Parameter_MaskFilename includeMask, Parameter_MaskFilename excludeMask)
        {
            string[] masks;
            int masksCount, fileListCount;
            bool result;
            int lastindexOfDirectorySeparator;
            int lastindexOfDot;
            int lastindexOfStar;
            string path;

            #region - include mask -

            if (includeMask.Value != "")
            {
                masks = includeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    fileListCount = fileList.Count;

                    for (int i = fileListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            path = masks[j];

                            lastindexOfDirectorySeparator = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            lastindexOfDot = path.LastIndexOf(".");
                            if (lastindexOfDot > lastindexOfDirectorySeparator)
                            {
                                lastindexOfStar = path.LastIndexOf("*");
                                if (lastindexOfStar < lastindexOfDot)
                                    path += "$";
                            }

                            // Each string is tested as stored in the list, so the mask sees the
                            // directory part only when the entry contains it.
                            result |= MatchFile_FilenameMask(fileList[i], path);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (!result)
                            fileList.RemoveAt(i);
                    }
                }
            }

            #endregion

            #region - exclude mask -

            if (excludeMask.Value != "")
            {
                masks = excludeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    fileListCount = fileList.Count;

                    for (int i = fileListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            path = masks[j];

                            lastindexOfDirectorySeparator = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            lastindexOfDot = path.LastIndexOf(".");
                            if (lastindexOfDot > lastindexOfDirectorySeparator)
                            {
                                lastindexOfStar = path.LastIndexOf("*");
                                if (lastindexOfStar < lastindexOfDot)
                                    path += "$";
                            }

                            result |= MatchFile_FilenameMask(fileList[i], path);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (result)
                            fileList.RemoveAt(i);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Include and exclude masks over a path list and its parallel find records; the mask rules
        /// are those of the other two forms, and each removal is mirrored in fileListInfo.
        /// </summary>
        public static void MatchFile_WIN32(Dalnevia.Collections.Generic.DynamicArray<string> fileList, List<WIN32_FIND_DATA> fileListInfo, Parameter_MaskFilename includeMask, Parameter_MaskFilename excludeMask)
        {
            string[] masks;
            int masksCount, fileListCount;
            bool result;
            int lastindexOfDirectorySeparator;
            int lastindexOfDot;
            int lastindexOfStar;
            string path;

            #region - include mask -

            if (includeMask.Value != "")
            {
                masks = includeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    fileListCount = fileList.Count;

                    for (int i = fileListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            path = masks[j];

                            lastindexOfDirectorySeparator = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            lastindexOfDot = path.LastIndexOf(".");
                            if (lastindexOfDot > lastindexOfDirectorySeparator)
                            {
                                lastindexOfStar = path.LastIndexOf("*");
                                if (lastindexOfStar < lastindexOfDot)
                                    path += "$";
                            }

                            // Only the path is tested; the find record is not consulted for names.
                            result |= MatchFile_FilenameMask(fileList[i], path);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (!result)
                        {
                            // Removing from both lists at the same index keeps later age and
                            // archive filters reading the right record.
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                }
            }

            #endregion

            #region - exclude mask -

            if (excludeMask.Value != "")
            {
                masks = excludeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    fileListCount = fileList.Count;

                    for (int i = fileListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            path = masks[j];

                            lastindexOfDirectorySeparator = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                            lastindexOfDot = path.LastIndexOf(".");
                            if (lastindexOfDot > lastindexOfDirectorySeparator)
                            {
                                lastindexOfStar = path.LastIndexOf("*");
                                if (lastindexOfStar < lastindexOfDot)
                                    path += "$";
                            }

                            result |= MatchFile_FilenameMask(fileList[i], path);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (result)
                        {
                            // Excluded entries are dropped from both lists, again at the same
                            // index.
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Keeps files by the archive attribute: Checked keeps only files that have it, Unchecked
        /// only files that lack it, and DontUse leaves the list unchanged.
        /// </summary>
        public static void MatchFile_NET(Dalnevia.Collections.Generic.DynamicArray<System.IO.FileInfo> fileList, Parameter_FileFlag archiveFlag)
        {
            EFileFlag value = archiveFlag.Value_ArchiveFlag;
            if (value != EFileFlag.DontUse)
            {
                int fileListCount = fileList.Count;
                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    // The bit is tested by mask, so other attributes set on the file do not affect
                    // the result.
                    bool flagArchive = (fileList[i].Attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive;
                    if (value == EFileFlag.Checked)
                    {
                        if (!flagArchive)
                            fileList.RemoveAt(i);
                    }
                    else // == Unchecked
                    {
                        if (flagArchive)
                            fileList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Path form of the archive filter; GetAttributes reads each file from disk, and an error
        /// for any path leaves this method.
        /// </summary>
        public static void MatchFile_NET(Dalnevia.Collections.Generic.DynamicArray<string> fileList, Parameter_FileFlag archiveFlag)
        {
            EFileFlag value = archiveFlag.Value_ArchiveFlag;
            if (value != EFileFlag.DontUse)
            {
                int fileListCount = fileList.Count;
                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    bool flagArchive = (System.IO.File.GetAttributes(fileList[i]) & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive;
                    if (value == EFileFlag.Checked)
                    {
                        if (!flagArchive)
                            fileList.RemoveAt(i);
                    }
                    else // == Unchecked
                    {
                        if (flagArchive)
                            fileList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Win32 form that reads the attribute bits from the stored find record instead of the disk
        /// and mirrors each removal in fileListInfo.
        /// </summary>
        public static void MatchFile_WIN32(Dalnevia.Collections.Generic.DynamicArray<string> fileList, List<WIN32_FIND_DATA> fileListInfo, Parameter_FileFlag archiveFlag)
        {
            EFileFlag value = archiveFlag.Value_ArchiveFlag;
            if (value != EFileFlag.DontUse)
            {
                int fileListCount = fileList.Count;
                for (int i = fileListCount - 1; i >= 0; i--)
                {
                    // dwFileAttributes holds the Win32 attribute bits, compared against the
                    // matching System.IO.FileAttributes value.
                    bool flagArchive = (fileListInfo[i].dwFileAttributes & (int)System.IO.FileAttributes.Archive) == (int)System.IO.FileAttributes.Archive;
                    if (value == EFileFlag.Checked)
                    {
                        if (!flagArchive)
                        {
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                    else // == Unchecked
                    {
                        if (flagArchive)
                        {
                            fileList.RemoveAt(i);
                            if (fileListInfo != null)
                                fileListInfo.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Include and exclude masks for DirectoryInfo entries. Unlike the file forms, no "$" is
        /// added here; instead a separator is appended to each path so that a mask ending in a
        /// separator can match the folder itself.
        /// </summary>
        public static void MatchDir_NET(Dalnevia.Collections.Generic.DynamicArray<System.IO.DirectoryInfo> dirList, Parameter_MaskFilename includeMask, Parameter_MaskFilename excludeMask)
        {
            string[] masks;
            int masksCount, dirListCount;
            bool result;

            #region - include mask -

            if (includeMask.Value != "")
            {
                masks = includeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    dirListCount = dirList.Count;

                    for (int i = dirListCount - 1; i >= 0; i--)
                    {
                        result = false;
                        
                        for (int j = 0; j < masksCount; j++)
                        {
                            // For example "c:\data\temp" is tested as "c:\data\temp\", which
                            // matches the mask "temp\", and it also matches "mytemp\" paths
                            // because the start is not anchored.
                            result |= MatchFile_FilenameMask(dirList[i].FullName + System.IO.Path.DirectorySeparatorChar, masks[j]);

                            if (result)
                            {
                                break;
                            }
                        }

                        // Folders matched by no include mask are removed from the list.
                        if (!result)
                            dirList.RemoveAt(i);
                    }
                }
            }

            #endregion

            #region - exclude mask -

            if (excludeMask.Value != "")
            {
                masks = excludeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    dirListCount = dirList.Count;

                    for (int i = dirListCount - 1; i >= 0; i--)
                    {
                        result = false;
                        
                        for (int j = 0; j < masksCount; j++)
                        {
                            result |= MatchFile_FilenameMask(dirList[i].FullName + System.IO.Path.DirectorySeparatorChar, masks[j]);

                            if (result)
                            {
                                break;
                            }
                        }

                        // Folders matched by any exclude mask are removed.
                        if (result)
                            dirList.RemoveAt(i);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Same folder matching as the DirectoryInfo form, on path strings with a separator
        /// appended.
        /// </summary>
        public static void MatchDir_NET(Dalnevia.Collections.Generic.DynamicArray<string> dirList, Parameter_MaskFilename includeMask, Parameter_MaskFilename excludeMask)
        {
            string[] masks;
            int masksCount, dirListCount;
            bool result;

            #region - include mask -

            if (includeMask.Value != "")
            {
                masks = includeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    dirListCount = dirList.Count;

                    for (int i = dirListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            // Each path gets the trailing separator before the mask is applied, as
                            // in the DirectoryInfo form.
                            result |= MatchFile_FilenameMask(dirList[i] + System.IO.Path.DirectorySeparatorChar, masks[j]);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (!result)
                            dirList.RemoveAt(i);
                    }
                }
            }

            #endregion

            #region - exclude mask -

            if (excludeMask.Value != "")
            {
                masks = excludeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    dirListCount = dirList.Count;

                    for (int i = dirListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            result |= MatchFile_FilenameMask(dirList[i] + System.IO.Path.DirectorySeparatorChar, masks[j]);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (result)
                            dirList.RemoveAt(i);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Win32 folder filter; its logic is the same as the string form of MatchDir_NET, so a
        /// change to one should be made to both.
        /// </summary>
        public static void MatchDir_WIN32(Dalnevia.Collections.Generic.DynamicArray<string> dirList, Parameter_MaskFilename includeMask, Parameter_MaskFilename excludeMask)
        {
            string[] masks;
            int masksCount, dirListCount;
            bool result;

            #region - include mask -

            if (includeMask.Value != "")
            {
                masks = includeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    dirListCount = dirList.Count;

                    for (int i = dirListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            // The separator is appended here too, so a folder mask behaves the
                            // same under both file managers.
                            result |= MatchFile_FilenameMask(dirList[i] + System.IO.Path.DirectorySeparatorChar, masks[j]);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (!result)
                            dirList.RemoveAt(i);
                    }
                }
            }

            #endregion

            #region - exclude mask -

            if (excludeMask.Value != "")
            {
                masks = excludeMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                masksCount = masks.Length;

                if (masksCount > 0)
                {
                    dirListCount = dirList.Count;

                    for (int i = dirListCount - 1; i >= 0; i--)
                    {
                        result = false;

                        for (int j = 0; j < masksCount; j++)
                        {
                            result |= MatchFile_FilenameMask(dirList[i] + System.IO.Path.DirectorySeparatorChar, masks[j]);

                            if (result)
                            {
                                break;
                            }
                        }

                        if (result)
                            dirList.RemoveAt(i);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Builds a folder mask from a file mask. Only masks that contain a directory separator are
        /// kept, since masks without one cannot select folders. A mask with an extension after its
        /// last separator, such as "docs\*.txt", becomes "docs\$" for includes and is dropped for
        /// excludes; other masks with a separator are copied unchanged.
        /// </summary>
        private static Parameter_MaskFilename SelectFiles_CreateMaskForFolder(Parameter_MaskFilename originalMask, bool include)
        {
            // The default has an empty value, which makes MatchDir skip that side, so a mask with
            // no folder parts leaves the folders unfiltered.
            Parameter_MaskFilename maskFolder = new Parameter_MaskFilename(null, EParameterType.Text, "","", "",  false, "");
            string value = "";

            // A quick test on the whole value avoids splitting when no mask mentions a folder.
            if(originalMask.Value.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                string[] masks = originalMask.Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                int masksCount = masks.Length;

                for (int i = 0; i < masksCount; i++)
                {
                    if (!masks[i].Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                        continue;

                    // Last separator and last dot decide which of the cases below applies.
                    int indexDirSep = masks[i].LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                    int indexDot = masks[i].LastIndexOf(".");

                    if (indexDot >= 0)
                    {
                        if (indexDot > indexDirSep)
                        {
                            #region - CASE : cartella\*.xxx -
                            // Include only: "docs\*.txt" gives "docs\$", which, with the appended
                            // separator, keeps "c:\x\docs" but not "c:\x\docs\sub", because the
                            // folder path must end with "docs\".
                            if (include)
                            {
                                if (value != "")
                                    value += "|";
                                value += masks[i].Substring(0, indexDirSep + 1) + "$";
                            }
                            #endregion
                        }
                        else
                        {
                            #region - CASE : cartella\* oppure *.xxx - include se presente un separatore di cartella -
                            // The dot lies in an earlier segment, as in "v1.2\*", so the mask
                            // names folders and is copied whole for both includes and excludes.
                            if (value != "")
                                value += "|";
                            value += masks[i];
                            #endregion
                        }
                    }
                    else // non c'è .
                    {
                        // Without any dot the mask, such as "temp\", already describes a folder
                        // and is copied as is.
                        if (value != "")
                            value += "|";
                        value += masks[i];
                    }
                }
            }
            // A new parameter is built only when at least one mask survived; otherwise the empty
            // default from above is returned.
            if (value != "")
                maskFolder = new Parameter_MaskFilename(null, EParameterType.Text, "", "", value, false, "");

            return maskFolder;
        }

        /// <summary>
        /// Convenience form that discards the list of selected folders; empty folders are still
        /// left out by the overload it reaches.
        /// </summary>
        public static Dalnevia.Collections.Generic.DynamicArray<string> SelectFiles(
            FileManagerType fileManager, 
            string startDirectory, 
            bool recursive, 
            Parameter_MaskFilename include,
            Parameter_MaskFilename exclude,
            Parameter_Age min,
            Parameter_Age max,
            Parameter_FileFlag archiveFlag,
            ref bool errorOnSubdirs,
            Action__Base actionForLogging,
            System.ComponentModel.BackgroundWorker bw, 
            Parameter pLastResult)
        {
            Dalnevia.Collections.Generic.DynamicArray<string> dirList;
            return SelectFiles(fileManager, startDirectory, recursive, include, exclude, min, max, archiveFlag, ref errorOnSubdirs, actionForLogging, bw, pLastResult, out dirList);
        }

        /// <summary>
        /// Returns the selected folders through dirList and asks the full form to remove folders
        /// that end up with no files.
        /// </summary>
        public static Dalnevia.Collections.Generic.DynamicArray<string> SelectFiles(
            FileManagerType fileManager,
            string startDirectory,
            bool recursive,
            Parameter_MaskFilename include,
            Parameter_MaskFilename exclude,
            Parameter_Age min,
            Parameter_Age max,
            Parameter_FileFlag archiveFlag,
            ref bool errorOnSubdirs,
            Action__Base actionForLogging,
            System.ComponentModel.BackgroundWorker bw,
            Parameter pLastResult,
            out Dalnevia.Collections.Generic.DynamicArray<string> dirList)
        {
            return SelectFiles(fileManager, startDirectory, recursive, include, exclude, min, max, archiveFlag, ref errorOnSubdirs, actionForLogging, bw, pLastResult, out dirList, true);
        }


        /// <summary>
        /// Selects files in two phases. First it builds the list of folders, starting from
        /// startDirectory and, when recursive, descending breadth-first while pruning excluded
        /// folders. Then, for each folder, it lists its files and narrows them by name masks, age
        /// and archive bit. The result is the combined file list, or null when TestAborting reports
        /// an abort; dirList then holds the folders that survived.
        /// </summary>
        public static Dalnevia.Collections.Generic.DynamicArray<string> SelectFiles(
            FileManagerType fileManager,
            string startDirectory,
            bool recursive,
            Parameter_MaskFilename include,
            Parameter_MaskFilename exclude,
            Parameter_Age min,
            Parameter_Age max,
            Parameter_FileFlag archiveFlag,
            ref bool errorOnSubdirs,
            Action__Base actionForLogging,
            System.ComponentModel.BackgroundWorker bw,
            Parameter pLastResult,
            out Dalnevia.Collections.Generic.DynamicArray<string> dirList,
            bool removeEmptyDir)
        {
            // An empty mask passed to MatchDir turns off one side, so include and exclude folder
            // filters can be applied at different moments.
            Parameter_MaskFilename maskEmpty = new Parameter_MaskFilename(null, EParameterType.Text, "", "", "", false, "");

            // Folder masks are derived from the file masks; include and exclude get different
            // handling of masks that end in a file extension.
            Parameter_MaskFilename maskForIncludeFolder = SelectFiles_CreateMaskForFolder(include, true);
            Parameter_MaskFilename maskForExcludeFolder = SelectFiles_CreateMaskForFolder(exclude, false);
             
            #region - cartelle -

            // recupera le cartelle 
            pLastResult.Value = "Selezione cartelle...";
            // Progress is always reported as 0 percent with the same Parameter object whose Value
            // carries the status text; bw must allow progress reports, since ReportProgress throws
            // otherwise.
            bw.ReportProgress(0, pLastResult);
            dirList = new Dalnevia.Collections.Generic.DynamicArray<string>();

            Dalnevia.Collections.Generic.DynamicArray<string> subdirList = new Dalnevia.Collections.Generic.DynamicArray<string>();

            switch (fileManager)
            {
                case FileManagerType.Win32:
                    {
                        // The start folder is always the first entry, whether or not it matches
                        // the masks yet.
                        dirList.Add(startDirectory);
                        if (recursive)
                        {
                            // dirList.Count is read on every pass, so folders appended inside the
                            // loop are visited later, giving a breadth-first walk.
                            for (int d = 0; d < dirList.Count; d++)
                            {
                                // Any failure while listing a folder is swallowed, so an
                                // unreadable folder just contributes no subfolders and does not
                                // set errorOnSubdirs.
                                try
                                {
                                    subdirList.Clear();

                                    // Arguments match the Win32 branch of GetDirectories with
                                    // recursive false: only the immediate subfolders of this
                                    // folder.
                                    subdirList.AddRange(FileSystemLongNames.FindFilesAndDirectories(dirList[d], false, false, true));

                                    // Excluded folders are dropped before they join dirList, so
                                    // their whole subtree is never walked.
                                    MatchDir_WIN32(subdirList, maskEmpty, maskForExcludeFolder);

                                    dirList.AddRange(subdirList);
                                }
                                catch { }

                                pLastResult.Value = "Selezione cartelle... (" + dirList.Count + ")";
                                bw.ReportProgress(0, pLastResult);

                                // On abort the method returns null at once; dirList keeps whatever
                                // had been gathered so far.
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                pLastResult.Value = "Selezione cartelle ...(" + dirList.Count + ")";
                                bw.ReportProgress(0, pLastResult);
                            }
                        }
                        // Includes are applied only after the walk, so folders that do not match
                        // can still be descended to reach matching ones below them; the start
                        // folder is tested too and can be removed here.
                        MatchDir_WIN32(dirList, maskForIncludeFolder, maskEmpty);
                        break;
                    }
                case FileManagerType.DotNet:              
                    {
                        // Same walk as the Win32 branch, using System.IO to list subfolders.
                        dirList.Add(startDirectory);
                        if (recursive)
                        {
                            for (int d = 0; d < dirList.Count; d++)
                            {
                                try
                                {
                                    subdirList.Clear();

                                    // TopDirectoryOnly keeps each step to one level; the loop
                                    // itself provides the recursion.
                                    subdirList.AddRange(System.IO.Directory.GetDirectories(dirList[d], "*", System.IO.SearchOption.TopDirectoryOnly));

                                    MatchDir_NET(subdirList, maskEmpty, maskForExcludeFolder);

                                    dirList.AddRange(subdirList);
                                }
                                catch { }

                                pLastResult.Value = "Selezione cartelle... (" + dirList.Count + ")";
                                bw.ReportProgress(0, pLastResult);

                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                pLastResult.Value = "Selezione cartelle ...(" + dirList.Count + ")";
                                bw.ReportProgress(0, pLastResult);
                            }
                        }
                        MatchDir_NET(dirList, maskForIncludeFolder, maskEmpty);
                        break;
                    }
                // Only the two known file managers are supported; any other value throws before
                // files are read.
                default: throw new System.Exception(fileManager + " unmanaged");
            }


            pLastResult.Value = "Selezione files...";
            bw.ReportProgress(0, pLastResult);
            // fileList is reused per folder, fileListInfo holds its Win32 find records, and
            // filesList collects the survivors of every folder.
            Dalnevia.Collections.Generic.DynamicArray<string> fileList = new Dalnevia.Collections.Generic.DynamicArray<string>();
            List<WIN32_FIND_DATA> fileListInfo = new List<WIN32_FIND_DATA>();
            Dalnevia.Collections.Generic.DynamicArray<string> filesList = new Dalnevia.Collections.Generic.DynamicArray<string>();
            
            #endregion

            #region - files -
         
            // Folders are visited from last to first so that removing folder i does not disturb
            // the folders still to be visited; filesList therefore starts with the files of the
            // last folder found.
            for (int i = dirList.Count - 1; i >= 0; i--)
            {
                try
                {
                    // After the filters below, the remaining files are appended to filesList; a
                    // folder left with none is removed from dirList when removeEmptyDir is true.
                    fileList.Clear();
                    switch (fileManager)
                    {
                        case FileManagerType.Win32:
                            {
                                fileListInfo.Clear();
                                // Arguments match the Win32 branch of GetFiles with recursive
                                // false; fileListInfo is filled in step with fileList, one find
                                // record per path.
                                fileList.AddRange(FileSystemLongNames.FindFilesAndDirectories(dirList[i], false, true, false, ref fileListInfo));

                                pLastResult.Value = "Selezione files . (" + filesList.Count + " - " + dirList[i] + ")";
                                bw.ReportProgress(0, pLastResult);
                                // Filters run in a fixed order, names, then age, then archive bit,
                                // with an abort check after each; each one only sees the files the
                                // previous one kept.
                                MatchFile_WIN32(fileList, fileListInfo, include, exclude);
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                pLastResult.Value = "Selezione files .. (" + filesList.Count + " - " + dirList[i] + ")";
                                bw.ReportProgress(0, pLastResult);
                                MatchFile_WIN32(fileList, fileListInfo, min, max);
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                pLastResult.Value = "Selezione files ... (" + filesList.Count + " - " + dirList[i] + ")";
                                bw.ReportProgress(0, pLastResult);
                                // The archive filter reads bits from the find records, so it
                                // relies on fileListInfo still being aligned after the earlier
                                // removals.
                                MatchFile_WIN32(fileList, fileListInfo, archiveFlag);
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                break;
                            }
                        case FileManagerType.DotNet:
                            {
                                // System.IO returns each file with its folder prefixed, so masks
                                // are tested against full paths here too.
                                fileList.AddRange(System.IO.Directory.GetFiles(dirList[i], "*", System.IO.SearchOption.TopDirectoryOnly));

                                pLastResult.Value = "Selezione files . (" + filesList.Count + " - " + dirList[i] + ")";
                                bw.ReportProgress(0, pLastResult);
                                // Same three filter stages as the Win32 branch, reading times and
                                // attributes from disk.
                                MatchFile_NET(fileList, include, exclude);
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                pLastResult.Value = "Selezione files .. (" + filesList.Count + " - " + dirList[i] + ")";
                                bw.ReportProgress(0, pLastResult);
                                MatchFile_NET(fileList, min, max);
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                pLastResult.Value = "Selezione files ... (" + filesList.Count + " - " + dirList[i] + ")";
                                bw.ReportProgress(0, pLastResult);
                                MatchFile_NET(fileList, archiveFlag);
                                if (actionForLogging.TestAborting(bw))
                                    return null;

                                break;
                            }
                        default: throw new System.Exception(fileManager + " unmanaged");
                    }

                    // add directory files
                    if (fileList.Count > 0)
                        filesList.AddRange(fileList);
                    else
                        if (removeEmptyDir)
                            dirList.RemoveAt(i);
                }
                catch (Exception e)
                {
                    // Any failure for one folder is logged at Critical level with the folder and
                    // message, and the walk goes on with the next folder.
                    Log log = new Log();
                    log.Detail = ELogLevel_Detail.Detail;
                    log.Level = ELogLevel_Level.Critical;
                    log.Description = "Errore durante il recupero dei files di '" + dirList[i] + "'. Errore:" + e.Message;
                    actionForLogging.AddLog(log);
                    // errorOnSubdirs is only ever set to true here, never reset, so the caller
                    // must start it as false.
                    errorOnSubdirs = true;
                    // A folder whose files could not be read is also removed from dirList, so
                    // callers do not see it as selected.
                    dirList.RemoveAt(i);
                }


                // A last abort check after each folder, since the catch path skips the checks made
                // inside the branches.
                if (actionForLogging.TestAborting(bw))
                    return null;
            }
            #endregion

            // Paths of all selected files; folders are reported separately through dirList.
            return filesList;
        }

        /// <summary>
        /// Appends text to a file, creating it when it does not exist.
        /// </summary>
        public static void AppendAllText(string file, string content, System.Text.Encoding encoding, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    // Append access with OPEN_ALWAYS creates a missing file and writes at its end;
                    // other processes may read it meanwhile but not write.
                    SafeFileHandle hFile = FileSystemLongNames.CreateFile(file, Kernel32.FILE_ACCESS.FILE_APPEND_DATA, Kernel32.CREATION_DISPOSITION.OPEN_ALWAYS, Kernel32.FILE_SHARE.FILE_SHARE_READ);
                    // If the handle cannot be opened nothing is written and no error is raised,
                    // unlike the DotNet branch.
                    if (!hFile.IsInvalid)
                    {
                        using (System.IO.FileStream fs = new System.IO.FileStream(hFile, System.IO.FileAccess.Write))
                        {
                            // Closing the writer flushes the text and closes the stream that wraps
                            // the handle.
                            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, encoding);
                            sw.Write(content);
                            sw.Close();
                        }

                        // The handle is closed only if the stream did not already close it.
                        if (!hFile.IsClosed)
                            hFile.Close();
                    }
                    break;
                case FileManagerType.DotNet:
                    // File.AppendAllText also creates a missing file and throws on failure.
                    System.IO.File.AppendAllText(file, content, encoding);
                    break;
                default: throw new System.Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Tells whether a given attribute is set on an existing file; a missing file gives false
        /// instead of an error.
        /// </summary>
        public static bool GetFileAttribute(string filename, System.IO.FileAttributes attribute, FileManagerType fileManagerType)
        {
            if (FileExists(filename, fileManagerType))
            {
                switch (fileManagerType)
                {
                    case FileManagerType.Win32:
                        int i = FileSystemLongNames.GetFileAttributes(filename);
                        // GetFileAttributes returns -1 when the attributes cannot be read, which
                        // is also treated as not set.
                        if (i == -1)
                            return false;

                        // Only the attributes listed below can be asked for in the Win32 branch;
                        // any other one throws.
                        switch (attribute)
                        {
                            case System.IO.FileAttributes.Archive: return (i & (int)System.IO.FileAttributes.Archive) == (int)System.IO.FileAttributes.Archive;
                            case System.IO.FileAttributes.Compressed: return (i & (int)System.IO.FileAttributes.Compressed) == (int)System.IO.FileAttributes.Compressed;
                            case System.IO.FileAttributes.Directory: return (i & (int)System.IO.FileAttributes.Directory) == (int)System.IO.FileAttributes.Directory;
                            case System.IO.FileAttributes.Hidden: return (i & (int)System.IO.FileAttributes.Hidden) == (int)System.IO.FileAttributes.Hidden;
                            case System.IO.FileAttributes.Normal: return (i & (int)System.IO.FileAttributes.Normal) == (int)System.IO.FileAttributes.Normal;
                            case System.IO.FileAttributes.ReadOnly: return (i & (int)System.IO.FileAttributes.ReadOnly) == (int)System.IO.FileAttributes.ReadOnly;
                            case System.IO.FileAttributes.System: return (i & (int)System.IO.FileAttributes.System) == (int)System.IO.FileAttributes.System;
                            case System.IO.FileAttributes.Temporary: return (i & (int)System.IO.FileAttributes.Temporary) == (int)System.IO.FileAttributes.Temporary;
                            default: throw new System.Exception(attribute + " unmnaged");
                        }
                    case FileManagerType.DotNet:
                        System.IO.FileInfo fi = new System.IO.FileInfo(filename);
                        // Every bit of attribute must be set, so a combined value such as
                        // Hidden|System needs both bits.
                        return (fi.Attributes & attribute) == attribute;
                    default: throw new System.Exception(fileManagerType + " unmanaged");
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a folder and any missing parents; an empty path gives false without touching the
        /// disk.
        /// </summary>
        public static bool CreateDirectory(string path, FileManagerType fileManagerType)
        {
            string dir;

            if (path == "")
                return false;

            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    // Parents are created first by recursion: "c:\a\b" asks for "c:\a" when it is
                    // missing, and so on up to a parent that exists or an empty name. Only the
                    // creation of path itself decides the return value.
                    dir = FileSupport.GetDirectoryName(path, fileManagerType);
                    if (dir != "" && !FileSupport.DirectoryExists(dir, fileManagerType))
                        FileSupport.CreateDirectory(dir, fileManagerType);
                    return FileSystemLongNames.CreateDirectory(path);
                case FileManagerType.DotNet:
                    // Directory.CreateDirectory creates all missing parents itself and does not
                    // fail when the folder exists.
                    return System.IO.Directory.CreateDirectory(path).Exists;
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Creates or truncates a file and returns an open stream that the caller must dispose.
        /// </summary>
        public static System.IO.FileStream CreateFile(string file, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    // CREATE_ALWAYS replaces an existing file's contents; a failure gives null
                    // rather than an exception.
                    SafeFileHandle hFile = FileSystemLongNames.CreateFile(file, Kernel32.FILE_ACCESS.FILE_ALL_ACCESS, Kernel32.CREATION_DISPOSITION.CREATE_ALWAYS, Kernel32.FILE_SHARE.FILE_SHARE_READ);
                    if (!hFile.IsInvalid)
                        return new System.IO.FileStream(hFile, System.IO.FileAccess.ReadWrite);
                    else
                        return null;
                case FileManagerType.DotNet:
                    // File.Create likewise overwrites an existing file but throws on failure.
                    return System.IO.File.Create(file);
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Copies a file; overwriteDestIfExist decides whether an existing destination is replaced.
        /// </summary>
        public static bool CopyFile(string filenameSrc, string filenameDst, bool overwriteDestIfExist, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    return FileSystemLongNames.CopyFile(filenameSrc, filenameDst, overwriteDestIfExist);                    
                case FileManagerType.DotNet:
                    // File.Copy throws on failure, so true is returned whenever the call returns.
                    System.IO.File.Copy(filenameSrc, filenameDst, overwriteDestIfExist);
                    return true;
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Deletes one folder; the Win32 branch returns false when the folder does not exist.
        /// </summary>
        public static bool DeleteDirectory(string path, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    if (DirectoryExists(path, fileManagerType))
                        return FileSystemLongNames.DeleteDirectory(path);
                    return false;
                case FileManagerType.DotNet:
                    // Directory.Delete without the recursive flag throws if the folder is missing
                    // or not empty.
                    System.IO.Directory.Delete(path);
                    return true;
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Deletes one file; the Win32 branch returns false when no such file exists.
        /// </summary>
        public static bool DeleteFile(string filename, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    if (FileExists(filename, fileManagerType))
                        return FileSystemLongNames.DeleteFile(filename);
                    return false;
                case FileManagerType.DotNet:
                    // File.Delete does not throw for a missing file, so this branch returns true
                    // in that case as well.
                    System.IO.File.Delete(filename);
                    return true;
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// True only for an existing folder: the Win32 branch requires readable attributes with the
        /// Directory bit set.
        /// </summary>
        public static bool DirectoryExists(string path, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    int i = FileSystemLongNames.GetFileAttributes(path);
                    // -1 means the attributes could not be read, which counts as not existing.
                    return (i != -1) && ((i & (int)System.IO.FileAttributes.Directory) == (int)System.IO.FileAttributes.Directory);
                case FileManagerType.DotNet:
                    return System.IO.Directory.Exists(path);
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// True only for an existing file; an existing folder with the same name counts as no file.
        /// </summary>
        public static bool FileExists(string filename, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    int i = FileSystemLongNames.GetFileAttributes(filename);
                    // Readable attributes without the Directory bit identify a file.
                    return (i != -1) && ((i & (int)System.IO.FileAttributes.Directory) != (int)System.IO.FileAttributes.Directory);
                case FileManagerType.DotNet:
                    return System.IO.File.Exists(filename);
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// fileManagerType is not used here; both kinds rely on Path.GetFileName.
        /// </summary>
        public static string GetFileName(string path, FileManagerType fileManagerType)
        {
            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Reads only the last write time; the size is fetched and thrown away.
        /// </summary>
        public static void GetFileInfo(string filename, FileManagerType fileManagerType, ref DateTime lastWriteTime)
        {
            long size = 0;
            GetFileInfo(filename, fileManagerType, ref lastWriteTime, ref size);
        }

        /// <summary>
        /// Reads only the size; the time starts at DateTime.MinValue and is thrown away.
        /// </summary>
        public static void GetFileInfo(string filename, FileManagerType fileManagerType, ref long size)
        {
            DateTime dateTime = DateTime.MinValue;
            GetFileInfo(filename, fileManagerType, ref dateTime, ref size);
        }

        /// <summary>
        /// Fills the last write time and size of one file. A time that cannot be read or converted
        /// is replaced on disk by the current time, which is also the value returned.
        /// </summary>
        public static void GetFileInfo(string filename, FileManagerType fileManagerType, ref DateTime lastWriteTime, ref long size)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    // One find record supplies both the time and the size.
                    WIN32_FIND_DATA fdxfi = FileSystemLongNames.GetFileInfo(filename);

                    try
                    {
                        lastWriteTime = Kernel32.FILETIMEToDateTime(fdxfi.ftLastWriteTime);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = System.DateTime.Now;
                        // The stored time could not be converted, so the file is stamped with now
                        // to give it a usable value.
                        System.IO.File.SetLastWriteTime(filename, now);
                        lastWriteTime = now;
                    }
                    // The size is assembled from the two halves of the find record.
                    size = Kernel32.FileSizeToLong(fdxfi.nFileSizeHigh, fdxfi.nFileSizeLow);
                    break;
                case FileManagerType.DotNet:
                    System.IO.FileInfo fi = new System.IO.FileInfo(filename);

                    try
                    {
                        // Only reading the time is guarded; other exceptions leave this method.
                        lastWriteTime = fi.LastWriteTime;
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        DateTime now = System.DateTime.Now;
                        fi.LastWriteTime = now;
                        lastWriteTime = now;
                    }

                    // FileInfo.Length throws for a missing file, so this branch does not return
                    // silently the way a zero size would.
                    size = fi.Length;
                    break;
                default: throw new System.Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Returns the parent part of a path, ignoring one trailing separator: "c:\a\b\" gives
        /// "c:\a". An empty path gives an empty result.
        /// </summary>
        public static string GetDirectoryName(string path, FileManagerType fileManagerType)
        {
            if (path == "")
                return "";

            // Either separator kind is removed once from the end, so a folder path and the same
            // path with a trailing separator give the same parent.
            if (path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && path.Length > 0)
                path = path.Substring(0, path.Length - 1);
            else if (path.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()) && path.Length > 0)
                path = path.Substring(0, path.Length - 1);

            switch (fileManagerType)
            {                
                case FileManagerType.Win32: 
                    // The Win32 branch cuts at the last '\'; only when no '\' is present does it
                    // cut at the last '/' and turn '/' into '\', so "dir/sub/x" gives "dir\sub". A
                    // name with no separator falls through to an empty result.
                    if (path.Contains(System.IO.Path.DirectorySeparatorChar.ToString()))
                        return path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                    else if (path.Contains(System.IO.Path.AltDirectorySeparatorChar.ToString()))
                        return path.Substring(0, path.LastIndexOf(System.IO.Path.AltDirectorySeparatorChar)).Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar); 
                    break;
                case FileManagerType.DotNet:
                    // Path.GetDirectoryName handles the trimmed path, with its own rules for
                    // roots.
                    return System.IO.Path.GetDirectoryName(path); 
                default: throw new System.Exception(fileManagerType + " unmanaged");
            }
            return "";
        }

        /// <summary>
        /// Lists folder paths under path, descending all levels when recursive is true.
        /// </summary>
        public static string[] GetDirectories(string path, bool recursive, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    return FileSystemLongNames.FindFilesAndDirectories(path, recursive, false, true);
                case FileManagerType.DotNet:
                    if (recursive)
                        return System.IO.Directory.GetDirectories(path, "*", System.IO.SearchOption.AllDirectories);
                    else
                        return System.IO.Directory.GetDirectories(path, "*", System.IO.SearchOption.TopDirectoryOnly);
                default: throw new System.Exception(fileManagerType + " unmanaged");
            }            
        }

        /// <summary>
        /// Lists file paths under path, descending all levels when recursive is true.
        /// </summary>
        public static string[] GetFiles(string path, bool recursive, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    return FileSystemLongNames.FindFilesAndDirectories(path, recursive, true, false);
                case FileManagerType.DotNet:
                    if(recursive)
                        return System.IO.Directory.GetFiles(path, "*", System.IO.SearchOption.AllDirectories);
                    else
                        return System.IO.Directory.GetFiles(path, "*", System.IO.SearchOption.TopDirectoryOnly);
                default: throw new System.Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Moves or renames a file.
        /// </summary>
        public static bool MoveFile(string filenameSrc, string filenameDst, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    return FileSystemLongNames.MoveFile(filenameSrc, filenameDst);                 
                case FileManagerType.DotNet:
                    // File.Move throws on failure, including when the destination already exists,
                    // so true means the move completed.
                    System.IO.File.Move(filenameSrc, filenameDst);
                    return true;
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Opens an existing file for reading and returns a stream the caller must dispose.
        /// </summary>
        public static System.IO.FileStream OpenRead(string file, FileManagerType fileManagerType)
        {
            switch (fileManagerType)
            {
                case FileManagerType.Win32:
                    // OPEN_EXISTING fails for a missing file; the failure appears as null rather
                    // than an exception.
                    SafeFileHandle hFile = FileSystemLongNames.CreateFile(file, Kernel32.FILE_ACCESS.FILE_GENERIC_READ, Kernel32.CREATION_DISPOSITION.OPEN_EXISTING, Kernel32.FILE_SHARE.FILE_SHARE_READ);
                    if (!hFile.IsInvalid)
                        return new System.IO.FileStream(hFile, System.IO.FileAccess.Read);
                    else
                        return null;
                case FileManagerType.DotNet:
                    return System.IO.File.OpenRead(file);                    
                default: throw new Exception(fileManagerType + " unmanaged");
            }
        }

        /// <summary>
        /// Sets or clears one attribute of an existing file; a missing file is left alone without
        /// an error.
        /// </summary>
        public static void SetFileAttribute_SingleBit(string filename, System.IO.FileAttributes attribute, bool value, FileManagerType fileManagerType)
        {
            if (FileExists(filename, fileManagerType))
            {
                switch (fileManagerType)
                {
                    case FileManagerType.Win32:
                        // Attributes are read, changed in memory, then written back, so bits other
                        // than the requested one are preserved.
                        int i = FileSystemLongNames.GetFileAttributes(filename);
                        if (i == -1)
                            return;

                        switch (attribute)
                        {
                            case System.IO.FileAttributes.Archive: 
                                if (value) 
                                    i |= (int)System.IO.FileAttributes.Archive; 
                                else
                                    i &= ~(int)System.IO.FileAttributes.Archive;
                                break;                            
                            case System.IO.FileAttributes.Hidden: 
                                if (value)
                                    i |= (int)System.IO.FileAttributes.Hidden;
                                else
                                    i &= ~ (int)System.IO.FileAttributes.Hidden;
                                break;
                            // Normal replaces every other attribute bit and ignores value, because
                            // Normal is only valid on its own.
                            case System.IO.FileAttributes.Normal: i = (int)System.IO.FileAttributes.Normal; break;
                            case System.IO.FileAttributes.ReadOnly: 
                                if (value)
                                    i |= (int)System.IO.FileAttributes.ReadOnly;
                                else
                                    i &= ~ (int)System.IO.FileAttributes.ReadOnly;
                                break;
                            case System.IO.FileAttributes.System:
                                if (value)
                                    i |= (int)System.IO.FileAttributes.System;
                                else
                                    i &= ~ (int)System.IO.FileAttributes.System;
                                break;
                            case System.IO.FileAttributes.Temporary: 
                                if (value)
                                    i |= (int)System.IO.FileAttributes.Temporary;
                                else
                                    i &= ~ (int)System.IO.FileAttributes.Temporary;
                                break;
                            // Compressed, Directory and any other attribute not listed throw in
                            // the Win32 branch.
                            default: throw new System.Exception(attribute + " unmnaged");
                        }

                        // All bits are written back in one call.
                        FileSystemLongNames.SetFileAttributes(filename, i);
                        break;
                    case FileManagerType.DotNet:
                        System.IO.FileInfo fi = new System.IO.FileInfo(filename);
                        // The DotNet branch accepts any attribute and simply sets or clears its
                        // bits.
                        if (value)
                            fi.Attributes |= attribute;
                        else
                            fi.Attributes &= ~attribute;
                        break;
                    default: throw new System.Exception(fileManagerType + " unmanaged");
                }
            }
        }

        /// <summary>
        /// Numbers weekdays from Monday = 1 to Sunday = 7, so Sunday ends the week rather than
        /// starting it as in DayOfWeek.
        /// </summary>
        protected static int ReplacePlaceholders_DayOfWeek(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday: return 1;
                case DayOfWeek.Tuesday: return 2;
                case DayOfWeek.Wednesday: return 3;
                case DayOfWeek.Thursday: return 4;
                case DayOfWeek.Friday: return 5;
                case DayOfWeek.Saturday: return 6;
                case DayOfWeek.Sunday: return 7;
            }
            // Reached only for a value outside DayOfWeek's seven members.
            return 1;
        }

        /// <summary>
        /// Expands date placeholders. Fixed tags such as "[YEAR]" or "[DATE_TIME]" take their value
        /// from date; tags with an offset such as "[YEAR-1Y]" are then worked out by counting back
        /// from the current time.
        /// </summary>
        public static string ReplacePlaceholders(string originalText, System.DateTime date)
        {
            string text = originalText;

            text = text.Replace("[YEAR]", date.ToString("yyyy"));
            text = text.Replace("[MONTH]", date.ToString("MM"));
            text = text.Replace("[DAY]", date.ToString("dd"));
            text = text.Replace("[WEEKDAY]", ReplacePlaceholders_DayOfWeek(date.DayOfWeek).ToString());
            text = text.Replace("[WEEK]", DateTimeSupport.GetWeekOfTheYear(date).ToString());
            // The quoted separators give a fixed "dd/MM/yyyy" form whatever the current culture's
            // date separator is.
            text = text.Replace("[DATE]", date.ToString("dd'/'MM'/'yyyy"));
            text = text.Replace("[DATE_TIME]", date.ToString("dd'/'MM'/'yyyy' 'HH':'mm"));
            text = text.Replace("[TIME]", date.ToString("HH':'mm"));

            // Offset tags are searched for only when the text still holds '[', '-' and ']' after
            // the fixed replacements.
            if (text.Contains("[") && text.Contains("-") && text.Contains("]"))
            {
                // Splitting on the three tag characters turns "backup_[YEAR-1Y]_[MONTH-2M]" into
                // "backup_", "YEAR", "1Y", "_", "MONTH", "2M", so each tag name is followed by its
                // offset.
                string[] parts = text.Split(new char[]{'[','-',']'}, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < parts.Length; i++)
			    {
                    // fromDate starts at the current local time for every piece and is then moved
                    // back by the offset.
                    DateTime fromDate = System.DateTime.Now;
                    string tag = "";

                    if (i < parts.Length - 1)
                    {
                        int offset=0;
                        // The piece after the name is the offset: all characters but the last form
                        // the number, the last one the unit.
                        string value = parts[i + 1].ToUpper();
                        if (value.Length >= 2)
                        {
                            // A number that does not parse leaves offset at 0, and zero offsets
                            // are not replaced.
                            int.TryParse(value.Substring(0, value.Length -1), out offset);
                            if (offset != 0)
                            {
                                if (value.EndsWith("Y"))
                                {
                                    fromDate = fromDate.AddYears(-offset);
                                    // The tail of the tag is rebuilt from the parsed number, for
                                    // example "-1Y]", to find the exact text to replace.
                                    tag = "-" + offset + "Y]";
                                }
                                else if (value.EndsWith("M"))
                                {
                                    fromDate = fromDate.AddMonths(-offset);
                                    tag = "-" + offset + "M]";
                                }
                                else if (value.EndsWith("D"))
                                {
                                    fromDate = fromDate.AddDays(-offset);
                                    tag = "-" + offset + "D]";
                                }
                                else
                                    continue;
                            }
                        }                        
                    }

                    // Pieces without a valid offset after them, such as "backup_" or "2M" itself,
                    // are skipped.
                    if (tag == "")
                        continue;

                    // Only YEAR, MONTH, DAY, WEEK and WEEKDAY can carry an offset; for
                    // "[MONTH-2M]" the text is replaced by the month two months before now.
                    switch (parts[i].ToUpper())
                    {
                        case "YEAR":
                            tag = "[" + parts[i].ToUpper() + tag;
                            text = text.Replace(tag, fromDate.ToString("yyyy"));
                            break;
                        case "MONTH":
                            tag = "[" + parts[i].ToUpper() + tag;
                            text = text.Replace(tag, fromDate.ToString("MM"));
                            break;
                        case "DAY":
                            tag = "[" + parts[i].ToUpper() + tag;
                            text = text.Replace(tag, fromDate.ToString("dd"));
                            break;
                        case "WEEK":
                            tag = "[" + parts[i].ToUpper() + tag;
                            text = text.Replace(tag, DateTimeSupport.GetWeekOfTheYear(fromDate).ToString());
                            break;
                        case "WEEKDAY":
                            tag = "[" + parts[i].ToUpper() + tag;
                            text = text.Replace(tag, ReplacePlaceholders_DayOfWeek(fromDate.DayOfWeek).ToString());
                            break;
                        // Any other name leaves its tag in the text untouched.
                        default:
                            continue;
                    }
			    }
            }
         
            // Tags that were not recognised stay in the returned text as written.
            return text;
        }


        #endregion
    }
}
