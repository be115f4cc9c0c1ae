/*
 * Packs files selected from a source folder into ZIP archives with SharpZipLib and places them in
 * a destination folder, as one configurable action of a task. The constructor registers the
 * parameters. Execute runs on a BackgroundWorker: it reads those parameters, resolves date
 * placeholders and the [SUBFOLDER] token, and then handles the source folder and, in sub-folder
 * mode, each folder that FileSupport.GetDirectories returns for it. For each of these it selects
 * files, streams temporary copies into an archive built in a temporary folder, and splits that
 * archive into numbered volumes when it passes a size limit. It then moves the result to the
 * destination or, with a password, wraps it in a second encrypted archive. File access goes
 * through FileSupport with the file manager type taken from the task set, and the outcome is
 * reported through AddLog entries and DoWorkEventArgs.Result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using Dalnevia.Collections.Generic;
using System.ComponentModel;

// Aggiunta di riferimenti esterni
using ICSharpCode.SharpZipLib.Zip;

namespace SecureBackupLibrary
{
    /// <summary>
    /// The action's state lives in the inherited Parameters collection, filled by the constructor
    /// and read back by key through the indexer in Execute and ToString. The only other per-run
    /// values are locals of Execute.
    /// </summary>
    public class Action_FileCompress : Action__Base
    {
        /// <summary>
        /// ACTION_TYPE and ACTION_DESCRIPTION are what GetActionType and GetActionDescription
        /// return to the base class and the task that hosts the action.
        /// </summary>
        public const string ACTION_TYPE = "FileCompress";
        public const string ACTION_DESCRIPTION = "File: compressione dei files";
        /// <summary>
        /// These PARAM_ names are the keys under which the constructor registers each parameter and
        /// under which Execute and ToString read it back, so a name changed here must stay unique
        /// within the action.
        /// </summary>
        public const string PARAM_PATH_SOURCE = "SourcePath";
        public const string PARAM_PATH_DESTINATION = "DestinationPath";
        public const string PARAM_DESTINATION_CREATE = "CreateDestination";
        public const string PARAM_FILE_DESTINATION = "DestinationFile";
        public const string PARAM_FILE_OLDFILE_ARCHIVE_FLAG = "OldfileArchiveFlag";
        public const string PARAM_RECURSIVE = "Recursive";
        public const string PARAM_FILE_FILTER_ARCHIVE_FLAG = "FilterArchiveFlag";
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge";
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge";
        public const string PARAM_FILE_FILTER_FILENAME_INCLUDE = "FilterFilenameInclude";
        public const string PARAM_FILE_FILTER_FILENAME_EXCLUDE = "FilterFilenameExclude";
        public const string PARAM_COMPRESSION_LEVEL = "CompressionLevel";
        public const string PARAM_COMPRESSION_PASSWORD = "CompressionPassword";
        public const string PARAM_COMPRESSION_SIZE = "SplitSize";
        /// <summary>
        /// These tokens are listed as options on the path and file-name parameters. Only
        /// PLACEHOLDER_SUBFOLDER is replaced by code in this class; the date tokens are resolved by
        /// FileSupport.ReplacePlaceholders.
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
        /// <summary>
        /// Its presence in the destination file name switches Execute into sub-folder mode, with
        /// one archive per folder. In the destination path it is replaced by the name of the folder
        /// being processed.
        /// </summary>
        public const string PLACEHOLDER_SUBFOLDER = "[SUBFOLDER]";



        #region Constructor

        /// <summary>
        /// Registers the parameters in a fixed order. Each one gets a key, a label, a default
        /// value, and a '|'-joined string of entries tagged class:, placeholder: or enum:. Execute
        /// relies on these keys and on the subclasses chosen here, because it casts the indexer
        /// results to Parameter_FileFlag, Parameter_Age, Parameter_MaskFilename and Parameter_Size.
        /// </summary>
        public Action_FileCompress(Task parent)
            : base(parent)
        {
            // Parametri dell'azione

            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_SOURCE, "Cartella di origine", "", true,
                            "class:Semplice" + "|" +
                            "class:Avanzata" + "|" +
                            "placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente|" +
                            "placeholder:" + PLACEHOLDER_YEAR_1Y + ":Anno (data di riferimento = 1 anno fa)|" +
                            "placeholder:" + PLACEHOLDER_YEAR_1M + ":Anno (data di riferimento = 1 mese fa)|" +
                            "placeholder:" + PLACEHOLDER_YEAR_1D + ":Anno (data di riferimento = ieri)|" +
                            "placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente|" +
                            "placeholder:" + PLACEHOLDER_MONTH_1M + ":Mese (data di riferimento = 1 mese fa)|" +
                            "placeholder:" + PLACEHOLDER_MONTH_1D + ":Mese (data di riferimento = ieri)|" +
                            "placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente|" +
                            "placeholder:" + PLACEHOLDER_DAY_1D + ":Giorno (data di riferimento = ieri)|" +
                            "placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno|" +
                            "placeholder:" + PLACEHOLDER_WEEK_1Y + ":N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)|" +
                            "placeholder:" + PLACEHOLDER_WEEK_1M + ":N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)|" +
                            "placeholder:" + PLACEHOLDER_WEEK_1D + ":N° della settimana nel corso dell'anno (data di riferimento = ieri)|" +
                            "placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)|" +
                            "placeholder:" + PLACEHOLDER_WEEKDAY_1Y + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)|" +
                            "placeholder:" + PLACEHOLDER_WEEKDAY_1M + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)|" +
                            "placeholder:" + PLACEHOLDER_WEEKDAY_1D + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)"
                            ));

            // The default "1" means subfolders are included. Execute treats any value other than
            // "0" as true.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_RECURSIVE, "Includi le sottocartelle", "1", true,
                            ""
                            ));
            // The enum entries are built from the integer values of EFileFlag, so the stored value
            // maps back to DontUse, Checked or Unchecked through Value_ArchiveFlag.
            Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_FILTER_ARCHIVE_FLAG, "Flag 'Archivio' del file", "", true,
                            "class:Avanzata" + "|" +
                            "enum:" + ((int)EFileFlag.DontUse).ToString() + ":Non considerare" + "|" +
                            "enum:" + ((int)EFileFlag.Checked).ToString() + ":" + FileSupport.ToString(EFileFlag.Checked) + "|" +
                            "enum:" + ((int)EFileFlag.Unchecked).ToString() + ":" + FileSupport.ToString(EFileFlag.Unchecked)
                            ));
            // This flag is applied to each original file after it has been written to the archive.
            // The default "-1" is stored as the initial value; which EFileFlag it maps to is
            // decided by Parameter_FileFlag.
            Parameters.Add(new Parameter_FileFlag(this, EParameterType.Enum, PARAM_FILE_OLDFILE_ARCHIVE_FLAG, "Nuovo flag 'Archivio' del file", "-1", true,
                            "class:Avanzata" + "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW + "|" +
                            "enum:" + ((int)EFileFlag.DontUse).ToString() + ":Lascia inalterato" + "|" +
                            "enum:" + ((int)EFileFlag.Checked).ToString() + ":" + FileSupport.ToString(EFileFlag.Checked) + "|" +
                            "enum:" + ((int)EFileFlag.Unchecked).ToString() + ":" + FileSupport.ToString(EFileFlag.Unchecked)
                              ));
            // The minimum and maximum age filters both default to "-1|0". Execute does not
            // interpret them itself: it hands both Parameter_Age objects to
            // FileSupport.SelectFiles.
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMIN, "File più vecchi di", "-1|0", true,
                            "class:Avanzata"
                            ));
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMAX, "File più recenti di", "-1|0", true,
                            "class:Avanzata" + "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW
                            ));

            // The include and exclude masks are also passed unchanged to FileSupport.SelectFiles.
            // Their syntax follows the label: '*' is a wildcard, '|' separates masks and '.' marks
            // an extension.
            Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_INCLUDE, "Includi files (*=wildcard |=separatore .=estensione)", "", true,
                            "class:Avanzata"
                            ));
            Parameters.Add(new Parameter_MaskFilename(this, EParameterType.Text, PARAM_FILE_FILTER_FILENAME_EXCLUDE, "Escludi files (*=wildcard |=separatore .=estensione)", "", true,
                            "class:Avanzata" + "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW
                            ));

            // The destination folder accepts the date tokens plus [SUBFOLDER]. In sub-folder mode
            // [SUBFOLDER] becomes the name of each source subfolder; for the root pass it is
            // removed.
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH_DESTINATION, "Cartella di destinazione", "", true,
                "placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente|" +
                "placeholder:" + PLACEHOLDER_YEAR_1Y + ":Anno (data di riferimento = 1 anno fa)|" +
                "placeholder:" + PLACEHOLDER_YEAR_1M + ":Anno (data di riferimento = 1 mese fa)|" +
                "placeholder:" + PLACEHOLDER_YEAR_1D + ":Anno (data di riferimento = ieri)|" +
                "placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente|" +
                "placeholder:" + PLACEHOLDER_MONTH_1M + ":Mese (data di riferimento = 1 mese fa)|" +
                "placeholder:" + PLACEHOLDER_MONTH_1D + ":Mese (data di riferimento = ieri)|" +
                "placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente|" +
                "placeholder:" + PLACEHOLDER_DAY_1D + ":Giorno (data di riferimento = ieri)|" +
                "placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno|" +
                "placeholder:" + PLACEHOLDER_WEEK_1Y + ":N° della settimana nel corso dell'anno (data di riferimento = 1 anno fa)|" +
                "placeholder:" + PLACEHOLDER_WEEK_1M + ":N° della settimana nel corso dell'anno (data di riferimento = 1 mese fa)|" +
                "placeholder:" + PLACEHOLDER_WEEK_1D + ":N° della settimana nel corso dell'anno (data di riferimento = ieri)|" +
                "placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)|" +
                "placeholder:" + PLACEHOLDER_WEEKDAY_1Y + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 anno fa)|" +
                "placeholder:" + PLACEHOLDER_WEEKDAY_1M + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = 1 mese fa)|" +
                "placeholder:" + PLACEHOLDER_WEEKDAY_1D + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom) (data di riferimento = ieri)|" +
                "placeholder:" + PLACEHOLDER_SUBFOLDER + ":Crea una cartella a destinazione per ogni sottocartella nell'origine"
                            ));

            // When this flag is on, Execute tries to create a missing destination folder. When it
            // is off, the folder is skipped and a Critical entry is logged.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_DESTINATION_CREATE, "Crea cartella se non esiste", "1", true,
                            ""
                            ));

            // The default is "backup.zip". Putting [SUBFOLDER] in this name is the single switch
            // for sub-folder mode in Execute.
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_FILE_DESTINATION, "Nome del file", "backup.zip", true,
                            "placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente|" +
                            "placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente|" +
                            "placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente|" +
                            "placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno|" +
                            "placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)|" +
                            "placeholder:" + PLACEHOLDER_SUBFOLDER + ":Crea un file per ogni sottocartella"
                              ));
            // The enum values are passed straight to ZipOutputStream.SetLevel, where 0 stores
            // files without compression and 9 compresses the most. The default is "6", the same
            // value Execute falls back to when the parameter is empty.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_COMPRESSION_LEVEL, "Livello di compressione", "6", true,
                            "enum:0:Nessuna" + "|" +
                            "enum:2:Velocissima" + "|" +
                            "enum:4:Veloce" + "|" +
                            "enum:6:Normale " + "|" +
                            "enum:8:Massima" + "|" +
                            "enum:9:Ultra"
                            ));
            // An empty password selects a plain move to the destination. A non-empty one makes
            // Execute build an inner archive with that password and then wrap it in an outer
            // archive that uses it as well.
            Parameters.Add(new Parameter_Password(this, EParameterType.Password, PARAM_COMPRESSION_PASSWORD, "Password (opzionale)", "", true,
                            "class:Avanzata"
                            ));
            // Execute reads this parameter through Value_TotalBytes. A positive byte count turns
            // on splitting into numbered volumes; zero or less disables it. The default is "4 GB".
            Parameters.Add(new Parameter_Size(this, EParameterType.Size, PARAM_COMPRESSION_SIZE, "Dividi se dim. maggiore di", "4 GB", true,
                            "class:Avanzata"
                            ));

        }

        #endregion Constructor

        #region Public Action_Base

        /// <summary>
        /// Returns the fixed description constant, independent of the parameter values.
        /// </summary>
        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }
        /// <summary>
        /// Returns the fixed type key, which stays the same for every instance.
        /// </summary>
        public override string GetActionType()
        {
            return ACTION_TYPE;
        }
        /// <summary>
        /// Runs the whole compression inside one outer try. The steps are: read parameters, check
        /// the source folder, build the list of folders, and then, for each folder, prepare the
        /// destination, select files, compress to the temporary folder, split, and move or encrypt.
        /// Per-folder failures are logged and the loop moves on to the next folder. Any exception
        /// that escapes sets e.Result to false. A user abort returns early without setting
        /// e.Result.
        /// </summary>
        public override void Execute(Object sender, DoWorkEventArgs e)
        {
            Log log;
            DateTime startDate;
            BackgroundWorker worker;
            Parameter parameter_LastResult;
            FileManagerType fileManagerType;
            long splitSize;
            int compressionLevel;
            bool recursive;
            bool createDestination;
            EFileFlag oldFileArchiveFlag;
            string password;
            string sourcePath;
            int sourcePathLength;
            string destinationPath, destinationPath2;
            string fileDestination, fileDestination2;
            string fullPath;

            try
            {
                // The start time is used only by the final "Tempo di esecuzione" entry, which logs
                // the elapsed milliseconds.
                startDate = System.DateTime.Now;
                worker = (BackgroundWorker)sender;
                // This shared parameter object holds the current status text. It is rewritten
                // before each ReportProgress call and passed along as the user state.
                parameter_LastResult = this[PARAM_LAST_RESULT];
                // The file manager type comes from the task set two levels up, and it is passed to
                // every FileSupport call below. All existence checks, copies, moves and deletes
                // therefore go through the same file manager.
                fileManagerType = ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType;
                // A non-positive result disables splitting, because the split block runs only when
                // splitSize > 0.
                splitSize = ((Parameter_Size)this[PARAM_COMPRESSION_SIZE]).Value_TotalBytes;
                // The level starts at 6 and stays there when the parameter is empty. A non-empty
                // value that does not parse makes int.TryParse write 0, which means stored,
                // uncompressed entries.
                compressionLevel = 6;
                if (this[PARAM_COMPRESSION_LEVEL].Value != "")
                    int.TryParse(this[PARAM_COMPRESSION_LEVEL].Value, out compressionLevel);
                // These boolean parameters are true for any value other than "0". That includes an
                // empty string.
                recursive = (this[PARAM_RECURSIVE].Value != "0");
                createDestination = (this[PARAM_DESTINATION_CREATE].Value != "0");
                oldFileArchiveFlag = ((Parameter_FileFlag)this[PARAM_FILE_OLDFILE_ARCHIVE_FLAG]).Value_ArchiveFlag;
                password = this[PARAM_COMPRESSION_PASSWORD].Value;

                // Date placeholders in the source path, destination path and file name are all
                // resolved against the current time. [SUBFOLDER] is left in place for the loop.
                sourcePath = ReplacePlaceholders(this[PARAM_PATH_SOURCE].Value, System.DateTime.Now);
                // The length of the resolved source path is later cut from the front of every file
                // path to build the entry names inside the archive.
                sourcePathLength = sourcePath.Length;
                destinationPath = ReplacePlaceholders(this[PARAM_PATH_DESTINATION].Value, System.DateTime.Now);
                // destinationPath2 and fileDestination2 get a first value here with [SUBFOLDER]
                // removed. The loop recomputes both for each folder.
                destinationPath2 = ReplacePlaceholders(destinationPath, "");
                fileDestination = ReplacePlaceholders(this[PARAM_FILE_DESTINATION].Value, System.DateTime.Now);
                // Removing [SUBFOLDER] gives a copy of the name to compare with the original. A
                // difference means the token is present, and that turns on sub-folder mode further
                // down.
                fileDestination2 = ReplacePlaceholders(fileDestination, "");

                // Premessa al processo, controllo l'esistenza della cartella di origine, se non esiste Errore

                fullPath = sourcePath;
                // A missing source folder ends the whole action with e.Result false before any
                // destination is touched.
                if (FileSupport.DirectoryExists(fullPath, fileManagerType) == false)
                {
                    log = new Log();
                    log.Detail = ELogLevel_Detail.Summary;
                    // If date substitution changed the configured path, the missing folder is
                    // logged as a Warning. A literal path is logged as Critical.
                    if (sourcePath != this[PARAM_PATH_SOURCE].Value)
                        log.Level = ELogLevel_Level.Warning;
                    else
                        log.Level = ELogLevel_Level.Critical;
                    log.Description = "La cartella '" + sourcePath + "' non esiste";
                    AddLog(log);
                    e.Result = false;
                    return;
                }
                // fullPath still equals sourcePath here, so this recomputes the same length used
                // to strip entry names.
                sourcePathLength = fullPath.Length;

                // Determino la lista di provenienza dei files.
                DynamicArray<string> sourceFolders = new DynamicArray<string>();
                // Index 0 is always the source folder itself. In sub-folder mode the folders from
                // GetDirectories follow it, each producing its own archive.
                sourceFolders.Add(fullPath);
                // Sub-folder mode depends only on [SUBFOLDER] in the file name. A token present
                // only in the destination path does not add any folders.
                if (fileDestination != fileDestination2)
                    sourceFolders.AddRange(FileSupport.GetDirectories(fullPath, false, fileManagerType));

                // These error markers are declared outside the folder loop and are never reset.
                // Once one is set, every later per-folder summary and the final summary carry the
                // error note and the Critical level.
                string standardException = "";
                bool accessToSubFolderError = false;

                // filesTotalToverify and filesTotalToProcess count files per folder, and the loop
                // resets them for each archive. filesTotalFound and filesTotalCompressed add up
                // over all folders for the final summary.
                int filesTotalToverify;
                int filesTotalToProcess;
                int filesTotalFound = 0;
                int filesTotalCompressed = 0;
                bool errorToReadOldFileFlag = false;

                // One pass builds one archive set. Failures within a pass either use continue to
                // move to the next folder or are recorded in the markers for the summaries.
                for (int indexFolder = 0; indexFolder < sourceFolders.Count; indexFolder++)
                {
                    // Determino i path definitivi sostituendo i placeholders
                    bool modifyableRecursive = recursive;
                    // The root pass in sub-folder mode strips [SUBFOLDER] and forces non-recursive
                    // selection, so files in the subfolders are left to their own passes. Example:
                    // with file name "bk_[SUBFOLDER].zip", the root gives "bk_.zip".
                    if (indexFolder == 0 && sourceFolders.Count > 1)
                    {
                        fileDestination2 = ReplacePlaceholders(fileDestination, "");
                        destinationPath2 = ReplacePlaceholders(destinationPath, "");
                        modifyableRecursive = false;
                    }
                    else
                    {
                        // The token is replaced by the last segment of the current folder, so
                        // "C:\data\a" turns "bk_[SUBFOLDER].zip" into "bk_a.zip". With only one
                        // folder in the list, this branch also runs for the source folder, and any
                        // token left in the destination path takes the source folder's own name.
                        fileDestination2 = ReplacePlaceholders(fileDestination, sourceFolders[indexFolder], fileManagerType);
                        destinationPath2 = ReplacePlaceholders(destinationPath, sourceFolders[indexFolder], fileManagerType);
                    }

                    // Determino la cartella di destinazione

                    fullPath = destinationPath2;
                    // The destination folder is checked for each pass because [SUBFOLDER] can give
                    // every pass a different folder.
                    if (FileSupport.DirectoryExists(fullPath, fileManagerType) == false)
                    { // La cartella di destinazione non esiste
                        // When creation is not allowed, only this folder is skipped. The action
                        // can still end with e.Result true.
                        if (createDestination == false)
                        { // ...e non posso crearla
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Summary;
                            log.Level = ELogLevel_Level.Critical;
                            log.Description = "La cartella di destinazione '" + destinationPath2 + "' non esiste";
                            AddLog(log);
                            continue;
                        }
                        else
                        { // ..altrimenti provo a crearla
                            try
                            {
                                // The existence check right after creation catches a
                                // CreateDirectory call that returns without error but leaves no
                                // folder.
                                FileSupport.CreateDirectory(fullPath, fileManagerType);
                                if (FileSupport.DirectoryExists(fullPath, fileManagerType) == false)
                                {
                                    log = new Log();
                                    log.Detail = ELogLevel_Detail.Summary;
                                    log.Level = ELogLevel_Level.Critical;
                                    log.Description = "Impossibile creare la cartella di destinazione '" + destinationPath2 + "'";
                                    AddLog(log);
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                log = new Log();
                                log.Detail = ELogLevel_Detail.Summary;
                                log.Level = ELogLevel_Level.Critical;
                                log.Description = "Impossibile creare la cartella di destinazione '" + destinationPath2 + "' Errore:" + ex.Message;
                                AddLog(log);
                                continue;
                            }
                        }
                    }
                    // Joins folder and file name with exactly one separator. For example, "D:\bk"
                    // and "D:\bk\" both give "D:\bk\backup.zip".
                    if (destinationPath2.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == true)
                        fullPath = destinationPath2 + fileDestination2;
                    else
                        fullPath = destinationPath2 + System.IO.Path.DirectorySeparatorChar + fileDestination2;

                    // The bare file name is used to name the temporary archive in the temp folder.
                    // It also decides whether split volume numbers go before an extension.
                    string fileNameToParse = FileSupport.GetFileName(fullPath, fileManagerType);

                    // Cancello eventuali file di destinazione preesistente
                    if (FileSupport.FileExists(fullPath, fileManagerType) == true)
                    {
                        // An existing archive of the same name is deleted before file selection.
                        // It is therefore gone even when the selection below turns out empty and
                        // no new archive is written.
                        FileSupport.DeleteFile(fullPath, fileManagerType);
                    }

                    // Selezione dei files da comprimere
                    DynamicArray<string> fileArrayToCompress = FileSupport.SelectFiles(fileManagerType, sourceFolders[indexFolder], modifyableRecursive,
                                                                                (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_INCLUDE],
                                                                                (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_EXCLUDE],
                                                                                (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN],
                                                                                (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX],
                                                                                (Parameter_FileFlag)this[PARAM_FILE_FILTER_ARCHIVE_FLAG],
                                                                                ref accessToSubFolderError,
                                                                                this, worker, parameter_LastResult);
                    // A null or empty selection skips the folder with no archive and no per-folder
                    // summary entry.
                    if (fileArrayToCompress == null) continue;
                    if (fileArrayToCompress.Count <= 0) continue;

                    // Analisi del path temporaneo: quello del task se esiste,
                    // altrimenti la cartella 'tmp' accanto all'applicazione
                    string temporaryPath = "";
                    // Any failure while reading or checking the task-set temp path falls back to
                    // the empty value, which selects the application folder below.
                    try
                    {
                        temporaryPath = Parent.Parent[TaskSet.PARAM_TEMP_PATH].Value;
                        if (temporaryPath == "")
                        {
                            // Lascio string.Empty, compresso in {cartella applicazione}/tmp

                        }
                        else if (!FileSupport.DirectoryExists(temporaryPath, fileManagerType))
                        {
                            // Directory inesistente, Lascio string.Empty
                            temporaryPath = "";
                        }
                        else
                        {
                            // A configured temp path gets a trailing separator so that file names
                            // can be appended to it directly.
                            if (!temporaryPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                                temporaryPath += System.IO.Path.DirectorySeparatorChar;
                        }
                    }
                    catch (Exception exception)
                    {
                        temporaryPath = "";
                    }
                    // Fallback: the folder that contains the executing assembly, plus "tmp". That
                    // subfolder is created if missing. Example: an assembly at C:\App\lib.dll
                    // gives C:\App\tmp\.
                    if (temporaryPath == "")
                    {
                        // CodeBase is a file URI. LocalPath turns it into a local path, and the
                        // Replace calls below remove any scheme prefix that is left and turn
                        // alternate separators into the platform separator.
                        temporaryPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
                        temporaryPath = temporaryPath.Replace("file:///", "");
                        temporaryPath = temporaryPath.Replace("file://", "");
                        temporaryPath = temporaryPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
                        temporaryPath = FileSupport.GetDirectoryName(temporaryPath, fileManagerType);
                        if (!temporaryPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                            temporaryPath += System.IO.Path.DirectorySeparatorChar;
                        temporaryPath += "tmp";
                        if (!FileSupport.DirectoryExists(temporaryPath, fileManagerType))
                            FileSupport.CreateDirectory(temporaryPath, fileManagerType);
                        // The trailing separator is added after the existence check and creation,
                        // so those calls get the folder path without it.
                        temporaryPath += System.IO.Path.DirectorySeparatorChar;
                    }

                    // Se nella cartella temporanea ci sono file vecchi di più di 12 ore
                    // li cancello: probabilmente sono files orfani di un processo
                    // del backup terminato anormalmente.
                    try
                    {
                        // Only the top level of the temp folder is scanned. Every file in it whose
                        // date is more than 12 hours old is deleted, whether or not this action
                        // created it. This is also what clears leftovers from aborted or failed
                        // runs.
                        string[] fileInTemporaryPath = FileSupport.GetFiles(temporaryPath, false, fileManagerType);
                        DateTime minDate = System.DateTime.Now.AddHours(-12);
                        for (int indexFile = 0; indexFile < fileInTemporaryPath.Length; indexFile++)
                        {
                            try
                            {
                                DateTime fileDate = DateTime.MinValue;
                                // If reading the date or deleting fails, the inner catch skips
                                // only that file. The outer catch covers a failed listing.
                                FileSupport.GetFileInfo(fileInTemporaryPath[indexFile], fileManagerType, ref fileDate);
                                if (fileDate < minDate)
                                    FileSupport.DeleteFile(fileInTemporaryPath[indexFile], fileManagerType);
                            }
                            catch { }
                        }
                    }
                    catch
                    {
                        // Se ci sono problemi con la cancellazione dei files
                        // si prosegue comunque.
                    }

                    // Variabili del processo di compressione
                    int zipFileProgressive = 1;
                    // The two arrays run in parallel by index. pwdFileArray holds each volume's
                    // temporary path (with a ".pwd" suffix only when a password is set), and
                    // zipfileArray holds the final destination path for the same volume.
                    DynamicArray<string> pwdFileArray = new DynamicArray<string>();
                    DynamicArray<string> zipfileArray = new DynamicArray<string>();
                    ZipOutputStream zipOutputStream;
                    byte[] buffer;
                    int progressAccess;

                    // Path temporaneo del file da creare prima di spostarlo a destinazione
                    // [Questo è il path del primo file]
                    if (password != "")
                    {
                        // With a password, the first volume is written to "<temp><name>.pwd" and
                        // carries the password itself. It later becomes the inner entry of the
                        // outer encrypted archive.
                        pwdFileArray.Add(temporaryPath + fileNameToParse + ".pwd");
                        zipOutputStream = new ZipOutputStream(FileSupport.CreateFile(temporaryPath + fileNameToParse + ".pwd", fileManagerType));
                        zipOutputStream.Password = password;
                    }
                    else
                    {
                        pwdFileArray.Add(temporaryPath + fileNameToParse);
                        zipOutputStream = new ZipOutputStream(FileSupport.CreateFile(temporaryPath + fileNameToParse, fileManagerType));
                    }
                    // Slot 0 starts as the plain destination path. The first split renames it to
                    // the ".0001" form.
                    zipfileArray.Add(fullPath);
                    // The archive comment is a fixed text plus the current time in the sortable
                    // "s" format (yyyy-MM-ddTHH:mm:ss).
                    zipOutputStream.SetComment("Dalnevia Secure Backup - " + System.DateTime.Now.ToString("s"));
                    zipOutputStream.SetLevel(compressionLevel);
                    // UseZip64.Dynamic lets SharpZipLib add Zip64 extensions only where an entry
                    // needs them. This matters because volumes can hold entries past the classic 4
                    // GB limit.
                    zipOutputStream.UseZip64 = UseZip64.Dynamic;

                    // Both counters restart for each archive set so that the per-folder summary
                    // reflects only this folder.
                    filesTotalToverify = 0;
                    filesTotalToProcess = 0;

                    // Loop di compressione dei files
                    try
                    {
                        // The 4096-byte buffer is reused for every file. The progress ticker below
                        // counts reads of this buffer.
                        buffer = new byte[4096];
                        // entryOpen records whether PutNextEntry ran without a matching
                        // CloseEntry, so that the catch can close the entry and the stream can
                        // take the next file.
                        bool entryOpen = false;

                        int progressInterval = 0;
                        progressAccess = 0;
                        int fileArrayToCompressLength = fileArrayToCompress.Count;
                        // The length is captured once, so the loop covers exactly the files
                        // selected before compression started.
                        for (int indexFile = 0; indexFile < fileArrayToCompressLength; indexFile++)
                        {

                            // Stringhe per stato di avanzamento
                            int progressPerCent = (int)Math.Round((100.0 * indexFile) / fileArrayToCompressLength);

                            // Only the bare name is used for the temp copy. Files with the same
                            // name from different subfolders reuse one temp path, which is why it
                            // is deleted before and after each copy.
                            string fileName = FileSupport.GetFileName(fileArrayToCompress[indexFile], fileManagerType);

                            // Report del avanzamento
                            progressInterval++;
                            // The counter is reset to 0 and incremented to 1 before this test, so
                            // the test always passes and a report plus an abort check happen for
                            // every file.
                            if (progressInterval >= 0)
                            {
                                progressInterval = 0;
                                parameter_LastResult.Value = "Compressione files (" + progressPerCent + "% - " +
                                                                        (indexFile + 1) + "/" + fileArrayToCompressLength +
                                                                        ") " + fileArrayToCompress[indexFile] + " ...";
                                worker.ReportProgress(progressPerCent, parameter_LastResult);
                                // On abort the current volume is finished and closed, but it is
                                // neither moved nor encrypted, and e.Result is left unset. Its
                                // temp file stays in the temp folder until a later run's 12-hour
                                // sweep.
                                if (TestAborting(worker) == true)
                                {
                                    // Chiude il file di backup
                                    zipOutputStream.Finish();
                                    zipOutputStream.Close();
                                    return;
                                }
                            }

                            // Files that vanished after selection are skipped silently. They are
                            // not counted as found, so they do not lower the success ratio.
                            if (FileSupport.FileExists(fileArrayToCompress[indexFile], fileManagerType) == false)
                            { // Il file in realtà non esiste, può darsi sia stato cancellato da un altro processo
                                // Ignoro il file e continuo
                                continue;
                            }

                            // Both counters count files that exist, before any attempt to compress
                            // them. Comparing them with the success counters later shows how many
                            // files failed.
                            filesTotalToverify++;
                            filesTotalFound++;

                            // Logging
                            log = new Log();
                            log.Detail = ELogLevel_Detail.Detail;
                            log.Level = ELogLevel_Level.Normal;
                            log.Description = fileArrayToCompress[indexFile];
                            AddLog(log);

                            // Inserimento del file

                            try
                            {
                                // The entry name is the path relative to the resolved source root.
                                // Example: root "C:\data" and file "C:\data\a\x.txt" give
                                // "\a\x.txt", which becomes "a\x.txt". In sub-folder mode the root
                                // is still the top source folder, so entries keep the subfolder
                                // prefix.
                                string zipEntryName = fileArrayToCompress[indexFile].Substring(sourcePathLength);
                                // The leading backslash is removed only when more characters
                                // follow it. A name of one or two characters keeps the backslash.
                                if ((zipEntryName.StartsWith("\\")) && (zipEntryName.Length > 2)) zipEntryName = zipEntryName.Substring(1);

                                DateTime fileTimeDate = System.DateTime.MinValue;
                                long fileSize = 0;
                                // Date and size are read from the original file and stamped on the
                                // entry before PutNextEntry. The archive therefore shows the
                                // original's modification time, not the time of the temp copy.
                                FileSupport.GetFileInfo(fileArrayToCompress[indexFile], fileManagerType, ref fileTimeDate, ref fileSize);
                                ZipEntry zipEntry = new ZipEntry(zipEntryName);
                                zipEntry.DateTime = fileTimeDate;
                                zipEntry.Size = fileSize;

                                // Clearing any stale temp copy first lets the overwrite-enabled
                                // copy start from a clean target.
                                FileSupport.DeleteFile(temporaryPath + fileName, fileManagerType);
                                FileSupport.CopyFile(fileArrayToCompress[indexFile], temporaryPath + fileName, true, fileManagerType);
                                // The temp copy's attributes are reset to Normal and then marked
                                // Temporary. The entry content is read from this copy, not from
                                // the original.
                                FileSupport.SetFileAttribute_SingleBit(temporaryPath + fileName, FileAttributes.Normal, true, fileManagerType);
                                FileSupport.SetFileAttribute_SingleBit(temporaryPath + fileName, FileAttributes.Temporary, true, fileManagerType);
                                using (Stream fileStream = FileSupport.OpenRead(temporaryPath + fileName, fileManagerType))
                                {
                                    // PutNextEntry must come before any Write. entryOpen is set
                                    // right after it, so a failure from here on is cleaned up by
                                    // the catch below.
                                    zipOutputStream.PutNextEntry(zipEntry);
                                    entryOpen = true;
                                    // Starting the ticker at -10 means the first 10 reads (about
                                    // 40 KB) produce no report. After that, values 0 and 4 in the
                                    // 0..7 cycle report, so there is a report every 4 reads, or 16
                                    // KB. The two status strings alternate their dot pattern to
                                    // show activity.
                                    progressAccess = -10;
                                    int sourceBytes = 0;
                                    do
                                    {
                                        // The loop ends on the read that returns 0. The Write for
                                        // that read passes 0 bytes.
                                        sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                        zipOutputStream.Write(buffer, 0, sourceBytes);

                                        progressAccess++;
                                        if (progressAccess >= 0)
                                        {
                                            bool reportProgress = true;
                                            if (progressAccess >= 8)
                                                progressAccess = 0;
                                            switch (progressAccess)
                                            {
                                                case 0:
                                                    parameter_LastResult.Value = "Compressione files (" + progressPerCent + "% - " +
                                                                                            (indexFile + 1) + "/" + fileArrayToCompressLength +
                                                                                            ") . .  " + fileArrayToCompress[indexFile];
                                                    break;
                                                case 4:
                                                    parameter_LastResult.Value = "Compressione files (" + progressPerCent + "% - " +
                                                                                            (indexFile + 1) + "/" + fileArrayToCompressLength +
                                                                                            ")  . . " + fileArrayToCompress[indexFile];
                                                    break;
                                                default:
                                                    reportProgress = false;
                                                    break;
                                            }
                                            // An abort during a large file is checked here as
                                            // well. The partial entry is flushed by Finish and, as
                                            // with the per-file check, the volume is left in the
                                            // temp folder.
                                            if (reportProgress)
                                            {
                                                worker.ReportProgress(progressPerCent, parameter_LastResult);
                                                if (TestAborting(worker) == true)
                                                {
                                                    zipOutputStream.Finish();
                                                    zipOutputStream.Close();
                                                    return;
                                                }
                                            }
                                        }
                                    } while (sourceBytes > 0);

                                    // Closing the entry completes its data and header before the
                                    // next file starts or the volume is split.
                                    zipOutputStream.CloseEntry();
                                    entryOpen = false;
                                }
                                // The temp copy is removed as soon as it has been archived, so the
                                // temp folder holds at most one copied source file at a time.
                                FileSupport.DeleteFile(temporaryPath + fileName, fileManagerType);

                                // Impostazione del flag di archivio del file compresso
                                try
                                {
                                    // The archive flag is changed on the original file, not on the
                                    // copy, and only after the file was written to the archive.
                                    // DontUse and any other value leave it unchanged.
                                    switch (oldFileArchiveFlag)
                                    {
                                        case EFileFlag.DontUse:
                                            break;
                                        case EFileFlag.Checked:
                                            FileSupport.SetFileAttribute_SingleBit(fileArrayToCompress[indexFile], FileAttributes.Archive, true, fileManagerType);
                                            break;
                                        case EFileFlag.Unchecked:
                                            FileSupport.SetFileAttribute_SingleBit(fileArrayToCompress[indexFile], FileAttributes.Archive, false, fileManagerType);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch (Exception exception)
                                {
                                    log = new Log();
                                    log.Detail = ELogLevel_Detail.Detail;
                                    log.Level = ELogLevel_Level.Critical;
                                    log.Description = "Impossibile impostare l'attributo del file '" + fileArrayToCompress[indexFile] + "' Errore:" + exception.Message;
                                    AddLog(log);
                                    // A failure to set the flag does not undo the compression. The
                                    // file still counts as compressed, and only the summaries get
                                    // the attribute note.
                                    errorToReadOldFileFlag = true;
                                }
                                // Success counters advance only when the entry was fully written.
                                // A failure in the entry-level catch leaves them behind the found
                                // counters and makes the summaries Critical.
                                filesTotalCompressed++;
                                filesTotalToProcess++;

                            }
                            catch (Exception ex)
                            {
                                log = new Log();
                                log.Detail = ELogLevel_Detail.Detail;
                                log.Level = ELogLevel_Level.Critical;
                                log.Description = "Impossibile comprimere il file '" + fileArrayToCompress[indexFile] + "' Errore:" + ex.Message;
                                AddLog(log);
                                // Closing the open entry lets the next file start with its own
                                // PutNextEntry. If CloseEntry throws here, the exception reaches
                                // the outer catch and the rest of this folder is abandoned.
                                if (entryOpen == true)
                                {
                                    entryOpen = false;
                                    zipOutputStream.CloseEntry();
                                }
                            }

                            // Split del file di backup se necessario
                            if (splitSize > 0)
                            {
                                // The size check runs after each file, so a volume can exceed
                                // splitSize by up to one file's compressed size before a new
                                // volume opens. Length is the byte count of the output stream so
                                // far.
                                if (zipOutputStream.Length > splitSize)
                                {
                                    // Volume numbers are four-digit and inserted before the last
                                    // dot of the full destination path. With "D:\bk\backup.zip",
                                    // volume 2 becomes "D:\bk\backup.0002.zip".
                                    zipFileProgressive++;
                                    string fileDestination3 = "";
                                    int indexOfDot = -1;
                                    // The dot is searched in fullPath, but only if the bare file
                                    // name contains one. A dot in a folder name therefore cannot
                                    // trigger insertion when the file has no extension, and
                                    // "backup" becomes "backup.0002".
                                    if (fileNameToParse.Contains(".") == true)
                                        indexOfDot = fullPath.LastIndexOf(".");
                                    // On the first split the already written first volume is
                                    // renamed in zipfileArray[0], from "backup.zip" to
                                    // "backup.0001.zip", so that every volume carries a number.
                                    if (zipFileProgressive == 2)
                                    {
                                        if (indexOfDot >= 0)
                                            fileDestination3 = fullPath.Substring(0, indexOfDot) + "." + (zipFileProgressive - 1).ToString().PadLeft(4, '0') + fullPath.Substring(indexOfDot);
                                        else
                                            fileDestination3 = fullPath + "." + (zipFileProgressive - 1).ToString().PadLeft(4, '0');
                                        zipfileArray[0] = fileDestination3;
                                    }
                                    if (indexOfDot >= 0)
                                        fileDestination3 = fullPath.Substring(0, indexOfDot) + "." + zipFileProgressive.ToString().PadLeft(4, '0') + fullPath.Substring(indexOfDot);
                                    else
                                        fileDestination3 = fullPath + "." + zipFileProgressive.ToString().PadLeft(4, '0');

                                    // The full volume is finalized before a new stream is opened.
                                    // The new one gets the same comment, level, Zip64 mode and
                                    // password as the first.
                                    zipOutputStream.Finish();
                                    zipOutputStream.Close();

                                    // The new volume's temp name comes from its numbered
                                    // destination name. Temp path and destination are appended
                                    // together so that both arrays stay aligned.
                                    string fileName2 = FileSupport.GetFileName(fileDestination3, fileManagerType);
                                    if (password != "")
                                    {
                                        pwdFileArray.Add(temporaryPath + fileName2 + ".pwd");
                                        zipOutputStream = new ZipOutputStream(FileSupport.CreateFile(temporaryPath + fileName2 + ".pwd", fileManagerType));
                                        zipOutputStream.Password = password;
                                    }
                                    else
                                    {
                                        pwdFileArray.Add(temporaryPath + fileName2);
                                        zipOutputStream = new ZipOutputStream(FileSupport.CreateFile(temporaryPath + fileName2, fileManagerType));
                                    }
                                    zipfileArray.Add(fileDestination3);
                                    zipOutputStream.SetComment("Dalnevia Secure Backup - " + System.DateTime.Now.ToString("s"));
                                    zipOutputStream.SetLevel(compressionLevel);
                                    zipOutputStream.UseZip64 = UseZip64.Dynamic;
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // An error outside the per-file catch ends compression for this folder.
                        // The finally block still closes the current volume, and the volumes
                        // written so far are moved below.
                        standardException = ex.Message;

                        log = new Log();
                        log.Detail = ELogLevel_Detail.Detail;
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "Errore sulla compressione dei file: " + ex.Message;
                        AddLog(log);
                    }
                    finally
                    {
                        // Finish and Close are each guarded separately, because the stream may
                        // already be closed, for example after a split that failed while opening
                        // the next volume.
                        try
                        {
                            zipOutputStream.Finish();
                        }
                        catch { }
                        try
                        {
                            zipOutputStream.Close();
                        }
                        catch { }
                    }

                    // Spostamento del file ZIP dalla directory temporanea
                    // -- CICLO: nome file temporaneo --- nome del file di destinazione
                    for (int zipIndex = 0; zipIndex < pwdFileArray.Count; zipIndex++)
                    {
                        // With a password, each temp volume is wrapped in a new archive created
                        // directly at its destination path. The temp ".pwd" file becomes its
                        // single entry. Without one, the temp volume is moved.
                        if (password != "")
                        {
                            try
                            {
                                // Opening the outer archive at its destination overwrites or
                                // replaces the target through FileSupport.CreateFile. No separate
                                // delete is done on this path.
                                zipOutputStream = new ZipOutputStream(FileSupport.CreateFile(zipfileArray[zipIndex], fileManagerType));
                                zipOutputStream.SetComment("Dalnevia Secure Backup - " + System.DateTime.Now.ToString("s"));
                                // Level 0 stores the inner archive without compressing it again,
                                // since its entries are already compressed. The password still
                                // encrypts the stored data.
                                zipOutputStream.SetLevel(0);
                                zipOutputStream.Password = password;
                                zipOutputStream.UseZip64 = UseZip64.Dynamic;

                                long pwdFileSize = 0;
                                // The entry size is set from the temp file before writing, so the
                                // library knows it when it decides about Zip64.
                                FileSupport.GetFileInfo(pwdFileArray[zipIndex], fileManagerType, ref pwdFileSize);
                                // Every outer archive holds one entry with the fixed name
                                // "pwd.zip", whatever the volume is called.
                                ZipEntry zipEntry = new ZipEntry("pwd.zip");
                                zipEntry.DateTime = System.DateTime.Now;
                                zipEntry.Size = pwdFileSize;

                                zipOutputStream.PutNextEntry(zipEntry);
                                try
                                {
                                    using (Stream fileStream = FileSupport.OpenRead(pwdFileArray[zipIndex], fileManagerType))
                                    {
                                        // The ticker restarts for each wrapped volume. As during
                                        // compression, the first report comes after about 40 KB
                                        // and then one follows every 16 KB, with progress fixed at
                                        // 100.
                                        progressAccess = -10;
                                        buffer = new byte[4096];
                                        int sourceBytes = 0;
                                        do
                                        {
                                            sourceBytes = fileStream.Read(buffer, 0, buffer.Length);
                                            zipOutputStream.Write(buffer, 0, sourceBytes);
                                            progressAccess++;
                                            if (progressAccess >= 0)
                                            {
                                                bool reportProgress = true;
                                                if (progressAccess >= 8)
                                                    progressAccess = 0;
                                                switch (progressAccess)
                                                {
                                                    case 0:
                                                        parameter_LastResult.Value = "Applicazione password  . .  " + zipfileArray[zipIndex];
                                                        break;
                                                    case 4:
                                                        parameter_LastResult.Value = "Applicazione password   . . " + zipfileArray[zipIndex];
                                                        break;
                                                    default:
                                                        reportProgress = false;
                                                        break;
                                                }
                                                if (reportProgress)
                                                {
                                                    worker.ReportProgress(100, parameter_LastResult);
                                                    if (TestAborting(worker) == true)
                                                    {
                                                        zipOutputStream.Finish();
                                                        zipOutputStream.Close();
                                                        return;
                                                    }
                                                }
                                            }
                                        } while (sourceBytes > 0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A read failure inside the wrapping is logged and recorded
                                    // for the summaries. The finally block still closes the outer
                                    // archive, which may then hold a truncated entry.
                                    standardException = ex.Message;

                                    log = new Log();
                                    log.Detail = ELogLevel_Detail.Detail;
                                    log.Level = ELogLevel_Level.Critical;
                                    log.Description = "Errore sulla compressione dei file (pwd): " + ex.Message;
                                    AddLog(log);
                                }
                                finally
                                {
                                    zipOutputStream.Finish();
                                    zipOutputStream.Close();
                                }
                                // The temp volume is deleted once the wrapping finishes, including
                                // after a failed read. If the outer archive could not even be
                                // created, the catch below skips this delete and the 12-hour sweep
                                // removes the file later.
                                FileSupport.DeleteFile(pwdFileArray[zipIndex], fileManagerType);
                            }
                            catch (Exception exep)
                            {
                                standardException = exep.Message;

                                log = new Log();
                                log.Detail = ELogLevel_Detail.Detail;
                                log.Level = ELogLevel_Level.Critical;
                                log.Description = "Errore sulla compressione dei file (pwd2): " + exep.Message;
                                AddLog(log);
                            }
                        }
                        else
                        {
                            try
                            {
                                // After a failed move the temp volume stays in the temp folder and
                                // only a Critical entry is logged. The per-folder summary does not
                                // reflect it.
                                FileSupport.DeleteFile(zipfileArray[zipIndex], fileManagerType); //Cancello prima se esiste lo stesso file
                                FileSupport.MoveFile(pwdFileArray[zipIndex], zipfileArray[zipIndex], fileManagerType);
                            }
                            catch (Exception exInt)
                            {
                                log = new Log();
                                log.Description = "Errore su spostamento a destinazione file zip:" + exInt.ToString();
                                log.Level = ELogLevel_Level.Critical;
                                log.Detail = ELogLevel_Detail.Summary;
                                AddLog(log);
                            }
                        }
                    }

                    // With several folders, each per-folder result is a Summary entry. With one
                    // folder it is only a Detail entry, because the final summary reports the same
                    // numbers.
                    log = new Log();
                    if (sourceFolders.Count > 1)
                        log.Detail = ELogLevel_Detail.Summary;
                    else
                        log.Detail = ELogLevel_Detail.Detail;

                    // The entry becomes Critical when fewer files were compressed than were found
                    // in this folder. Example: 9 of 10 gives "Compressi 9 su 10 files".
                    if (filesTotalToProcess < filesTotalToverify)
                    {
                        log.Level = ELogLevel_Level.Critical;
                        log.Description = "Compressi " + filesTotalToProcess + " su " + filesTotalToverify + " files in '" + fileDestination2 + "'";
                    }
                    else
                    {
                        log.Level = ELogLevel_Level.Normal;
                        log.Description = "Compressi " + filesTotalToProcess + " files in '" + fileDestination2 + "'";
                    }
                    // These markers come from variables shared across the loop. Any folder's error
                    // also marks the summaries of the folders that follow it.
                    if (accessToSubFolderError == true)
                    {
                        log.Description += " (Errore di accesso alle sottocartelle)";
                        log.Level = ELogLevel_Level.Critical;
                    }
                    if (standardException != "")
                    {
                        log.Description += " (Errore di compressione: " + standardException + ")";
                        log.Level = ELogLevel_Level.Critical;
                    }
                    if (errorToReadOldFileFlag == true)
                    {
                        log.Level = ELogLevel_Level.Critical;
                        log.Description += " (Errore di impostazione attributi su file originale)";
                    }
                    AddLog(log);

                }

                // The elapsed time covers the whole run, including every folder and the move or
                // encryption step.
                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                log.Description = "Tempo di esecuzione: " + ((DateTime.Now - startDate).TotalMilliseconds) + "ms";
                AddLog(log);

                // The final summary adds up all folders. Its file name is the date-resolved
                // template, so any [SUBFOLDER] token still appears in it.
                log = new Log();
                log.Detail = ELogLevel_Detail.Summary;
                if (filesTotalCompressed < filesTotalFound)
                {
                    log.Level = ELogLevel_Level.Critical;
                    log.Description = "Compressi " + filesTotalCompressed + " su " + filesTotalFound + " files in '" + fileDestination + "'";
                }
                else
                {
                    log.Level = ELogLevel_Level.Normal;
                    log.Description = "Compressi " + filesTotalCompressed + " files in '" + fileDestination + "'";
                }
                if (accessToSubFolderError == true)
                {
                    log.Description += " (Errore di accesso alle sottocartelle)";
                    log.Level = ELogLevel_Level.Critical;
                }
                if (standardException != "")
                {
                    log.Description += " (Errore di compressione: " + standardException + ")";
                    log.Level = ELogLevel_Level.Critical;
                }
                AddLog(log);
                // The result is true even if folders were skipped or files failed. Those outcomes
                // show up only in the log levels. It is false only when the source is missing or
                // an exception escapes.
                e.Result = true;
            }
            catch (Exception exCritical)
            {
                // This catch receives anything thrown outside the inner handlers, for example
                // parameter casts or FileSupport calls during setup. The parameterless catch after
                // it handles thrown objects that are not Exception instances.
                log = new Log();
                log.Description = ToString() + " - Errore interno:" + exCritical.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
            catch
            {
                log = new Log();
                log.Description = ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
        }

        /// <summary>
        /// Builds a one-line label from the raw parameter values, with placeholders left
        /// unresolved. Each path is shortened so the label stays readable.
        /// </summary>
        public override string ToString()
        {
            string source = this[PARAM_PATH_SOURCE].Value;
            string destination = this[PARAM_PATH_DESTINATION].Value;
            // Only the last 30 characters of a longer path are kept, with ".." in front. A
            // 40-character source keeps characters 10 to 39.
            if (source.Length > 30)
                source = ".." + source.Substring(source.Length - 30);
            if (destination.Length > 30)
                destination = ".." + destination.Substring(destination.Length - 30);
            // The separator is added after shortening so that the file name is joined with exactly
            // one separator.
            if (destination.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                destination += System.IO.Path.DirectorySeparatorChar;
            destination += this[PARAM_FILE_DESTINATION].Value;
            return "File: compressione dei files ['" + source + "'  -->  '" + destination + "' ]";
        }

        #endregion Public Action_Base

        #region ReplaceHolders

        /// <summary>
        /// Date tokens are resolved entirely by FileSupport. Execute always passes DateTime.Now.
        /// </summary>
        protected string ReplacePlaceholders(string originalText, DateTime date)
        {
            return FileSupport.ReplacePlaceholders(originalText, date);
        }

        /// <summary>
        /// Replaces only [SUBFOLDER] with the given text. Execute passes "" to remove the token for
        /// the root pass and to detect sub-folder mode.
        /// </summary>
        protected string ReplacePlaceholders(string originalText, string subFolder)
        {
            return originalText.Replace(PLACEHOLDER_SUBFOLDER, subFolder);
        }

        /// <summary>
        /// Replaces [SUBFOLDER] with the last path segment of fullSubFolder, worked out from its
        /// parent directory. Example: "C:\data\a" has the base "C:\data\", which leaves "a".
        /// </summary>
        protected string ReplacePlaceholders(string originalText, string fullSubFolder, FileManagerType fileManagerType)
        {
            string baseFolder = FileSupport.GetDirectoryName(fullSubFolder, fileManagerType);
            if (baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                baseFolder += System.IO.Path.DirectorySeparatorChar;
            // Replace removes every occurrence of the base text, not only a leading one. The
            // result is the last segment when the base does not occur again later in the path.
            string subFolder = fullSubFolder.Replace(baseFolder, "");
            return originalText.Replace(PLACEHOLDER_SUBFOLDER, subFolder);
        }
        #endregion ReplaceHolders

    }



}
