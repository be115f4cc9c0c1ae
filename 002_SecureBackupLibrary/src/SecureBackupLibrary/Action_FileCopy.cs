/*
 * Copies the files of one source folder to a destination folder through a configurable file
 * manager, as one backup action. The constructor registers the action's parameters. Execute runs
 * on a BackgroundWorker and reads those parameters. It expands date placeholders in both paths,
 * checks the source folder, and checks or creates the destination. It then asks
 * FileSupport.SelectFiles for the filtered list and copies each selected file that still exists to
 * the same relative path under the destination, optionally changing the archive bit of the source
 * and the read-only bit of the copy. Every file system call goes through FileSupport with the file
 * manager read from the parent's parent, and the run ends with a summary log whose level rises to
 * Critical on any failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using Dalnevia;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Action__Base subclass whose settings live in the inherited Parameters collection and are
    /// read back by key through the indexer this[...].
    /// </summary>
    public class Action_FileCopy : Action__Base
    {
        /// <summary>
        /// Returned by GetActionType as the identifier of this kind of action.
        /// </summary>
        public const string ACTION_TYPE = "FileCopy";
        /// <summary>
        /// Returned by GetActionDescription; ToString writes the same wording as its own literal
        /// rather than reading this constant.
        /// </summary>
        public const string ACTION_DESCRIPTION = "File: copia dei files";

        /// <summary>
        /// Parameter keys: each is used once when the constructor registers the parameter and again
        /// in Execute or ToString to read it through this[...], so a key and its lookups must stay
        /// identical.
        /// </summary>
        public const string PARAM_PATH_SOURCE = "SourcePath";
        public const string PARAM_PATH_DESTINATION = "DestinationPath";
        public const string PARAM_DESTINATION_CREATE = "CreateDestination";
        /// <summary>
        /// Archive-bit action applied to the source file after it has been handled, unlike
        /// PARAM_FILE_FILTER_ARCHIVE_FLAG, which only filters the selection.
        /// </summary>
        public const string PARAM_FILE_OLDFILE_ARCHIVE_FLAG = "OldfileArchiveFlag";
        /// <summary>
        /// Read-only action applied to the copied file at the destination, not to the source.
        /// </summary>
        public const string PARAM_FILE_NEWFILE_READONLY_FLAG = "NewfileReadOnlyFlag";
        public const string PARAM_RECURSIVE = "Recursive";
        public const string PARAM_FILE_FILTER_ARCHIVE_FLAG = "FilterArchiveFlag";
        /// <summary>
        /// The two age keys are handed to SelectFiles as its minimum and maximum age filters.
        /// </summary>
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge";
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge";
        public const string PARAM_FILE_FILTER_FILENAME_INCLUDE = "FilterFilenameInclude";
        public const string PARAM_FILE_FILTER_FILENAME_EXCLUDE = "FilterFilenameExclude";
        /// <summary>
        /// When off, a file is copied only if its modified time or size differs at the destination.
        /// </summary>
        public const string PARAM_OVERWRITE = "Overwrite";

        /// <summary>
        /// NUMERO INDICANTE L'ANNO [YEAR]
        /// </summary>
        public const string PLACEHOLDER_YEAR = "[YEAR]";
        /// <summary>
        /// NUMERO INDICANTE L'ANNO - 1 [YEAR-1Y]
        /// </summary>
        public const string PLACEHOLDER_YEAR_1Y = "[YEAR-1Y]";
        /// <summary>
        /// NUMERO INDICANTE L'ANNO - 1 [YEAR-1M]
        /// </summary>
        public const string PLACEHOLDER_YEAR_1M = "[YEAR-1M]";
        /// <summary>
        /// NUMERO INDICANTE L'ANNO - 1 [YEAR-1D]
        /// </summary>
        public const string PLACEHOLDER_YEAR_1D = "[YEAR-1D]";        
        /// <summary>
        /// NUMERO INDICANTE IL MESE [MONTH]
        /// </summary>
        public const string PLACEHOLDER_MONTH = "[MONTH]";
        /// <summary>
        /// NUMERO INDICANTE IL MESE - 1 [MONTH-1M]
        /// </summary>
        public const string PLACEHOLDER_MONTH_1M = "[MONTH-1M]";
        /// <summary>
        /// NUMERO INDICANTE IL MESE - 1 [MONTH-1D]
        /// </summary>
        public const string PLACEHOLDER_MONTH_1D = "[MONTH-1D]";        
        /// <summary>
        /// NUMERO INDICANTE IL GIORNO [DAY]
        /// </summary>
        public const string PLACEHOLDER_DAY = "[DAY]";
        /// <summary>
        /// NUMERO INDICANTE IL GIORNO - 1 [DAY-1D]
        /// </summary>
        public const string PLACEHOLDER_DAY_1D = "[DAY-1D]";        
        /// <summary>
        /// NUMERO INDICANTE IL NUMERO DELLA SETTIMANA [WEEK]
        /// </summary>
        public const string PLACEHOLDER_WEEK = "[WEEK]";
        /// <summary>
        /// NUMERO INDICANTE IL NUMERO DELLA SETTIMANA [WEEK-1Y]
        /// </summary>
        public const string PLACEHOLDER_WEEK_1Y = "[WEEK-1Y]";
        /// <summary>
        /// NUMERO INDICANTE IL NUMERO DELLA SETTIMANA [WEEK-1M]
        /// </summary>
        public const string PLACEHOLDER_WEEK_1M = "[WEEK-1M]";
        /// <summary>
        /// NUMERO INDICANTE IL NUMERO DELLA SETTIMANA [WEEK-1D]
        /// </summary>
        public const string PLACEHOLDER_WEEK_1D = "[WEEK-1D]";        
        /// <summary>
        /// NUMERO INDICANTE IL GIORNO DELLA SETTIMANA [WEEKDAY] (1=Lun, 2=Mar, .., 7=Dom)
        /// </summary>
        public const string PLACEHOLDER_WEEKDAY = "[WEEKDAY]";
        /// <summary>
        /// NUMERO INDICANTE IL GIORNO DELLA SETTIMANA [WEEKDAY-1Y] (1=Lun, 2=Mar, .., 7=Dom)
        /// </summary>
        public const string PLACEHOLDER_WEEKDAY_1Y = "[WEEKDAY-1Y]";
        /// <summary>
        /// NUMERO INDICANTE IL GIORNO DELLA SETTIMANA [WEEKDAY-1M] (1=Lun, 2=Mar, .., 7=Dom)
        /// </summary>
        public const string PLACEHOLDER_WEEKDAY_1M = "[WEEKDAY-1M]";
        /// <summary>
        /// NUMERO INDICANTE IL GIORNO DELLA SETTIMANA [WEEKDAY-1D] (1=Lun, 2=Mar, .., 7=Dom)
        /// </summary>
        public const string PLACEHOLDER_WEEKDAY_1D = "[WEEKDAY-1D]";

        /// <summary>
        /// Registers the parameters, each with a key, a label, a default value and an options
        /// string made of pipe-separated entries such as class:..., placeholder:TOKEN:label,
        /// enum:code:label and tooltip:...; the placeholder entries list the PLACEHOLDER_ constants
        /// with a label for each.
        /// </summary>
        public Action_FileCopy(Task parent) : base(parent)
        {
            // The source path is the only parameter tagged with both class:Semplice and
            // class:Avanzata; its placeholder list matches the one offered for the destination
            // path.
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_SOURCE, "Cartella di origine", "", true
                , "class:Semplice"
                    + "|class:Avanzata"
                    + "|placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente"
                    + "|placeholder:" + PLACEHOLDER_YEAR_1Y + ":Anno (data di riferimento = 1 anno fa)"
                    + "|placeholder:" + PLACEHOLDER_YEAR_1M + ":Anno (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_YEAR_1D + ":Anno (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente"
                    + "|placeholder:" + PLACEHOLDER_MONTH_1M + ":Mese (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_MONTH_1D + ":Mese (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente"
                    + "|placeholder:" + PLACEHOLDER_DAY_1D + ":Giorno (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno"
                    + "|placeholder:" + PLACEHOLDER_WEEK_1Y + ":N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEK_1M + ":N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEK_1D + ":N° della settimana nel corso dell'anno (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY_1Y + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY_1M + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY_1D + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"
            ));
            // Default "1" turns recursion on; Execute treats any value other than "0", including
            // an empty one, as true.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_RECURSIVE, "Includi le sottocartelle", "1", true, ""));
            // Filter on the source archive bit, passed to SelectFiles; enum code -1 is labelled as
            // ignoring the bit, and codes 1 and 0 are labelled with FileSupport.ToString of
            // Checked and Unchecked. The default is empty, not one of those codes.
            Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_FILTER_ARCHIVE_FLAG, "Flag 'Archivio' del file", "", true
                , "class:Avanzata"
                    + "|enum:-1:Non considerare"
                    + "|enum:1:" + FileSupport.ToString(EFileFlag.Checked)
                    + "|enum:0:" + FileSupport.ToString(EFileFlag.Unchecked)
            ));
            // Default "-1" is the code labelled as leaving the bit unchanged;
            // OPTIONAL_PARAM__BREAKFLOW is appended to the options of this parameter and of the
            // age-max and exclude-mask parameters.
            Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_OLDFILE_ARCHIVE_FLAG, "Nuovo flag 'Archivio' del file", "-1", true
                , "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW
                    + "|enum:-1:Lascia inalterato"
                    + "|enum:1:" + FileSupport.ToString(EFileFlag.Checked)
                    + "|enum:0:" + FileSupport.ToString(EFileFlag.Unchecked)
            ));
            // Both age parameters default to "-1|0" and reach SelectFiles as Parameter_Age objects
            // without being read here.
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMIN, "File più vecchi di", "-1|0", true, "class:Avanzata"));
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMAX, "File più recenti di", "-1|0", true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            // Include and exclude masks are Parameter_MaskFilename objects handed to SelectFiles;
            // the label describes * as wildcard and | as separator between masks.
            Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_INCLUDE, "Includi files (*=wildcard |=separatore .=estensione)", "", true, "class:Avanzata"));
            Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_EXCLUDE, "Escludi files (*=wildcard |=separatore .=estensione)", "", true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            // The destination path carries the same placeholder entries as the source but has no
            // class entry.
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_DESTINATION, "Cartella di destinazione", "", true
                , "placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente"
                    + "|placeholder:" + PLACEHOLDER_YEAR_1Y + ":Anno (data di riferimento = 1 anno fa)"
                    + "|placeholder:" + PLACEHOLDER_YEAR_1M + ":Anno (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_YEAR_1D + ":Anno (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente"
                    + "|placeholder:" + PLACEHOLDER_MONTH_1M + ":Mese (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_MONTH_1D + ":Mese (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente"
                    + "|placeholder:" + PLACEHOLDER_DAY_1D + ":Giorno (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno"
                    + "|placeholder:" + PLACEHOLDER_WEEK_1Y + ":N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEK_1M + ":N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEK_1D + ":N° della settimana nel corso dell'anno (data di riferimento = ieri)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY_1Y + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY_1M + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)"
                    + "|placeholder:" + PLACEHOLDER_WEEKDAY_1D + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"
            ));
            // Only consulted when the destination folder is missing; any value but "0" lets
            // Execute create it.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_DESTINATION_CREATE, "Crea cartella se non esiste", "1", true, ""));
            // Default "1" means always overwrite; with "0" Execute compares modified time and size
            // first, as the tooltip describes.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_OVERWRITE, "Sovrascrivi sempre", "1", true, "class:Avanzata|tooltip:Se il file a destinazione ha la stessa data e dimensione si puo' non sovrascrivere"));
            // Default "0" is the code labelled Unchecked; code -1 is labelled as keeping the
            // copy's read-only bit as the original had it.
            Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_NEWFILE_READONLY_FLAG, "Flag 'Sola lettura' a destinaz.", "0", true
                , "class:Avanzata"
                    + "|enum:-1:Uguale a originale"
                    + "|enum:1:" + FileSupport.ToString(EFileFlag.Checked)
                    + "|enum:0:" + FileSupport.ToString(EFileFlag.Unchecked)
            ));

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
        /// DoWork handler: sender must be the BackgroundWorker. e.Result becomes true after the
        /// summary log, or false when a folder check, the destination creation or an unexpected
        /// exception stops the run. When SelectFiles returns null or TestAborting reports an abort,
        /// the method returns without setting e.Result or writing the summary.
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            // The outer try turns any exception not handled inside, such as a failed cast of a
            // parameter or a throw from SelectFiles, into a Critical log and a false result.
            try
            {
                Log log;
                // Taken before any work so the final detail log reports the whole run time in
                // milliseconds.
                DateTime start = DateTime.Now;
                BackgroundWorker worker = (BackgroundWorker)sender;

                // This parameter object doubles as the progress payload: its Value is rewritten
                // with a status line and passed to ReportProgress as the user state, and it is
                // also handed to SelectFiles.
                Parameter parLastResult = this[PARAM_LAST_RESULT];
                // ottiene il file manager da usare
                FileManagerType fileManager = ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType;

                // Boolean parameters are read as true unless their value is exactly "0".
                bool includeSubDir = (this[PARAM_RECURSIVE].Value != "0");
                bool createDir = (this[PARAM_DESTINATION_CREATE].Value != "0");
                bool overwrite = (this[PARAM_OVERWRITE].Value != "0");
                // Both flag settings are read through Value_ArchiveFlag, the read-only one
                // included.
                EFileFlag oldFileArchiveFlag = ((Parameter_FileFlag)this[PARAM_FILE_OLDFILE_ARCHIVE_FLAG]).Value_ArchiveFlag;
                EFileFlag newFileReadOnlyFlag = ((Parameter_FileFlag)this[PARAM_FILE_NEWFILE_READONLY_FLAG]).Value_ArchiveFlag;
                // Esegue un preprocessing preliminare dei parametri di origine/destinazione

                String sourcePath = ReplacePlaceholders(this[PARAM_PATH_SOURCE].Value, DateTime.Now);
                // length is the character count of the expanded source path; it is recomputed
                // after the checks and later used to cut that prefix off each selected file path.
                int length = sourcePath.Length;


                // destinazione
                String destPath = ReplacePlaceholders(this[PARAM_PATH_DESTINATION].Value, DateTime.Now);


                // effettua una serie di controlli preliminari
                // verifica se la cartella di origine esiste effettivamente
                String inputDir = sourcePath;
                // A missing source folder ends the run with a false result; the level is Warning
                // when placeholder expansion changed the configured text and Critical when the
                // path was used exactly as written.
                if (!FileSupport.DirectoryExists(inputDir, fileManager))
                {
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Summary;
                    if (sourcePath != this[PARAM_PATH_SOURCE].Value)
                        log.Level = ELogLevel_Level.Warning;
                    else
                        log.Level = ELogLevel_Level.Critical;
                    log.Description = "La cartella '" + sourcePath + "' non esiste";
                    AddLog(log);
                    e.Result = false;
                    return;
                }
                // verifica se la cartella di destinazione esiste effettivamente
                String outputDir = destPath;
                // The two branches split the missing-destination case on createDir; when the
                // folder already exists neither runs and execution goes on to file selection.
                if (!FileSupport.DirectoryExists(outputDir, fileManager) && !createDir)
                {
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Summary;
                    log.Level = ELogLevel_Level.Critical;
                    log.Description = "La cartella di destinazione '" + destPath + "' non esiste";
                    AddLog(log);
                    e.Result = false;
                    return;
                }
                else if (!FileSupport.DirectoryExists(outputDir, fileManager) && createDir)
                {
                    try
                    {
                        // The folder is checked again after CreateDirectory, so a call that
                        // returns without creating it still fails the run; an exception from the
                        // call gets the same Critical log and false result in the catch below.
                        FileSupport.CreateDirectory(outputDir, fileManager);
                        if (!FileSupport.DirectoryExists(outputDir, fileManager))
                        {
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Summary;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "Impossibile creare la cartella di destinazione '" + destPath + "'";
                            AddLog(log);
                            e.Result = false;
                            return;
                        }
                    }
                    catch (Exception ex1)
                    {
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Summary;
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "Impossibile creare la cartella di destinazione '" + destPath + "' Errore:" + ex1.Message;
                        AddLog(log);
                        e.Result = false;
                        return;
                    }
                }
                // ok la cartella di destin. esiste

                sourcePath = inputDir; destPath = outputDir;
                // Example: source "D:\Dati" (7 characters) and file "D:\Dati\sub\a.txt" give
                // Substring(7) = "\sub\a.txt", so with destination "E:\Bak" the target is
                // "E:\Bak\sub\a.txt". This relies on every selected path beginning with the source
                // path text.
                length = sourcePath.Length;

                #region gestione ricorsione
                bool subFolderAccessError = false;
                // Filtering by name masks, age and the archive flag happens inside SelectFiles.
                // subFolderAccessError is set there when subfolders could not be read, and it is only
                // reported in the summary.
                DynamicArray<String> selFiles = FileSupport.SelectFiles(fileManager, inputDir, includeSubDir
                    , (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_INCLUDE]
                    , (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_EXCLUDE]
                    , (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN]
                    , (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX]
                    , (Parameter_FileFlag)this[PARAM_FILE_FILTER_ARCHIVE_FLAG], ref subFolderAccessError, this, worker, parLastResult);
                // A null list ends the method at once, with no summary log and e.Result left
                // unset.
                if (selFiles == null) return;
                #endregion
                // The two attribute error flags are kept apart from failed, so they only raise the
                // summary's level and append a note.
                bool errorOldFileArchiveFlag = false;
                bool errorNewFileReadOnlyFlag = false;
                int base_progress = 0;
                // copied counts files copied, checked_ those skipped because time and size
                // matched, and failed those whose copy step threw; files found missing just before
                // copying are in none of them.
                int copied = 0;
                int ignored = 0;
                int failed = 0;
                int checked_ = 0;
                int count = selFiles.Count;
                // Source folder of the previous file; starting empty guarantees the destination
                // subfolder check on the first file.
                String currSubDir = "";
                for (int i = 0; i < count; i++)
                {

                    // Costruisce il nuovo path di destinazione
                    String newFilename = String.Concat(destPath, selFiles[i].Substring(length));
                    String sourceSubDir = FileSupport.GetDirectoryName(selFiles[i], fileManager);

                    // recupera la sottostringa corrispondente
                    int progress = (int)Math.Round(100.0 * i / count);
                    // base_progress starts at 0 and is incremented just before the test, so the
                    // test always passes and resets it: progress is reported and the abort check
                    // made for every file.
                    base_progress++;
                    if (base_progress >= 0)
                    {
                        base_progress = 0;
                        // Notifica del progresso
                        parLastResult.Value = "Copia files (" + progress + "% - " + (i + 1) + "/" + count + ") " + selFiles[i] + " ...";
                        worker.ReportProgress(progress, parLastResult);
                        // On abort the method returns immediately, with no summary log and
                        // e.Result unset.
                        if (TestAborting(worker)) return;
                    }

                    // Files that disappeared after selection are skipped with no log entry and no
                    // count.
                    if (!FileSupport.FileExists(selFiles[i], fileManager)) continue;

                    // A Detail log naming the file is added before the copy; in the unchanged case
                    // below, its Description is changed after AddLog to mark the file as not
                    // copied.
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Detail;
                    log.Level = ELogLevel_Level.Normal;
                    log.Description = selFiles[i];
                    AddLog(log);

                    try
                    {
                        // controlla se la sottocartella esiste, eventualmente la crea
                        String subDir = FileSupport.GetDirectoryName(newFilename, fileManager);
                        // The destination subfolder is checked only when the source folder differs
                        // from the previous file's, so consecutive files from one folder share one
                        // check; if creation throws, the catch below counts the file as failed.
                        if (sourceSubDir != currSubDir)
                        {
                            if (!FileSupport.DirectoryExists(subDir, fileManager))
                                FileSupport.CreateDirectory(subDir, fileManager);
                            currSubDir = sourceSubDir;
                        }
                        // Both branches call CopyFile with overwrite true; this setting only
                        // decides whether the size and time comparison runs first.
                        if (overwrite)
                        {
                            // copia il file in modo forzato
                            FileSupport.CopyFile(selFiles[i], newFilename, true, fileManager);
                            copied++;
                        }
                        else
                        {
                            // copia il file in modo forzato solo se la data o dim. nella destinazione sono differenti
                            DateTime destDateModified = DateTime.MinValue;
                            long destDim = 0;
                            // Modified time and size of destination and source are read through
                            // the file manager into locals that start at DateTime.MinValue and 0.
                            FileSupport.GetFileInfo(newFilename, fileManager, ref destDateModified, ref destDim);
                            DateTime sourceDateModified = DateTime.MinValue;
                            long sourceDim = 0;
                            FileSupport.GetFileInfo(selFiles[i], fileManager, ref sourceDateModified, ref sourceDim);

                            // A copy happens when either value differs. Example: same size but a
                            // later source time copies the file and adds one to copied; identical
                            // time and size adds one to checked_ and copies nothing.
                            if (destDateModified != sourceDateModified || destDim != sourceDim)
                            {
                                FileSupport.CopyFile(selFiles[i], newFilename, true, fileManager);
                                copied++;
                            }
                            else
                            {
                                log.Description = "(-) " + log.Description + " (non copiato, già a destinazione)";
                                checked_++;
                            }
                        }
                        // reimposta se necessario flag 'archivio'
                        try
                        {
                            // The archive flag is set on the source file, not the copy. It runs
                            // for files that were skipped as unchanged as well as for files just
                            // copied. A failure here sets errorOldFileArchiveFlag but does not
                            // increment failed, so the file stays counted as copied or checked.
                            switch (oldFileArchiveFlag)
                            {
                                // DontUse leaves the source bit as it is; any other enum value not
                                // listed here also does nothing.
                                case EFileFlag.DontUse:
                                    break;
                                case EFileFlag.Unchecked:
                                    FileSupport.SetFileAttribute_SingleBit(selFiles[i], FileAttributes.Archive, false, fileManager);
                                    break;
                                case EFileFlag.Checked:
                                    FileSupport.SetFileAttribute_SingleBit(selFiles[i], FileAttributes.Archive, true, fileManager);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Each attribute failure gets its own Critical detail log, while the
                            // summary gets a single note however many files failed.
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Detail;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "Impossibile impostare l'attributo del file '" + selFiles[i] + "' Errore:" + ex.Message;
                            AddLog(log);
                            errorOldFileArchiveFlag = true;
                        }

                        // reimposta se necessario flag 'sola_lettura'
                        try
                        {
                            // The read-only flag is set on the destination file. With DontUse the
                            // copy keeps whatever attribute the copy operation gave it. A failure
                            // raises errorNewFileReadOnlyFlag and leaves the counts alone.
                            switch (newFileReadOnlyFlag)
                            {
                                // The outer switch decides whether to act at all; the inner switch
                                // repeats the test on the same value to pick which state of the
                                // read-only bit to set on newFilename.
                                case EFileFlag.DontUse:
                                    break;
                                case EFileFlag.Unchecked:
                                case EFileFlag.Checked:
                                    String path = newFilename;
                                    switch (newFileReadOnlyFlag)
                                    {
                                        case EFileFlag.Unchecked:
                                            FileSupport.SetFileAttribute_SingleBit(path, FileAttributes.ReadOnly, false, fileManager);
                                            break;
                                        case EFileFlag.Checked:
                                            FileSupport.SetFileAttribute_SingleBit(path, FileAttributes.ReadOnly, true, fileManager);
                                            break;
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Detail;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "Impossibile impostare l'attributo del file '" + newFilename + "' Errore:" + ex.Message;
                            AddLog(log);
                            errorNewFileReadOnlyFlag = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when creating the subfolder, reading file info or copying
                        // throws; attribute errors have their own handlers and never get here, so
                        // failed counts only files whose copy step failed.
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Detail;
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "Impossibile copiare il file '" + selFiles[i] + "' a destinazione '" + newFilename + "' Errore:" + ex.Message;
                        AddLog(log);
                        failed++;
                    }
                }
                // Elapsed time from start to the end of the loop, logged at Detail level.
                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                log.Description = "Tempo di esecuzione: " + (DateTime.Now - start).TotalMilliseconds + "ms";
                AddLog(log);

                // The summary starts Normal and becomes Critical if any copy failed, subfolders
                // could not be read or an attribute could not be set. Example: copied 10, failed
                // 2, checked_ 3 with destination "E:\Bak" gives "Files copiati:10 non copiati:2
                // verificati:3 (su:15) in 'E:\Bak'" at Critical.
                log = new Log();
                log.Level = ELogLevel_Level.Normal;
                log.Detail = ELogLevel_Detail.Summary;
                log.Description = "Files copiati:" + copied;
                if (failed > 0)
                {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += " non copiati:" + failed;
                }
                if (checked_ > 0)
                {
                    log.Description += " verificati:" + checked_;
                }
                // The total is copied+checked_+failed, so it is smaller than the selected count
                // when files vanished before copying.
                log.Description += " (su:" + (copied+checked_+failed) + ")";

                log.Description += " in '" + destPath + "'";
                if (subFolderAccessError)
                {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += " (Errore di accesso alle sottocartelle)";
                }
                if (errorOldFileArchiveFlag)
                {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += " (Errore di impostazione attributi su file originale)";
                }
                if (errorNewFileReadOnlyFlag)
                {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += " (Errore di impostazione attributi su file copiato)";
                }
                AddLog(log);

                // True is set even when some files failed; such failures show only in the summary
                // log level and text.
                e.Result = true;
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, goes into a Summary-level Critical log
                // prefixed with this action's ToString.
                Log log = new Log();
                log.Description = ToString() + " - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
            catch
            {
                // The untyped catch handles any throw the typed handler does not, with the same
                // false result but no exception details.
                Log log = new Log();
                log.Description = ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
        }

        /// <summary>
        /// Shortens each configured path to its last 30 characters behind "..": a 40-character path
        /// becomes ".." plus characters 11 to 40, 32 characters in all. The raw configured values
        /// are used, so placeholders appear unexpanded.
        /// </summary>
        public override String ToString()
        {
            String sourceDir = this[PARAM_PATH_SOURCE].Value;
            String destDir = this[PARAM_PATH_DESTINATION].Value;
            if (sourceDir.Length > 30)
                sourceDir = ".." + sourceDir.Substring(sourceDir.Length - 30);
            if (destDir.Length > 30)
                destDir = ".." + destDir.Substring(destDir.Length - 30);

            return "File: copia dei files ['" + sourceDir + "'  -->  '" + destDir + "' ]";
        }

        /// <summary>
        /// Expands placeholders for the given date by delegating to FileSupport; Execute calls it
        /// separately for the source and destination paths, each time with a fresh DateTime.Now.
        /// </summary>
        protected String ReplacePlaceholders(String originalText, DateTime date)
        {
            return FileSupport.ReplacePlaceholders(originalText, date);
        }
    }
}
