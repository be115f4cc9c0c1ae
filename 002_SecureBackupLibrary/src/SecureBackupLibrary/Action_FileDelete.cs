/*
 * Defines the "FileDelete" task action, which deletes files under a folder and can then remove
 * empty folders. The constructor registers its parameters: a path with date placeholders,
 * recursion, an archive-flag filter, age and filename filters, and the empty-folder options.
 * Execute runs on a BackgroundWorker and resolves the path's placeholders. It then takes the
 * filtered file list from FileSupport.SelectFiles and deletes the files one by one with progress
 * reports and per-file logs. If asked, it removes empty folders, and it ends with a summary log
 * whose level reflects errors and skipped files. All file system work goes through FileSupport,
 * using the file manager type of the owning task set.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    public class Action_FileDelete : Action__Base
    {
        /// <summary>
        /// Type key and description returned by GetActionType and GetActionDescription.
        /// </summary>
        public const string ACTION_TYPE = "FileDelete";
        public const string ACTION_DESCRIPTION = "File: cancellazione dei files";

        /// <summary>
        /// These keys both register the parameters in the constructor and read them back through
        /// the indexer in Execute.
        /// </summary>
        public const string PARAM_PATH = "Path";
        public const string PARAM_RECURSIVE = "Recursive";
        public const string PARAM_REMOVE_EMPTY_FOLDER = "RemoveEmptyFolder";
        public const string PARAM_REMOVE_EMPTY_SUBFOLDER = "RemoveEmptySubFolders";
        public const string PARAM_FILE_FILTER_ARCHIVE_FLAG = "FilterArchiveFlag";
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge";
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge";
        public const string PARAM_FILE_FILTER_FILENAME_INCLUDE = "FilterFilenameInclude";
        public const string PARAM_FILE_FILTER_FILENAME_EXCLUDE = "FilterFilenameExclude";


        /// <summary>
        /// Date tokens that may appear in the path; the placeholder list given to the Path
        /// parameter uses the same tokens.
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


        public Action_FileDelete(Task parent)
            : base(parent)
        {
            // The option string is a "|"-separated list of "class:" groups and
            // "placeholder:token:description" entries, whose tokens repeat the PLACEHOLDER_
            // constants above.
            Parameters.Add(new Parameter(this,
                EParameterType.Path, PARAM_PATH, "Cartella da cancellare", "", true,
                "class:Semplice" +
                "|class:Avanzata" +
                "|placeholder:[YEAR]:Anno corrente" +
                "|placeholder:[YEAR-1Y]:Anno (data di riferimento = 1 anno fa)" +
                "|placeholder:[YEAR-1M]:Anno (data di riferimento = 1 mese fa)" +
                "|placeholder:[YEAR-1D]:Anno (data di riferimento = ieri)" +
                "|placeholder:[MONTH]:Mese corrente" +
                "|placeholder:[MONTH-1M]:Mese (data di riferimento = 1 mese fa)" +
                "|placeholder:[MONTH-1D]:Mese (data di riferimento = ieri)" +
                "|placeholder:[DAY]:Giorno corrente" +
                "|placeholder:[DAY-1D]:Giorno (data di riferimento = ieri)" +
                "|placeholder:[WEEK]:N° della settimana nel corso dell'anno" +
                "|placeholder:[WEEK-1Y]:N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)" +
                "|placeholder:[WEEK-1M]:N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)" +
                "|placeholder:[WEEK-1D]:N° della settimana nel corso dell'anno (data di riferimento = ieri)" +
                "|placeholder:[WEEKDAY]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)" +
                "|placeholder:[WEEKDAY-1Y]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)" +
                "|placeholder:[WEEKDAY-1M]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)" +
                "|placeholder:[WEEKDAY-1D]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"

                )
                );

            // Boolean values are stored as strings. Execute treats anything other than "0" as
            // true, so the default "1" means recursive.
            Parameters.Add(new Parameter(this,
                EParameterType.Boolean, 
                PARAM_RECURSIVE, "Includi le sottocartelle", "1", true,
                ""
                )
                );


            // Each enum entry pairs the integer value of an EFileFlag with its label. DontUse
            // means the archive flag is not used as a filter.
            Parameters.Add(
                new Parameter_FileFlag(this,
                EParameterType.Enum,
                PARAM_FILE_FILTER_ARCHIVE_FLAG, "Flag 'Archivio' del file", "", true,
                "class:Avanzata" +
                "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW +
                "|enum:" + (int)EFileFlag.DontUse + ":Non considerare" +
                "|enum:" + (int)EFileFlag.Checked + ":" + FileSupport.ToString(EFileFlag.Checked) +
                "|enum:" + (int)EFileFlag.Unchecked + ":" + FileSupport.ToString(EFileFlag.Unchecked)
                )
                );


            Parameters.Add(new Parameter_Age(this,
                EParameterType.Age,
                PARAM_FILE_FILTER_AGEMIN, "File più vecchi di", "-1|0", true,
                "class:Avanzata"
                )
                );

            Parameters.Add(new Parameter_Age(this,
                EParameterType.Age,
                PARAM_FILE_FILTER_AGEMAX, "File più recenti di", "-1|0", true,
                "class:Avanzata" +
                "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW
                )
                );

            Parameters.Add(new Parameter_MaskFilename(this,
                EParameterType.Text, PARAM_FILE_FILTER_FILENAME_INCLUDE, "Includi files (*=wildcard |=separatore .=estensione)", "", true,
                "class:Avanzata"
                )
                );

            Parameters.Add(new Parameter_MaskFilename(this,
                EParameterType.Text, PARAM_FILE_FILTER_FILENAME_EXCLUDE, "Escludi files (*=wildcard |=separatore .=estensione)", "", true,
                "class:Avanzata" +
                "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW
                )
                );

            // Defaults are chosen so that empty subfolders are removed while the reference folder
            // itself is kept.
            Parameters.Add(new Parameter(this,
                EParameterType.Boolean, PARAM_REMOVE_EMPTY_SUBFOLDER, "Rimuovi le sotto-cartelle vuote", "1", true,
                "class:Avanzata"
                )
                );

            Parameters.Add(new Parameter(this,
                EParameterType.Boolean, PARAM_REMOVE_EMPTY_FOLDER, "Rimuovi cartella di riferimento", "0", true,
                "class:Avanzata"
                )
                );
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
        /// The outcome is passed back through e.Result: false when the folder is missing or an
        /// exception escapes, and true after a full run. An abort or a null file list returns
        /// without setting it.
        /// </summary>
        public override void Execute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Log l;

            try
            {
            // Start time for the execution-time log written at the end.
            DateTime now = DateTime.Now;
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            Parameter lastResult = this[PARAM_LAST_RESULT];
            // Read from the task set that owns this action's task, and passed to every FileSupport
            // call below.
            FileManagerType fileManagerType = ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType;
            // A boolean parameter counts as true unless its value is exactly "0".
            bool recursive = (this[PARAM_RECURSIVE].Value != "0");
            bool removeEmptyFolder = (this[PARAM_REMOVE_EMPTY_FOLDER].Value != "0");
            bool removeEmptySubFolder = (this[PARAM_REMOVE_EMPTY_SUBFOLDER].Value != "0");
            string path = ReplacePlaceholders(this[PARAM_PATH].Value, DateTime.Now);
            string path0 = path;


            // A missing folder stops the action before any files are selected.
            if (FileSupport.DirectoryExists(path0, fileManagerType) == false)
            {
                l = new Log();
                l.Detail = ELogLevel_Detail.Summary;
                // The log is a Warning when placeholder substitution changed the path, and
                // Critical when the configured path was used verbatim.
                if (path != this[PARAM_PATH].Value)
                    l.Level = ELogLevel_Level.Warning;
                else
                    l.Level = ELogLevel_Level.Critical;
                l.Description = "La cartella '" + path + "' non esiste";
                AddLog(l);
                e.Result = false;
                return;
            }
            path = path0;


            bool reportMultiPathWarning = false;
            DynamicArray<string> subdirectories;
            // Applies the include and exclude masks, the age range and the archive flag in one
            // selection. It also fills subdirectories for the empty-folder pass and sets
            // reportMultiPathWarning for the summary.
            DynamicArray<string> files = FileSupport.SelectFiles(fileManagerType, path0, recursive,
                (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_INCLUDE], (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_EXCLUDE],                
                (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN],
                (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX],
                (Parameter_FileFlag)this[PARAM_FILE_FILTER_ARCHIVE_FLAG],
                ref reportMultiPathWarning, this, worker, lastResult,
                out subdirectories, false);

            // A null list ends the action with no summary log and no result.
            if (files == null)
                return;

            int partialPerc = 0;
            int fileCount = 0;
            int fileCountTotal = files.Count;
            int fileDeleted = 0;
            int fileRemained = 0;
            int fileInError = 0;

            for (int f = 0; f < fileCountTotal; f++)
            {                
                partialPerc++;
                if (partialPerc >= 0)
                {
                    partialPerc = 0;
                    // Percentage of files already handled. For example, f = 1 of 3 gives
                    // round(33.3) = 33, while the message shows the 1-based position "2/3".
                    fileCount = (int)Math.Round((double)100 * f / fileCountTotal);
                    lastResult.Value = "Eliminazione files (" + fileCount + "% - " + (f + 1) + "/" + fileCountTotal + ") " + files[f] + " ...";
                    worker.ReportProgress(fileCount, lastResult);
                    // The abort check runs before each file, so a cancelled run leaves the
                    // remaining files untouched.
                    if (TestAborting(worker))
                        return;
                }




                // The file may have vanished since it was selected. It is logged as Critical but
                // not counted in any total.
                if (FileSupport.FileExists(files[f], fileManagerType) == false)
                {
                    l = new Log();
                    l.Detail = ELogLevel_Detail.Detail;
                    l.Level = ELogLevel_Level.Critical;
                    l.Description = "Non esiste? " + files[f];
                    AddLog(l);
                }
                else
                {
                    l = new Log();
                    l.Detail = ELogLevel_Detail.Detail;
                    l.Level = ELogLevel_Level.Normal;
                    l.Description = files[f];
                    AddLog(l);

                    try
                    {
                        // Read-only files are not deleted. They are counted in fileRemained, which
                        // turns the summary into a Warning.
                        if (FileSupport.GetFileAttribute(files[f], FileAttributes.ReadOnly, fileManagerType))
                        {
                            l = new Log();
                            l.Detail = ELogLevel_Detail.Detail;
                            l.Level = ELogLevel_Level.Warning;
                            l.Description = "File di sola lettura: '" + files[f] + "'";
                            AddLog(l);
                            fileRemained++;

                        }
                        else
                        {
            FileSupport.DeleteFile(files[f], fileManagerType);
                        fileDeleted++;
                    }
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is logged and counted, and the loop goes on with the
                        // next file.
                        l = new Log();
                        l.Detail = ELogLevel_Detail.Detail;
                        l.Level = ELogLevel_Level.Critical;
                        l.Description = "Impossibile eliminare il file '" + files[f] + "'. Errore:" + ex.Message;
                        AddLog(l);
                        fileInError++;
                    }
            }
            }

            // Runs only when RemoveEmptySubFolders is set, which is also the only path by which
            // the reference folder can be removed.
            if (removeEmptySubFolder)
            {
                // Entry 0 of subdirectories is left out unless RemoveEmptyFolder is on;
                // CheckValuesFromControllers ties that option to this branch.
                int minIndex = 0;
                if (removeEmptyFolder == false)
                    minIndex = 1;
                int fileWithSuccess = 0;
                // The list is walked backwards. Where a folder is listed before its subfolders,
                // the subfolders are removed first, so the parent can be found empty in the same
                // pass.
                for (int d = subdirectories.Count - 1; d >= minIndex; d--)
                {
                    try
                    {
                        // A folder is deleted only when it has neither subfolders nor files. An
                        // error on a single folder is ignored and the loop continues.
                        if (FileSupport.DirectoryExists(subdirectories[d], fileManagerType))
                            if (FileSupport.GetDirectories(subdirectories[d], false, fileManagerType).Length == 0)
                            if (FileSupport.GetFiles(subdirectories[d], false, fileManagerType).Length == 0)
                            {
                                FileSupport.DeleteDirectory(subdirectories[d], fileManagerType);
                                // Counts removed directories, not files.
                                fileWithSuccess++;
                            }
                    }
                    catch { }
                }
                l = new Log();
                l.Detail = ELogLevel_Detail.Detail;
                l.Level = ELogLevel_Level.Normal;
                l.Description = "Eliminate " + fileWithSuccess + " directory vuote.";
                AddLog(l);
            }


            l = new Log();
            l.Detail = ELogLevel_Detail.Detail;
            l.Level = ELogLevel_Level.Normal;
            l.Description = "Tempo di esecuzione: " + (DateTime.Now - now).TotalMilliseconds + "ms";
            AddLog(l);


            l = new Log();
            l.Detail = ELogLevel_Detail.Summary;
            // Any delete error makes the summary Critical; otherwise any read-only skip makes it a
            // Warning. For example, 8 deleted, 1 error and 1 read-only report "Eliminati 8 su 10"
            // as Critical.
            if (fileInError > 0)
            {
                l.Level = ELogLevel_Level.Critical;
                    l.Description = "Eliminati " + fileDeleted + " su " + (fileDeleted + fileInError + fileRemained) + " files in '" + path0 + "'";
            }
            else if (fileRemained > 0)
            {
                l.Level = ELogLevel_Level.Warning;
                    l.Description = "Eliminati " + fileDeleted + " su " + (fileDeleted + fileInError + fileRemained) + " files in '" + path0 + "'";
            }
            else
            {
                l.Level = ELogLevel_Level.Normal;
                l.Description = "Eliminati " + fileDeleted + " files in '" + path0 + "'";
            }
            // Access errors during selection force the level to Critical whatever the counts are.
            if (reportMultiPathWarning)
            {
                l.Description += "(Errore di accesso alle sottocartelle)";
                l.Level = ELogLevel_Level.Critical;
            }
            AddLog(l);
            e.Result = true;

            }
            catch (Exception ex)
            {
                // An unexpected exception is logged with its full text at Summary detail, and the
                // action reports failure.
                l = new Log();
                l.Description = ToString() + " - Errore interno:" + ex.ToString();
                l.Level = ELogLevel_Level.Critical;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);
                e.Result = false;
            }
            catch 
            {
                l = new Log();
                l.Description = ToString() + " - Errore grave sconosciuto";
                l.Level = ELogLevel_Level.Critical;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);
                e.Result = false;
            }
        }

        /// <summary>
        /// Shortens long paths for display: anything over 30 characters keeps ".." plus the last
        /// 30. For example, a 45-character path becomes 32 characters.
        /// </summary>
        public override string ToString()
        {
            string path = this[PARAM_PATH].Value;
            if (path.Length > 30)
                path = ".." + path.Substring(path.Length - 30);
            return "File: cancellazione dei files ['" + path + "']";
        }
        /// <summary>
        /// Validates the values currently in the editing controls rather than the stored values,
        /// and only once the base checks pass. Returns "" when valid, or an error message.
        /// </summary>
        public override string CheckValuesFromControllers()
        {
            string result = base.CheckValuesFromControllers();
            if (result == "")
            {
                string removeEmptyFolder = this[PARAM_REMOVE_EMPTY_FOLDER].Controller.GetValue();
                string removeEmptySubFolder = this[PARAM_REMOVE_EMPTY_SUBFOLDER].Controller.GetValue();
                // Execute removes the reference folder only inside the empty-subfolder pass, so
                // turning that option on by itself would have no effect.
                if (removeEmptyFolder != "0" && removeEmptySubFolder == "0")
                {
                    result = "Non è possibile rimuovere la 'cartella di riferimento' se non è impostata la 'cancellazione delle sottocartelle'";
                }           
            }
            return result;
        }

        /// <summary>
        /// Delegates to FileSupport with the given date as the reference date.
        /// </summary>
        protected string ReplacePlaceholders(string originalText, DateTime date)
        {
            return FileSupport.ReplacePlaceholders(originalText, date);
        }

    }
}
