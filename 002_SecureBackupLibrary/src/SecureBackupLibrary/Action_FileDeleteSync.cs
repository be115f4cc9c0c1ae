/*
 * A task action that deletes, under a working folder, each selected file that has no counterpart
 * at the same relative path under a reference folder. The constructor registers the action's
 * parameters. Execute expands both folder paths, lets FileSupport pick the files by name, age and
 * archive-flag filters, and then checks each file against the reference tree. It then optionally
 * removes emptied subfolders and logs a summary. CheckValuesFromControllers enforces the one
 * cross-field rule before values are stored.
 */
using System;
using System.ComponentModel;
using System.IO;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Deletes the files of a folder which don't exist in a reference folder.
    /// </summary>
    public class Action_FileDeleteSync : Action__Base
    {
        /// <summary>
        /// Identifier returned by GetActionType; ACTION_DESCRIPTION is returned by
        /// GetActionDescription.
        /// </summary>
        public const string ACTION_TYPE = "FileDeleteSync";
        public const string ACTION_DESCRIPTION = "File: cancellazione sincronizzata dei files";

        /// <summary>
        /// Keys under which the parameters are registered in the constructor and read back through
        /// this[...] in Execute and CheckValuesFromControllers.
        /// </summary>
        public const string PARAM_PATH = "Path";
        public const string PARAM_PATH_REFERENCE = "PathReference";
        public const string PARAM_RECURSIVE = "Recursive";
        public const string PARAM_REMOVE_EMPTY_FOLDER = "RemoveEmptyFolder";
        public const string PARAM_REMOVE_EMPTY_SUBFOLDER = "RemoveEmptySubFolders";
        public const string PARAM_FILE_FILTER_ARCHIVE_FLAG = "FilterArchiveFlag";
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge";
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge";
        public const string PARAM_FILE_FILTER_FILENAME_INCLUDE = "FilterFilenameInclude";
        public const string PARAM_FILE_FILTER_FILENAME_EXCLUDE = "FilterFilenameExclude";

        /// <summary>
        /// Tokens matching the placeholder entries offered in the two folder parameters' attribute
        /// strings; the expansion itself is done by FileSupport.ReplacePlaceholders.
        /// </summary>
        public const string PLACEHOLDER_YEAR = "[YEAR]";
        public const string PLACEHOLDER_YEAR_1Y = "[YEAR-1Y]";
        public const string PLACEHOLDER_YEAR_1M = "[YEAR-1M]";
        public const string PLACEHOLDER_YEAR_1D = "[YEAR-1D]";
        public const string PLACEHOLDER_MONTH = "[MONTH]";
        public const string PLACEHOLDER_MONTH_1M = "[MONTH-1M]";
        public const string PLACEHOLDER_MONTH_1D = "[MONTH-1D]";
        public const string PLACEHOLDER_DAY = "[DAY]";
        public const string PLACEHOLDER_DAY_1D = "[DAY-1D]";
        public const string PLACEHOLDER_WEEK = "[WEEK]";
        public const string PLACEHOLDER_WEEK_1Y = "[WEEK-1Y]";
        public const string PLACEHOLDER_WEEK_1M = "[WEEK-1M]";
        public const string PLACEHOLDER_WEEK_1D = "[WEEK-1D]";
        public const string PLACEHOLDER_WEEKDAY = "[WEEKDAY]";
        public const string PLACEHOLDER_WEEKDAY_1Y = "[WEEKDAY-1Y]";
        public const string PLACEHOLDER_WEEKDAY_1M = "[WEEKDAY-1M]";
        public const string PLACEHOLDER_WEEKDAY_1D = "[WEEKDAY-1D]";


        public Action_FileDeleteSync(Task parent)
            : base(parent)
        {
            // Optional attributes are pipe-separated entries such as class:name,
            // placeholder:token:label and enum:value:label. Boolean defaults are the strings "1"
            // and "0", and Execute treats any value other than "0" as true.
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH, "Cartella da cancellare", "", true, "class:Semplice|class:Avanzata|placeholder:[YEAR]:Anno corrente|placeholder:[YEAR-1Y]:Anno (data di riferimento = 1 anno fa)|placeholder:[YEAR-1M]:Anno (data di riferimento = 1 mese fa)|placeholder:[YEAR-1D]:Anno (data di riferimento = ieri)|placeholder:[MONTH]:Mese corrente|placeholder:[MONTH-1M]:Mese (data di riferimento = 1 mese fa)|placeholder:[MONTH-1D]:Mese (data di riferimento = ieri)|placeholder:[DAY]:Giorno corrente|placeholder:[DAY-1D]:Giorno (data di riferimento = ieri)|placeholder:[WEEK]:N° della settimana nel corso dell'anno|placeholder:[WEEK-1Y]:N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)|placeholder:[WEEK-1M]:N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)|placeholder:[WEEK-1D]:N° della settimana nel corso dell'anno (data di riferimento = ieri)|placeholder:[WEEKDAY]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)|placeholder:[WEEKDAY-1Y]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)|placeholder:[WEEKDAY-1M]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)|placeholder:[WEEKDAY-1D]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_RECURSIVE, "Includi le sottocartelle", "1", true, ""));
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_REFERENCE, "Cartella di riferimento", "", true, "class:Semplice|class:Avanzata|placeholder:[YEAR]:Anno corrente|placeholder:[YEAR-1Y]:Anno (data di riferimento = 1 anno fa)|placeholder:[YEAR-1M]:Anno (data di riferimento = 1 mese fa)|placeholder:[YEAR-1D]:Anno (data di riferimento = ieri)|placeholder:[MONTH]:Mese corrente|placeholder:[MONTH-1M]:Mese (data di riferimento = 1 mese fa)|placeholder:[MONTH-1D]:Mese (data di riferimento = ieri)|placeholder:[DAY]:Giorno corrente|placeholder:[DAY-1D]:Giorno (data di riferimento = ieri)|placeholder:[WEEK]:N° della settimana nel corso dell'anno|placeholder:[WEEK-1Y]:N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)|placeholder:[WEEK-1M]:N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)|placeholder:[WEEK-1D]:N° della settimana nel corso dell'anno (data di riferimento = ieri)|placeholder:[WEEKDAY]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)|placeholder:[WEEKDAY-1Y]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)|placeholder:[WEEKDAY-1M]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)|placeholder:[WEEKDAY-1D]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"));
            // The enum option values come from EFileFlag: -1 means the archive flag is ignored, 1
            // means set and 0 means cleared.
            Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_FILTER_ARCHIVE_FLAG, "Flag 'Archivio' del file", "", true,
                "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW
                + "|enum:" + (int)EFileFlag.DontUse + ":Non considerare"
                + "|enum:" + (int)EFileFlag.Checked + ":" + FileSupport.ToString(EFileFlag.Checked)
                + "|enum:" + (int)EFileFlag.Unchecked + ":" + FileSupport.ToString(EFileFlag.Unchecked)));
            // Age defaults are "-1|0"; the filter is interpreted by Parameter_Age and
            // FileSupport.SelectFiles.
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMIN, "File più vecchi di", "-1|0", true, "class:Avanzata"));
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMAX, "File più recenti di", "-1|0", true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_INCLUDE, "Includi files (*=wildcard |=separatore .=estensione)", "", true, "class:Avanzata"));
            Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_EXCLUDE, "Escludi files (*=wildcard |=separatore .=estensione)", "", true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_REMOVE_EMPTY_SUBFOLDER, "Rimuovi le sotto-cartelle vuote", "1", true, "class:Avanzata"));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_REMOVE_EMPTY_FOLDER, "Rimuovi cartella di riferimento", "0", true, "class:Avanzata"));
        }


        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }

        public override string GetActionType()
        {
            return ACTION_TYPE;
        }


        /// <summary>
        /// Runs on a BackgroundWorker and reports the outcome through e.Result: false on a missing
        /// folder or an internal error, true after a full run. Returning early on abort or on a
        /// null file list leaves e.Result unset. Each file ends in exactly one of four counters:
        /// deleted, kept because present in the reference, read-only, or error.
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            Log log;
            DateTime startTime;
            BackgroundWorker worker;
            Parameter lastResult;
            FileManagerType fileManagerType;
            bool recursive, removeEmptyFolder, removeEmptySubFolders;
            string path, pathReference;
            bool subFolderAccessError;
            DynamicArray<string> folders, files;
            int deletedCount, errorCount, readOnlyCount, existingCount, totalCount;
            int fileCount, index, percent, firstIndex, removedFolders;
            string referenceFile;

            try
            {
                startTime = DateTime.Now;
                worker = (BackgroundWorker)sender;
                // The last-result parameter doubles as the progress text passed to ReportProgress.
                lastResult = this[PARAM_LAST_RESULT];
                // The file access mode is read from the task set two levels up (Parent.Parent) and
                // passed to every FileSupport call.
                fileManagerType = ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType;

                recursive = this[PARAM_RECURSIVE].Value != "0";
                removeEmptyFolder = this[PARAM_REMOVE_EMPTY_FOLDER].Value != "0";
                removeEmptySubFolders = this[PARAM_REMOVE_EMPTY_SUBFOLDER].Value != "0";

                // Both paths are expanded with the current time before any check, so a placeholder
                // path can point to a different folder on each run.
                path = ReplacePlaceholders(this[PARAM_PATH].Value, DateTime.Now);
                pathReference = ReplacePlaceholders(this[PARAM_PATH_REFERENCE].Value, DateTime.Now);

                if (!FileSupport.DirectoryExists(path, fileManagerType))
                {
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Summary;
                    // A missing folder is only a Warning when placeholder expansion changed the
                    // path, and Critical when the configured text was used unchanged; the same
                    // rule applies to the reference folder below.
                    if (path != this[PARAM_PATH].Value) log.Level = ELogLevel_Level.Warning; else log.Level = ELogLevel_Level.Critical;
                    log.Description = "La cartella '" + path + "' non esiste";
                    AddLog(log);
                    e.Result = false;
                    return;
                }

                if (!FileSupport.DirectoryExists(pathReference, fileManagerType))
                {
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Summary;
                    if (pathReference != this[PARAM_PATH_REFERENCE].Value) log.Level = ELogLevel_Level.Warning; else log.Level = ELogLevel_Level.Critical;
                    log.Description = "La cartella '" + pathReference + "' non esiste";
                    AddLog(log);
                    e.Result = false;
                    return;
                }

                subFolderAccessError = false;
                // Returns the matching files and, through folders, the folders visited.
                // subFolderAccessError is set when a subfolder could not be read. A null result
                // means the selection stopped, and Execute returns without a summary.
                files = FileSupport.SelectFiles(fileManagerType, path, recursive,
                    (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_INCLUDE],
                    (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_EXCLUDE],
                    (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN],
                    (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX],
                    (Parameter_FileFlag)this[PARAM_FILE_FILTER_ARCHIVE_FLAG],
                    ref subFolderAccessError, this, worker, lastResult, out folders, false);
                if (files == null) return;

                deletedCount = 0;
                errorCount = 0;
                readOnlyCount = 0;
                existingCount = 0;
                fileCount = files.Count;
                for (index = 0; index < fileCount; index++)
                {
                    // Progress is measured before the current file is processed, so 4 files report
                    // 0, 25, 50 and 75 percent and the loop never reports 100.
                    percent = (int)Math.Round(100d * index / fileCount);
                    lastResult.Value = "Eliminazione files (" + percent + "% - " + (index + 1) + "/" + fileCount + ") " + files[index] + " ...";
                    worker.ReportProgress(percent, lastResult);
                    // An abort request ends the run at once, with no folder cleanup and no summary
                    // log.
                    if (TestAborting(worker)) return;

                    // A file that vanished after selection is logged as Critical but falls into
                    // none of the four counters.
                    if (!FileSupport.FileExists(files[index], fileManagerType))
                    {
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Detail;
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "Non esiste? " + files[index];
                        AddLog(log);
                    }
                    else
                    {
                        // The file name is logged before its outcome is known; the branch that
                        // keeps the file removes this entry again.
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Detail;
                        log.Level = ELogLevel_Level.Normal;
                        log.Description = files[index];
                        AddLog(log);

                        try
                        {
                            // Read-only files are never deleted, even when they are missing from
                            // the reference folder; they are only counted and logged as a Warning.
                            if (FileSupport.GetFileAttribute(files[index], FileAttributes.ReadOnly, fileManagerType))
                            {
                                log = new Log();
                                log.Detail = ELogLevel_Detail.Detail;
                                log.Level = ELogLevel_Level.Warning;
                                log.Description = "File di sola lettura: '" + files[index] + "'";
                                AddLog(log);
                                readOnlyCount++;
                            }
                            else
                            {
                                // The reference path is built by text substitution. With path
                                // "D:\A", file "D:\A\x.txt" and reference "E:\B", it becomes
                                // "E:\B\x.txt". String.Replace substitutes every occurrence of
                                // path, case-sensitively.
                                referenceFile = files[index].Replace(path, pathReference);
                                if (FileSupport.FileExists(referenceFile, fileManagerType))
                                {
                                    // The file is still present in the reference folder: it is kept and not logged
                                    Parent.LogList.RemoveAt(Parent.LogList.Count - 1);
                                    existingCount++;
                                }
                                else
                                {
                                    FileSupport.DeleteFile(files[index], fileManagerType);
                                    deletedCount++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged and counted, and the loop continues
                            // with the next file.
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Detail;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "Impossibile eliminare il file '" + files[index] + "'. Errore:" + ex.Message;
                            AddLog(log);
                            errorCount++;
                        }
                    }
                }

                // Folder cleanup runs only when removeEmptySubFolders is set, so removeEmptyFolder
                // has no effect on its own; CheckValuesFromControllers rejects that combination.
                if (removeEmptySubFolders)
                {
                    firstIndex = 0;
                    // Index 0 of folders is excluded from removal unless removeEmptyFolder is set.
                    if (!removeEmptyFolder) firstIndex = 1;
                    removedFolders = 0;
                    // Folders are visited from last to first, and each one is removed only if it
                    // has no subfolders and no files at the moment it is checked. A folder whose
                    // only child was removed earlier in this loop can therefore be removed too.
                    for (index = folders.Count - 1; index >= firstIndex; index--)
                    {
                        try
                        {
                            if (FileSupport.DirectoryExists(folders[index], fileManagerType))
                            {
                                if (FileSupport.GetDirectories(folders[index], false, fileManagerType).Length == 0)
                                {
                                    if (FileSupport.GetFiles(folders[index], false, fileManagerType).Length == 0)
                                    {
                                        FileSupport.DeleteDirectory(folders[index], fileManagerType);
                                        removedFolders++;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    log = new Log();
                    log.Detail = ELogLevel_Detail.Detail;
                    log.Level = ELogLevel_Level.Normal;
                    log.Description = "Eliminate " + removedFolders + " directory vuote.";
                    AddLog(log);
                }

                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                log.Description = "Tempo di esecuzione: " + (DateTime.Now - startTime).TotalMilliseconds + "ms";
                AddLog(log);

                log = new Log();
                log.Detail = ELogLevel_Detail.Summary;
                log.Level = ELogLevel_Level.Normal;
                // For example, 3 deleted, 1 error, 0 read-only and 2 existing give a total of 6
                // and a Critical summary. Critical is checked after Warning and overrides it.
                totalCount = deletedCount + errorCount + readOnlyCount + existingCount;
                log.Description = "File eliminati:" + deletedCount + " ";
                if (existingCount > 0)
                {
                    log.Description += "esistenti:" + existingCount + " ";
                }
                if (readOnlyCount > 0)
                {
                    log.Level = ELogLevel_Level.Warning;
                    log.Description += "sola lettura:" + readOnlyCount + " ";
                }
                if (errorCount > 0)
                {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += "non eliminati:" + errorCount + " ";
                }
                log.Description += " su " + totalCount + " files in '" + path + "'";
                // Any subfolder access error during selection forces the summary to Critical, even
                // if every file succeeded.
                if (subFolderAccessError)
                {
                    log.Description += "(Errore di accesso alle sottocartelle)";
                    log.Level = ELogLevel_Level.Critical;
                }
                AddLog(log);

                e.Result = true;
            }
            catch (Exception ex)
            {
                log = new Log();
                log.Description = ToString() + " - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
        }


        public override string ToString()
        {
            string path;

            path = this[PARAM_PATH].Value;
            // Keeps only the last 30 characters of long paths: a 40-character path is shown as
            // ".." followed by its final 30 characters.
            if (path.Length > 30) path = ".." + path.Substring(path.Length - 30);

            return "File: cancellazione sincronizzata dei files ['" + path + "']";
        }


        /// <summary>
        /// Validates the values currently held by the controllers, not the stored parameter values.
        /// The cross-field check runs only when the base checks returned an empty string, which
        /// means no error.
        /// </summary>
        public override string CheckValuesFromControllers()
        {
            string result;
            string removeEmptyFolder, removeEmptySubFolders;

            result = base.CheckValuesFromControllers();
            if (result == "")
            {
                removeEmptyFolder = this[PARAM_REMOVE_EMPTY_FOLDER].Controller.GetValue();
                removeEmptySubFolders = this[PARAM_REMOVE_EMPTY_SUBFOLDER].Controller.GetValue();
                if (removeEmptyFolder != "0" && removeEmptySubFolders == "0")
                {
                    result = "Non è possibile rimuovere la 'cartella di riferimento' se non è impostata la 'cancellazione delle sottocartelle'";
                }
            }

            return result;
        }


        /// <summary>
        /// Delegates expansion of the date placeholders to FileSupport, using the given reference
        /// date.
        /// </summary>
        protected string ReplacePlaceholders(string originalText, DateTime date)
        {
            return FileSupport.ReplacePlaceholders(originalText, date);
        }
    }
}
