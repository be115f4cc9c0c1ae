/*
 * Checks the free space of one drive against a threshold, given either as a percentage of total
 * size or in gigabytes, and reports the outcome through the action's log. The constructor
 * registers parameters under the PARAM_ keys, and Execute and ToString read them back by the same
 * names through the indexer. Execute measures the drive with System.IO.DriveInfo. It picks a log
 * level and a count of following actions to skip, depending on whether the chosen condition held,
 * and writes a detail log and a summary log. ToString rebuilds a one-line description from the
 * same parameter values and also prefixes the error logs.
 */
using System;

namespace SecureBackupLibrary
{
    public class Action_Test_Disk : Action__Base
    {
        /// <summary>
        /// Indica il tipo di queste azione
        /// </summary>
        public const string ACTION_TYPE = "DiskInfo";

        /// <summary>
        /// Descrizione dell'azione
        /// </summary>
        public const string ACTION_DESCRIPTION = "Test: spazio libero su un disco fisso";


        /// <summary>
        /// Definisce il parametro che indica il drive da controllare
        /// </summary>
        public const string PARAM_DRIVE = "Drive";
        
        /// <summary>
        /// Definisce il parametro che indica il controllo applicato al risultato finale
        /// </summary>
        public const string PARAM_CHECKMODE = "CheckMode";
        /// <summary>
        /// Stored values of the CheckMode enum parameter; Execute and ToString treat any other
        /// value like lessthan.
        /// </summary>
        public const string PARAM_CHECKMODE__Value_LessThan = "lessthan";
        public const string PARAM_CHECKMODE__Value_GreaterThan = "greaterthan";

        public const string PARAM_FREE_SPACE_WARNING = "FreeSpaceWarning";

        public const string PARAM_FREE_SPACE_WARNING_UM = "FreeSpaceWarningUM";
        /// <summary>
        /// Stored values of the threshold unit parameter; Execute treats any unknown value like
        /// percent, and ToString prints "%" for anything but gb.
        /// </summary>
        public const string PARAM_FREE_SPACE_WARNING_UM__Value_Percent = "percent";
        public const string PARAM_FREE_SPACE_WARNING_UM__Value_GB = "gb";

        /// <summary>
        /// Parametro che indica il livello di log generato
        /// </summary>
        public const string PARAM_LOGLEVEL = "LogLevel";


        /// <summary>
        /// Definisce il parametro che indica il numero di azioni successive da saltare
        /// </summary>
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions";

        /// <summary>
        /// These hold the same words that Execute appends to the summary log when actions are
        /// skipped, as in " - Salto le prossime 3 azioni".
        /// </summary>
        public const string RESULT_FOR_JUMP = "Salto le prossime";
        public const string RESULT_FOR_JUMP_END = "azioni";

        /// <summary>
        /// Costruttore della classe Action_Test_Disk
        /// </summary>
        /// <param name="parent">Task contenitore dell'azione</param>
        public Action_Test_Disk(Task parent)
            : base(parent)
        {
            // Parametro drive
            Parameters.Add(new Parameter(this, EParameterType.Drive, PARAM_DRIVE, "Drive da controllare", "", true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":300"));

            // The threshold defaults to "20". Execute reads it with int.Parse, so an empty or
            // non-numeric value throws and ends in the Critical error log with Result false.
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_FREE_SPACE_WARNING, "Soglia", "20", true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":80"));
            // The unit defaults to percent; each enum option pairs a stored value with the label
            // shown, here "%" and "GB".
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_FREE_SPACE_WARNING_UM, "", PARAM_FREE_SPACE_WARNING_UM__Value_Percent, true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":60" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_FREE_SPACE_WARNING_UM__Value_Percent + ":%" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_FREE_SPACE_WARNING_UM__Value_GB + ":GB" +
                "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));

            // The check mode defaults to lessthan, so a new action fires when free space drops
            // below the threshold.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_CHECKMODE, "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", PARAM_CHECKMODE__Value_LessThan, true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":300" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_LessThan + ":Se lo spazio libero è minore della soglia:" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_GreaterThan + ":Se lo spazio libero è maggiore della soglia:"));


            // The log level is stored as the integer value of ELogLevel_Level and defaults to
            // Critical; Execute and ToString parse it back with int.TryParse.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Genera log", ((int)ELogLevel_Level.Critical)+"", true,
                Parameter.OPTIONAL_PARAM__ENUM + ":" + ((int)ELogLevel_Level.Normal) + ":" + Log.ToString(ELogLevel_Level.Normal) +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + ((int)ELogLevel_Level.Warning) + ":" + Log.ToString(ELogLevel_Level.Warning) +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + ((int)ELogLevel_Level.Critical) + ":" + Log.ToString(ELogLevel_Level.Critical)));


            // The count of following actions to skip has a minimum of 0; its empty default parses
            // as 0 and skips nothing.
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_JUMPNEXTACTIONS, "Salta le prossime", "", true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":100" +
                "|" + Parameter.OPTIONAL_PARAM__MIN + ":0" +
                "|" + Parameter.OPTIONAL_PARAM__UNIT + ":azioni"));
        }

        /// <summary>
        /// Ritorna una stringa descrittiva dell'azione (es. ACTION_DESCRIPTION)
        /// </summary>
        /// <returns></returns>
        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }

        /// <summary>
        /// Ritorna una stringa identificativa del tipo di azione (es. ACTION_TYPE)
        /// </summary>
        /// <returns></returns>
        public override string GetActionType()
        {
            return ACTION_TYPE;
        }

        /// <summary>
        /// Esegue l'azione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void Execute(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Log log;

            // Any exception from parsing, DriveInfo or the checks lands in the catch blocks below,
            // which log at Critical level and set e.Result to false instead of propagating.
            try
            {
                DateTime dtStart = DateTime.Now;

                // Leggo i parametri
                string drive = this[PARAM_DRIVE].Value;
                // Parsed as int but held in a long, so the gigabyte conversion below can go past
                // the int range without overflowing.
                long iFreeSpaceWarning = int.Parse(this[PARAM_FREE_SPACE_WARNING].Value);
                string sLogLevel = this[PARAM_LOGLEVEL].Value;
                int iLogLevel = 0;
                // A missing or invalid log level leaves iLogLevel at 0 instead of failing; the
                // same holds for the skip count below.
                int.TryParse(sLogLevel, out iLogLevel);
                string sJumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
                int iJumpNextActions = 0;
                int.TryParse(sJumpNextActions, out iJumpNextActions);
               

                // Ottengo
                System.IO.DriveInfo di = new System.IO.DriveInfo(drive);
                long freeSpace = di.AvailableFreeSpace;
                long totalSpace = di.TotalSize;
                double freePerc = 0;
                // A zero total size would make the percentage meaningless, so it is raised as an
                // exception and reported through the error log. Example: 30 GB free of 200 GB
                // gives 100 * 30 / 200 = 15.
                if (totalSpace != 0)
                    freePerc = 100 * (double)freeSpace / totalSpace;
                else
                    throw new Exception("TotalSpace = 0");

                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                // The elapsed time covers only reading the parameters and querying the drive.
                log.Description = "Tempo di esecuzione: " + (DateTime.Now-dtStart).TotalMilliseconds + "ms";                
                AddLog(log);

                // Stays Normal unless the selected condition holds; only then does the configured
                // level apply.
                ELogLevel_Level warningLevel = ELogLevel_Level.Normal;
                switch (this[PARAM_FREE_SPACE_WARNING_UM].Value)
                {
                    case PARAM_FREE_SPACE_WARNING_UM__Value_Percent:
                        switch (this[PARAM_CHECKMODE].Value)
                        {
                            case PARAM_CHECKMODE__Value_GreaterThan:
                                // When the condition does not hold, the skip count is forced to 0,
                                // so following actions are skipped only while the alert condition
                                // is true.
                                if (freePerc > iFreeSpaceWarning) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                            break;
                            case PARAM_CHECKMODE__Value_LessThan:
                            default:
                                // Example: with a threshold of 20 and 15% free, 15 < 20, so the
                                // configured level is used and the skip count is kept; at 25% the
                                // level stays Normal and nothing is skipped.
                                if (freePerc < iFreeSpaceWarning) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                            break;
                        }
                        break;
                    case PARAM_FREE_SPACE_WARNING_UM__Value_GB:
                        // Converts gigabytes to bytes in long arithmetic, so 20 becomes 20 *
                        // 1024^3 = 21474836480 and is compared with freeSpace in bytes.
                        iFreeSpaceWarning = iFreeSpaceWarning * 1024 * 1024 * 1024;
                        switch (this[PARAM_CHECKMODE].Value)
                        {
                            case PARAM_CHECKMODE__Value_GreaterThan:
                                if (freeSpace > iFreeSpaceWarning) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                            break;
                            case PARAM_CHECKMODE__Value_LessThan:
                            default:
                                if (freeSpace < iFreeSpaceWarning) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                            break;
                        }
                        break;
                    // An unknown unit value falls back to the same percentage comparison as
                    // percent.
                    default:
                        switch (this[PARAM_CHECKMODE].Value)
                        {
                            case PARAM_CHECKMODE__Value_GreaterThan:
                                if (freePerc > iFreeSpaceWarning) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                            break;
                            case PARAM_CHECKMODE__Value_LessThan:
                            default:
                                if (freePerc < iFreeSpaceWarning) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                            break;
                        }
                        break;
                }

                // Creo log riepilogativo con esito/esisto complessivo
                log = new Log();
                log.Level = warningLevel;
                log.Detail = ELogLevel_Detail.Summary;
                // The percentage is rounded for display only; the comparisons above used the
                // unrounded value.
                log.Description = "Spazio libero su disco " + drive + " " +
                    Dalnevia.StringSupport.ConvertBytesToReadableSize(freeSpace) + " su "
                    + Dalnevia.StringSupport.ConvertBytesToReadableSize(totalSpace) +
                    " (" + Math.Round(freePerc) + "%)";
                // The count can be positive here only when the condition held, because every
                // non-matching branch reset it to 0.
                if (iJumpNextActions > 0) log.Description += " - Salto le prossime " + iJumpNextActions + " azioni";

                // Aggiungo il log di riepilogo
                AddLog(log);


                // Assegno il valore che indica il successo o insuccesso finale dell'operazione
                e.Result = true;
            }
            catch (Exception ex)
            {
                log = new Log();
                log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);

                // Assegno il valore che indica il fallimento dell'operazione
                e.Result = false;
            }
            catch
            {
                // This second handler catches only exceptions that do not derive from
                // System.Exception, which the first handler cannot see.
                log = new Log();
                log.Description = this.ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);

                // Assegno il valore che indica il fallimento dell'operazione
                e.Result = false;
            }
        }

        /// <summary>
        /// Restituisce una stringa che rappresenta l'azione
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For drive C:\, lessthan, 20 and percent, the text begins "Test: spazio libero su un
            // disco fisso ['C:\' < 20%", followed by " --> ", the level text and "]".
            string action = "Test: spazio libero su un disco fisso ['" + this[PARAM_DRIVE].Value + "' ";
            switch (this[PARAM_CHECKMODE].Value)
            {
                case PARAM_CHECKMODE__Value_LessThan:
                default:
                    action += "< ";
                    break;
                case PARAM_CHECKMODE__Value_GreaterThan:
                    action += "> ";
                    break;
            }
            // The threshold is shown as stored text, without the int.Parse that Execute applies.
            action += this[PARAM_FREE_SPACE_WARNING].Value;
            switch (this[PARAM_FREE_SPACE_WARNING_UM].Value)
            {
                case PARAM_FREE_SPACE_WARNING_UM__Value_GB:
                    action += " GB";
                    break;
                default:
                    action += "%";
                    break;
            }

            string sLogLevel = this[PARAM_LOGLEVEL].Value;
            int iLogLevel = 0;
            // Parsed the same way as in Execute, so an invalid level is shown as the level for 0.
            int.TryParse(sLogLevel, out iLogLevel);
            action += " --> " + Log.ToString((ELogLevel_Level)iLogLevel);

            string sJumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
            int iJumpNextActions = 0;
            int.TryParse(sJumpNextActions, out iJumpNextActions);
            if (iJumpNextActions > 0) action += ", salta " + iJumpNextActions + " azioni";

            action += "]";

            return action;
        }

    }
}
