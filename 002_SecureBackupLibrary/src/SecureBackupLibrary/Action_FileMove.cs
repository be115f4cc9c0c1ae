/*
 * Moves the files selected under a source folder into a destination folder, keeping each file's
 * path below the source. The constructor registers the parameters. Execute runs on a
 * BackgroundWorker and does the work in order: it expands date placeholders in both folder paths,
 * checks that the source exists, and checks for or creates the destination. It then asks
 * FileSupport.SelectFiles for the files that pass the name, age and archive-flag filters and moves
 * them one by one. Every file system call goes through FileSupport with the file manager type of
 * the owning task set, and outcomes are reported as Log entries and as a bool in e.Result.
 */
using System;
using System.IO;
using System.ComponentModel;
using Dalnevia;
using Dalnevia.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;

namespace SecureBackupLibrary {
    /// <summary>
    /// Azione.
    /// </summary>
    public class Action_FileMove : Action__Base {
        
        /// <summary>
        /// GetActionType returns ACTION_TYPE and GetActionDescription returns ACTION_DESCRIPTION,
        /// with no other logic.
        /// </summary>
        public const string ACTION_TYPE = "FileMove"; //tipo dell'azione
        public const string ACTION_DESCRIPTION = "File: spostamento dei files"; //descrizione per la visualizzazione
        
        //parametri
        public const string PARAM_PATH_SOURCE = "SourcePath"; //parametro per il percorso di origine da elaborare
        /// <summary>
        /// Each name is registered in the constructor and also used as the key for this[...] in
        /// Execute and ToString, so both sides share one constant.
        /// </summary>
        public const string PARAM_PATH_DESTINATION = "DestinationPath"; //parametro per il percorso di destinazione
        public const string PARAM_DESTINATION_CREATE = "CreateDestination"; //parametro per se la cartella di destinazione può essere creata se non esiste
        public const string PARAM_RECURSIVE = "Recursive"; //parametro per se deve analizzare i file nelle sottocartelle ricorsivamente
        public const string PARAM_FILE_FILTER_ARCHIVE_FLAG = "FilterArchiveFlag"; //parametro filtro per il flag Archive
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge"; //parametro filtro per l'età più vecchia ammessa
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge"; //parametro filtro per l'età più recente ammessa
        public const string PARAM_FILE_FILTER_FILENAME_INCLUDE = "FilterFilenameInclude"; //parametro filtro per i nomi di file da includere
        public const string PARAM_FILE_FILTER_FILENAME_EXCLUDE = "FilterFilenameExclude"; //parametro filtro per i nomi di file da escludere
        //risultati
        public const string PLACEHOLDER_YEAR = "[YEAR]"; //placeholder per l'anno
        /// <summary>
        /// These tokens are listed as options in both path parameters.
        /// FileSupport.ReplacePlaceholders does the substitution, called from Execute with the
        /// current time.
        /// </summary>
        public const string PLACEHOLDER_YEAR_1Y = "[YEAR-1Y]"; //placeholder per l'anno (data di riferimento = 1 anno fa)
        public const string PLACEHOLDER_YEAR_1M = "[YEAR-1M]"; //placeholder per l'anno (data di riferimento = 1 mese fa)
        public const string PLACEHOLDER_YEAR_1D = "[YEAR-1D]"; //placeholder per l'anno (data di riferimento = ieri)
        public const string PLACEHOLDER_MONTH = "[MONTH]"; //placeholder per il mese
        public const string PLACEHOLDER_MONTH_1M = "[MONTH-1M]"; //placeholder per il mese (data di riferimento = 1 mese fa)
        public const string PLACEHOLDER_MONTH_1D = "[MONTH-1D]"; //placeholder per il mese (data di riferimento = ieri)
        public const string PLACEHOLDER_DAY = "[DAY]"; //placeholder per il giorno
        public const string PLACEHOLDER_DAY_1D = "[DAY-1D]"; //placeholder per il giorno (data di riferimento = ieri)
        public const string PLACEHOLDER_WEEK = "[WEEK]"; //placeholder per la settimana
        public const string PLACEHOLDER_WEEK_1Y = "[WEEK-1Y]"; //placeholder per la settimana (data di riferimento = 1 anno fa)
        public const string PLACEHOLDER_WEEK_1M = "[WEEK-1M]"; //placeholder per la settimana (data di riferimento = 1 mese fa)
        public const string PLACEHOLDER_WEEK_1D = "[WEEK-1D]"; //placeholder per la settimana (data di riferimento = ieri)
        public const string PLACEHOLDER_WEEKDAY = "[WEEKDAY]"; //placeholder per il giorno della settimana (1=Lun, 2=Mar ... 7=Dom)
        public const string PLACEHOLDER_WEEKDAY_1Y = "[WEEKDAY-1Y]"; //placeholder per il giorno della settimana (1=Lun, 2=Mar ... 7=Dom) (data di riferimento = 1 anno fa)
        public const string PLACEHOLDER_WEEKDAY_1M = "[WEEKDAY-1M]"; //placeholder per il giorno della settimana (1=Lun, 2=Mar ... 7=Dom) (data di riferimento = 1 mese fa)
        public const string PLACEHOLDER_WEEKDAY_1D = "[WEEKDAY-1D]"; //placeholder per il giorno della settimana (1=Lun, 2=Mar ... 7=Dom) (data di riferimento = ieri)

        /// <summary>
        /// Istanzia un'azione di spostamento di file da una sorgente ad una destinazione
        /// </summary>
        /// <param name="parent">Task proprietario</param>
        public Action_FileMove(Task parent)
            : base(parent) {
                // The options string joins entries with '|': two class entries, then one
                // placeholder:TOKEN:label entry for each date token.
                Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_SOURCE, "Cartella di origine", "", true, "class:Semplice" + "|" + "class:Avanzata" + "|"
                    + "placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente"
                    + "|" + "placeholder:" + PLACEHOLDER_YEAR_1Y + ":Anno (data di riferimento = 1 anno fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_YEAR_1M + ":Anno (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_YEAR_1D + ":Anno (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente"
                    + "|" + "placeholder:" + PLACEHOLDER_MONTH_1M + ":Mese (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_MONTH_1D + ":Mese (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente"
                    + "|" + "placeholder:" + PLACEHOLDER_DAY_1D + ":Giorno (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK_1Y + ":N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK_1M + ":N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK_1D + ":N° della settimana nel corso dell'anno (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY_1Y + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY_1M + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY_1D + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"
                    ));
                // Default "1". Execute treats any value other than "0" as true, so an empty value
                // also means recursive.
                Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_RECURSIVE, "Includi le sottocartelle", "1", true, ""));
                // Enum entries -1, 1 and 0, each with a label. The whole parameter object is later
                // handed to SelectFiles, which applies it.
                Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_FILTER_ARCHIVE_FLAG,
                    "Flag 'Archivio' del file", "", true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW + "|" + "enum:" + (-1) + ":Non considerare|" + "enum:" + 1 + ":"+FileSupport.ToString(EFileFlag.Checked)+"|" + "enum:" + 0 + ":"+FileSupport.ToString(EFileFlag.Unchecked)));
                // Both age filters share the default "-1|0" and are passed as Parameter_Age
                // objects to SelectFiles.
                Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMIN, "File più vecchi di", "-1|0", true, "class:Avanzata"));
                Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMAX, "File più recenti di", "-1|0", true, "class:Avanzata" + "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
                // The include and exclude masks are passed whole to SelectFiles. This method never
                // reads their text.
                Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_INCLUDE, "Includi files (*=wildcard |=separatore .=estensione)", "", true, "class:Avanzata"));
                Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_EXCLUDE, "Escludi files (*=wildcard |=separatore .=estensione)", "", true, "class:Avanzata" + "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
                // Same placeholder list as the source path, but without the class entries.
                Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_DESTINATION, "Cartella di destinazione", "", true, "placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente"
                    + "|" + "placeholder:" + PLACEHOLDER_YEAR_1Y + ":Anno (data di riferimento = 1 anno fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_YEAR_1M + ":Anno (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_YEAR_1D + ":Anno (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente"
                    + "|" + "placeholder:" + PLACEHOLDER_MONTH_1M + ":Mese (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_MONTH_1D + ":Mese (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente"
                    + "|" + "placeholder:" + PLACEHOLDER_DAY_1D + ":Giorno (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK_1Y + ":N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK_1M + ":N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEK_1D + ":N° della settimana nel corso dell'anno (data di riferimento = ieri)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY_1Y + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY_1M + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)"
                    + "|" + "placeholder:" + PLACEHOLDER_WEEKDAY_1D + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"
                    ));
                // Default "1". A missing destination is created unless the value is exactly "0".
                Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_DESTINATION_CREATE, "Crea cartella se non esiste", "1", true, "class:Avanzata"));
        }
        
        /// <summary>
        /// Descrizione dell'azione
        /// </summary>
        /// <returns>Descrizione dell'azione</returns>
        public override string GetActionDescription() {
            return ACTION_DESCRIPTION;
        }

        /// <summary>
        /// Tipo di azione
        /// </summary>
        /// <returns>Il tipo di azione in formato stringa</returns>
        public override string GetActionType() {
            return ACTION_TYPE;
        }
        
        /// <summary>
        /// Esegue l'azione. Questo è il metodo che deve essere sovrascritto per eseguire l'azione.
        /// </summary>
        /// <param name="sender">BackgroundWorker che esegue l'operazione</param>
        /// <param name="e">Argomenti dell'operazione</param>
        public override void Execute(object sender, DoWorkEventArgs e) {
            // One variable is shared by every branch, including both catch blocks, to build each
            // Log before AddLog.
            Log log;
            try {
                // Start time for the execution-time detail log written after the loop.
                DateTime startTime = DateTime.Now;
                BackgroundWorker worker = (BackgroundWorker)sender;
                // The last-result parameter carries the progress text. SelectFiles receives it,
                // and the move loop overwrites its Value before each ReportProgress.
                Parameter lastResult = this[PARAM_LAST_RESULT];
                // The file manager type comes from the task set two levels up (Parent.Parent), and
                // every FileSupport call below receives it.
                FileManagerType fileManagerType = ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType;
                bool recursive = this[PARAM_RECURSIVE].Value != "0";
                bool checkCreateDestination = this[PARAM_DESTINATION_CREATE].Value != "0";

                // Placeholders are expanded with the time of this call. sourcePathLength is the
                // length of the expanded path, because the move loop cuts exactly that many
                // characters off each selected file path.
                string originalInPath = ReplacePlaceholders(this[PARAM_PATH_SOURCE].Value, DateTime.Now);
                int sourcePathLength = originalInPath.Length;
                string originalOutPath = ReplacePlaceholders(this[PARAM_PATH_DESTINATION].Value, DateTime.Now);
                string inPath = originalInPath;
                if (!FileSupport.DirectoryExists(inPath, fileManagerType)) {
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Summary;
                    // A missing source is logged as Warning when placeholder expansion changed the
                    // path, and as Critical when the path was used as typed. Either way the action
                    // fails.
                    if (originalInPath != this[PARAM_PATH_SOURCE].Value)
                        log.Level = ELogLevel_Level.Warning;
                    else log.Level = ELogLevel_Level.Critical;
                    log.Description = "La cartella '" + originalInPath + "' non esiste";
                    AddLog(log);
                    e.Result = false;
                    return;
                }
                string outPath = originalOutPath;
                // A missing destination fails at once when creation is disabled. Otherwise the
                // next block creates it.
                if (!FileSupport.DirectoryExists(outPath, fileManagerType)) {
                    if (!checkCreateDestination) {
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Summary;
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "La cartella di destinazione '" + originalOutPath + "' non esiste";
                        AddLog(log);
                        e.Result = false;
                        return;
                    }
                }
                if (!FileSupport.DirectoryExists(outPath, fileManagerType)) {
                    try {//creo cartella root di destinazione
                        FileSupport.CreateDirectory(outPath, fileManagerType);
                        // Existence is tested again after CreateDirectory, so a create that
                        // returns without error but leaves no folder still fails the action. An
                        // exception fails it too.
                        if (!FileSupport.DirectoryExists(outPath, fileManagerType)) {
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Summary;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "Impossibile creare la cartella di destinazione '" + originalOutPath + "'";
                            AddLog(log);
                            e.Result = false;
                            return;
                        }
                    } catch (Exception ex) {
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Summary;
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "Impossibile creare la cartella di destinazione '" + originalOutPath + "' Errore:" + ex.Message;
                        AddLog(log);
                        e.Result = false;
                        return;
                    }
                }
                inPath = originalInPath;
                outPath = originalOutPath;
                sourcePathLength = inPath.Length;
                bool forbiddenErrors = false;
                // SelectFiles applies the recursive flag and all five filter parameters. Through
                // ref it can set forbiddenErrors, which later turns the summary Critical.
                DynamicArray<string> files = FileSupport.SelectFiles(fileManagerType, inPath, recursive, (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_INCLUDE], (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_EXCLUDE], (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN], (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX], (Parameter_FileFlag)this[PARAM_FILE_FILTER_ARCHIVE_FLAG], ref forbiddenErrors, this, worker, lastResult);
                // A null list ends the action here, and no summary log is written.
                if (files == null) return;
                // Counts files since the last progress report, so reporting and the abort check
                // run once every five files.
                int numFilesCheckAbort = 0;
                int numFilesMoved = 0;
                int numFilesNotMoved = 0;
                int numFiles = files.Count;
                // Source folder of the last file whose target folder was ensured. It starts empty,
                // so the first file always triggers the check.
                string currentDirectoryOutPath = "";
                string fileOutPath;
                string directoryOutPath;
                int percProc;
                for (int X = 0; X < numFiles; X++) {
                    // The part of the file path after the source prefix is appended to the
                    // destination. Example: with source C:\In (length 5), the file C:\In\sub\a.txt
                    // leaves \sub\a.txt, so the target is D:\Out\sub\a.txt.
                    fileOutPath = outPath + files[X].Substring(sourcePathLength);
                    // Holds the folder of the source file, not of the target. It serves only as
                    // the key that decides whether the target folder needs checking.
                    directoryOutPath = FileSupport.GetDirectoryName(files[X], fileManagerType);
                    numFilesCheckAbort++;
                    if (numFilesCheckAbort >= 5) {
                        numFilesCheckAbort = 0;
                        // The percent uses the zero-based index, while the counter shows X + 1.
                        // Example: X = 9 of 20 gives 45% and "10/20". The first report comes at X
                        // = 4.
                        percProc = (int)Math.Round((100.0 * (X)) / numFiles);
                        lastResult.Value = "Spostamento files (" + percProc + "% - " + (X + 1) + "/" + numFiles + ") " + files[X] + " ...";
                        worker.ReportProgress(percProc, lastResult);
                        // Abort is noticed only at these five-file reports. Returning here skips
                        // the timing and summary logs.
                        if (TestAborting(worker)) {
                            return;
                        }
                    }
                    //componi log di verbosità massima
                    if (FileSupport.FileExists(files[X], fileManagerType)) {
                        // Reached only for files still present at move time. A file that vanished
                        // after selection is skipped and counted neither as moved nor as not
                        // moved, so the summary total can be below the selection count.
                        log = new Log();
                        log.Detail = ELogLevel_Detail.Detail;
                        log.Level = ELogLevel_Level.Normal;
                        log.Description = files[X];
                        AddLog(log);
                        try {
                            // Target folder of this file, taken from the target path.
                            string newFileOutPath = FileSupport.GetDirectoryName(fileOutPath, fileManagerType);
                            // The target folder is checked and created only when the source folder
                            // differs from the previous file's. This holds because all files from
                            // one source folder land in one target folder; a list that returns to
                            // an earlier folder simply repeats the check.
                            if (directoryOutPath != currentDirectoryOutPath) {
                                if (!FileSupport.DirectoryExists(newFileOutPath, fileManagerType))
                                    FileSupport.CreateDirectory(newFileOutPath, fileManagerType);
                                currentDirectoryOutPath = directoryOutPath;
                            }
                            // An existing target file is deleted first, so a move always
                            // overwrites.
                            if (FileSupport.FileExists(fileOutPath, fileManagerType))
                                FileSupport.DeleteFile(fileOutPath, fileManagerType);
                            FileSupport.MoveFile(files[X], fileOutPath, fileManagerType);
                            numFilesMoved++;
                        } catch (Exception ex) {
                            // A failure on one file is logged at Detail level and counted, and the
                            // loop goes on with the next file.
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Detail;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "Impossibile spostare il file '" + files[X] + "' a destinazione '" + fileOutPath + "' Errore:" + ex.Message;
                            AddLog(log);
                            numFilesNotMoved++;
                        }
                    }
                }
                //componi log di verbosità massima
                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                // Elapsed wall time since startTime, which includes file selection as well as the
                // moves.
                log.Description = "Tempo di esecuzione: " + (DateTime.Now - startTime).TotalMilliseconds + "ms";
                AddLog(log);
                //componi riepilogo
                log = new Log();
                // The summary starts as Normal. A failed file or forbidden subfolders reported by
                // SelectFiles raises it to Critical.
                log.Level = ELogLevel_Level.Normal;
                log.Detail = ELogLevel_Detail.Summary;
                log.Description = "Files spostati:" + numFilesMoved;
                if (numFilesNotMoved > 0) {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += " non spostati:" + numFilesNotMoved;
                }
                // Example: 8 moved and 2 failed give "Files spostati:8 non spostati:2 (su:10)"
                // followed by the destination. With no failures the "non spostati" part is left
                // out.
                log.Description += " (su:" + (numFilesMoved + numFilesNotMoved) + ")";
                log.Description += " in '" + outPath + "'";
                if (forbiddenErrors) {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description+=" (Errore di accesso alle sottocartelle)";
                }
                AddLog(log);
                // The action counts as successful even when some files could not be moved; those
                // failures show only in the log level.
                e.Result = true;
            } catch (Exception ex) {
                // Any exception that escapes the per-file catch, such as one from SelectFiles or
                // from the folder checks, is logged with its full ToString and fails the action.
                log = new Log();
                log.Description = ToString() + " - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            } catch {
                // This parameterless catch receives only throws that are not System.Exception.
                log = new Log();
                log.Description = ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
        }
        
        /// <summary>
        /// Serializza l'azione in stringa
        /// </summary>
        /// <returns>Stringa rappresentante l'azione</returns>
        public override string ToString() {
            // Uses the raw parameter values, so placeholders appear unexpanded.
            string sourcePath = this[PARAM_PATH_SOURCE].Value;
            string destinationPath = this[PARAM_PATH_DESTINATION].Value;
            // A path over 30 characters keeps its last 30 behind "..". Example: a 42-character
            // path becomes ".." plus its final 30 characters, 32 in all.
            if (sourcePath.Length > 30)
                sourcePath = ".." + sourcePath.Substring(sourcePath.Length - 30);
            if (destinationPath.Length > 30)
                destinationPath = ".." + destinationPath.Substring(destinationPath.Length - 30);
            return "File: spostamento dei files [" + "'" + sourcePath + "'" + "  -->  " + "'" + destinationPath + "'" + "]";
        }

        /// <summary>
        /// Sostituisce i placeholders nel testo (per date ecc.)
        /// </summary>
        /// <param name="originalText">Testo originale</param>
        /// <param name="date">Data da usare come riferimento</param>
        /// <returns>Testo dopo la sostituzuone dei placeholdes (per date ecc.)</returns>
        protected string ReplacePlaceholders(string originalText, DateTime date) {
            // Thin wrapper; the token rules live in FileSupport.ReplacePlaceholders.
            return FileSupport.ReplacePlaceholders(originalText, date);
        }
    }
}
