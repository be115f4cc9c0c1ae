/*
 * Writes the parent task's log entries to a text file as a task action. The constructor declares
 * the folder, file name, filter level, folder creation, empty-log and overwrite parameters, and
 * Execute reads them back through the indexer when the task runs. Execute resolves date
 * placeholders in folder and file name, counts the entries passing the level and detail filter,
 * creates the folder if allowed, then appends one UTF-8 block with a header and the matching
 * entries. Outcomes are reported through AddLog entries and e.Result, which is false on any
 * failure, and ToString builds the one-line summary of the action.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using Dalnevia.Collections.Generic;
using Dalnevia.Net.Mail;
using Dalnevia.Security.SFK;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Action that save the results of task execution
    /// </summary>
    public class Action_Log_WriteToFile : Action__Base
    {
        /// <summary>
        /// Key returned by GetActionType to identify this kind of action.
        /// </summary>
        public const string ACTION_TYPE = "LogToFile";
        public const string ACTION_DESCRIPTION = "Log: salva i risultati su file";

        /// <summary>
        /// Keys under which the parameters are added in the constructor and looked up with
        /// this[...] in Execute and ToString, so both sides must use the same constant.
        /// </summary>
        public const string PARAM_LOG_LEVEL = "Level";       // livello di dettaglio dei log da scaricare
        public const string PARAM_DESTINATION_CREATE = "CreateDestination"; // crea la cartella di destinazione se non esiste
        public const string PARAM_PATH_DESTINATION = "DestinationPath"; // percorso di destinazione 
        public const string PARAM_FILE_DESTINATION = "DestinationFile"; // nome del file di log 
        public const string PARAM_DESTINATION_OVERWRITE = "Overwrite";          // modalità di scrittura su file: 1 -> sovrascrive 0 -> appende
        public const string PARAM_WRITE_EMPTY_LOG = "WithEmptyLogs";

        /// <summary>
        /// Tokens a user may put in the folder or file name; Execute passes both names through
        /// FileSupport.ReplacePlaceholders with the current time, and the constructor lists them as
        /// hints.
        /// </summary>
        public const string PLACEHOLDER_YEAR = "[YEAR]";
        public const string PLACEHOLDER_MONTH = "[MONTH]";
        public const string PLACEHOLDER_DAY = "[DAY]";
        public const string PLACEHOLDER_WEEK = "[WEEK]";
        public const string PLACEHOLDER_WEEKDAY = "[WEEKDAY]";

        /// <summary>
        /// Constructor of Action_Log_WriteToFile object
        /// </summary>
        /// <param name="parent">Task that containing the parameter</param>
        public Action_Log_WriteToFile(Task parent)
            : base(parent)
        {
            // The last argument is a pipe-separated list of kind:key:text entries, here one
            // 'placeholder' entry per token with its Italian label.
            Parameters.Add(new Parameter(this, EParameterType.Path, 
                PARAM_PATH_DESTINATION, "Cartella di destinazione", "", true,
                "placeholder:" + 
                PLACEHOLDER_YEAR + ":Anno corrente" + "|" +
                "placeholder:" +
                PLACEHOLDER_MONTH + ":Mese corrente" + "|" +
                "placeholder:" +
                PLACEHOLDER_DAY + ":Giorno corrente" + "|" +
                "placeholder:" +
                PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno" + "|" +
                "placeholder:" +
                PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)"
                ));
            // Boolean parameters hold "1" or "0"; Execute treats any value other than "0" as true,
            // so this one and the empty-log flag default to on.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_DESTINATION_CREATE, "Crea cartella se non esiste", "1", true, ""));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, 
                PARAM_WRITE_EMPTY_LOG, "Crea anche senza log", "1", true,
                Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_FILE_DESTINATION, "Nome del file", "log.txt", true,
                "placeholder:" +
                PLACEHOLDER_YEAR + ":Anno corrente" + "|" +
                "placeholder:" +
                PLACEHOLDER_MONTH + ":Mese corrente" + "|" +
                "placeholder:" +
                PLACEHOLDER_DAY + ":Giorno corrente" + "|" +
                "placeholder:" +
                PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno" + "|" +
                "placeholder:" +
                PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)"
                ));
            // Added as a Parameter_LogLevel rather than a plain Parameter, so Execute and ToString
            // can cast this[PARAM_LOG_LEVEL] and read Value_Level and Value_Detail separately.
            Parameters.Add(new Parameter_LogLevel(this, 
                EParameterType.LogLevel, PARAM_LOG_LEVEL, "Livello di dettaglio dei log da salvare",
                "1.1", // livello e dettaglio ('Normale' e 'Sommario')
                true, // significa attributo 'visibile'
                ""));
            // Defaults to "0": an existing file is appended to rather than replaced.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_DESTINATION_OVERWRITE, 
                "Sovrascrivi altri log", "0",
                true, "tooltip:SI=se il file esiste già viene sovrascritto. NO=se il file esiste già, il log viene accodato"));
        }

        /// <summary>
        /// Returns a string that describes the action
        /// </summary>
        public override string GetActionDescription()
        { return ACTION_DESCRIPTION; }

        /// <summary>
        /// Returns a string that ID the action
        /// </summary>
        public override string GetActionType()
        { return ACTION_TYPE; }


        
        /// <summary>
        /// Execute the action
        /// Una volta richiamata, siamo gia' all'interno di un BackgroundWorker e possiamo fare quello che vogliamo
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            Log l;

            try
            {
                DateTime startTime = DateTime.Now;

                // Every FileSupport call below receives this same manager type.
                FileManagerType ft = FileManagerType.DotNet;
                Parameter_LogLevel ll = (Parameter_LogLevel)this[PARAM_LOG_LEVEL];
                ELogLevel_Level level = ll.Value_Level;
                ELogLevel_Detail detail = ll.Value_Detail;
                // nLogs is read once, so the counting loop and the writing loop scan the same
                // range of entries.
                DynamicArray<Log> logs = Parent.LogList;
                int nLogs = logs.Count;


                // Names are resolved at run time with the current date, so a name containing
                // [YEAR] or [DAY] can point to a different file on each run.
                String destinationPath = ReplacePlaceholders(this[PARAM_PATH_DESTINATION].Value, DateTime.Now);
                String destinationFilename = ReplacePlaceholders(this[PARAM_FILE_DESTINATION].Value, DateTime.Now);
                String fullDestinationFilename = destinationFilename;
                // Joins folder and file with exactly one separator: "C:\Logs" and "C:\Logs\" with
                // "log.txt" both give "C:\Logs\log.txt".
                if (destinationPath.EndsWith("" + Path.DirectorySeparatorChar))
                    fullDestinationFilename = destinationPath + destinationFilename;
                else
                    fullDestinationFilename = destinationPath + Path.DirectorySeparatorChar + destinationFilename;

                // Any value other than "0", including an empty one, counts as true.
                bool createPath = (this[PARAM_DESTINATION_CREATE].Value != "0");
                bool overwrite = (this[PARAM_DESTINATION_OVERWRITE].Value != "0");

                bool withEmptyLog = (this[PARAM_WRITE_EMPTY_LOG].Value != "0");
                int nLogsToWrite = 0;

                // The first pass only counts matches, so nothing is written when no entry passes
                // and empty logs are not wanted; its filter must stay identical to the one in the
                // writing loop.
                for (int i = 0; i < nLogs; i++)
                {
                    Log item = logs[i];
                    // Keeps entries whose Level and Detail compare greater than or equal to the
                    // configured ones, so the order of the enum values decides what is included.
                    if (item.Level >= level)
                    {
                        if (item.Detail >= detail)
                        {
                            nLogsToWrite++;
                        }
                    }
                }

                // With no matching entry and WithEmptyLogs off, nothing on disk is touched, yet
                // the timing and 'not saved' entries are still logged and e.Result is true.
                if (nLogsToWrite > 0 || withEmptyLog)
                {
                    // Check destination path
                    String dstPath = destinationPath;
                    // A missing folder is an error unless creation is enabled; both failure paths
                    // log a Critical summary entry and set e.Result to false before returning.
                    if (!FileSupport.DirectoryExists(dstPath, ft))
                    {
                        if (!createPath)
                        {
                            l = new Log();
                            l.Detail = ELogLevel_Detail.Summary;
                            l.Level = ELogLevel_Level.Critical;
                            l.Description = "La cartella di destinazione '" + destinationPath + "' non esiste";
                            AddLog(l);
                            e.Result = false;
                            return;
                        }
                        else // crea il percorso
                        {
                            try
                            {
                                // Creation errors are caught here so the message can name the
                                // folder; the outer catch would only report a generic internal
                                // error.
                                FileSupport.CreateDirectory(dstPath, ft);
                            }
                            catch (Exception ex)
                            {
                                l = new Log();
                                l.Detail = ELogLevel_Detail.Summary;
                                l.Level = ELogLevel_Level.Critical;
                                l.Description = "Impossibile creare la cartella di destinazione '" + destinationPath + "' Errore:" + ex.Message;
                                AddLog(l);
                                e.Result = false;
                                return;
                            }
                        }
                    }


                    // Compila tutto in una variabile di testo
                    StringBuilder sb = new StringBuilder();
                    // Each block starts with a blank line and a header with the application
                    // version and write time, and ends with two blank lines, which separates runs
                    // appended to the same file.
                    sb.AppendLine("");
                    sb.AppendLine("Dalnevia Secure Backup v" + Application.ProductVersion + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                    for (int i = 0; i < nLogs; i++)
                    {
                        Log item = logs[i];
                        if (item.Level >= level)
                        {
                            if (item.Detail >= detail)
                            {
                                sb.AppendLine(item.ToString());
                            }
                        }
                    }
                    sb.AppendLine("");
                    sb.AppendLine("");

                    // elimina il file di log
                    string fullFilename;
                    // Overwrite works by deleting the existing file so the append below starts a
                    // new one; otherwise the block is added to the end of any existing file.
                    if (overwrite)
                    {
                        fullFilename = fullDestinationFilename;

                        if (FileSupport.FileExists(fullFilename, ft))
                            FileSupport.DeleteFile(fullFilename, ft);
                    }

                    // appende il testo sul file
                    FileSupport.AppendAllText(fullDestinationFilename, sb.ToString(), Encoding.UTF8, ft);
                }


                // Execution time is logged at Detail level, so a summary-only filter hides it,
                // while the outcome entry below is at Summary level.
                l = new Log();
                l.Detail = ELogLevel_Detail.Detail;
                l.Level = ELogLevel_Level.Normal;
                l.Description = "Tempo di esecuzione: " + (DateTime.Now - startTime).TotalMilliseconds + "ms";
                AddLog(l);

                l = new Log();
                // Repeats the write condition to pick the message; it must stay in step with the
                // check above.
                if (nLogsToWrite > 0 || withEmptyLog)
                    l.Description =
                        "Log salvato correttamente";
                else
                    l.Description = "Log non salvato per mancanza dati";
                l.Level = ELogLevel_Level.Normal;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);

                e.Result = true;
            }
            catch (Exception ex)
            {
                // Any exception not handled above, including file write errors, is logged as
                // Critical with its full text prefixed by ToString's summary.
                l = new Log();
                l.Description = ToString() + " - Errore interno:" + ex.ToString();
                l.Level = ELogLevel_Level.Critical;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);

                e.Result = false;
            }
            catch
            {
                // Catches thrown objects that do not derive from Exception, which the previous
                // clause cannot receive.
                l = new Log();
                l.Description = ToString() + " - Errore grave sconosciuto";
                l.Level = ELogLevel_Level.Critical;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);

                e.Result = false;
            }
        }

        /// <summary>
        /// Returns a description of the action
        /// </summary>
        public override string ToString()
        {
            // Uses the raw parameter values, so placeholders appear unreplaced in the summary.
            string path = this[PARAM_PATH_DESTINATION].Value;
            if (!path.EndsWith("" + Path.DirectorySeparatorChar)) 
                path += Path.DirectorySeparatorChar;
            path += this[PARAM_FILE_DESTINATION].Value;
            // Long paths keep only their last 30 characters: a 45-character path becomes ".."
            // followed by characters 15 to 44.
            if (path.Length > 30)
                path = ".." + path.Substring(path.Length - 30);
            
            return "Log: salva i risultati su file [" +
                   Log.ToString(((Parameter_LogLevel)this[PARAM_LOG_LEVEL]).Value_Level) + " - " +
                   Log.ToString(((Parameter_LogLevel)this[PARAM_LOG_LEVEL]).Value_Detail) +
                   "  --> '" + path + "']";
        }

        // Sostituisce i placeholders (es.: [YEAR]) nei percorsi e file con l'anno/mese/ecc corrispondenti
        protected string ReplacePlaceholders(string originalText, DateTime date)
        {
            // Delegates to FileSupport; Execute calls it once for the folder and once for the file
            // name.
            return FileSupport.ReplacePlaceholders(originalText, date);
        }


    }
}
