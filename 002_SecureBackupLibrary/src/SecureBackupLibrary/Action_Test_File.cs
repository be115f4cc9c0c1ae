/*
 * Tests whether a file exists, and optionally whether its modification date falls within limits,
 * then records the outcome through the action's log. The constructor registers parameters under
 * the PARAM_ keys that Execute and ToString read back through the indexer. It also wires the
 * check-mode parameter so that its controller shows or hides the two age filters. Execute resolves
 * date placeholders in the path and queries FileSupport with the file manager type configured on
 * the owning task set. It then picks a log level and a skip count from the check mode and writes
 * detail and summary logs. SetValuesToControllers reapplies the age-filter visibility when values
 * are loaded into the controls.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace SecureBackupLibrary
{
    public class Action_Test_File : Action__Base
    {
        /// <summary>
        /// Indica il tipo di queste azione
        /// </summary>
        public const string ACTION_TYPE = "InfoFile";

        /// <summary>
        /// Descrizione dell'azione
        /// </summary>
        public const string ACTION_DESCRIPTION = "Test: verifica presenza file";
        
        /// <summary>
        /// Definisce il parametro che indica il file da verificare
        /// </summary>
        public const string PARAM_FILE = "File";

        /// <summary>
        /// Modalità di controllo risultato
        /// </summary>
        public const string PARAM_CHECKMODE = "CheckMode";
        /// <summary>
        /// Stored check-mode values; ToString appends no check text for any other value, and
        /// Execute treats such a value as a non-match.
        /// </summary>
        public const string PARAM_CHECKMODE_notexists = "notexists";
        public const string PARAM_CHECKMODE_exists = "exists";
        public const string PARAM_CHECKMODE_exists_date = "exists_and_date";

        /// <summary>
        /// Indica il filtro di età minima del file
        /// </summary>
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge";

        /// <summary>
        /// Indica il filtro di età massima del file
        /// </summary>
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge";


        /// <summary>
        /// Parametro che indica il livello di log generato
        /// </summary>
        public const string PARAM_LOGLEVEL = "LogLevel";


        /// <summary>
        /// Definisce il parametro che indica il numero di azioni successive da saltare
        /// </summary>
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions";

        /// <summary>
        /// Tokens allowed in the file path; Execute replaces them with parts of the current date
        /// through FileSupport.ReplacePlaceholders before checking for the file.
        /// </summary>
        public const string PLACEHOLDER_YEAR = "[YEAR]";
        public const string PLACEHOLDER_MONTH = "[MONTH]";
        public const string PLACEHOLDER_DAY = "[DAY]";
        public const string PLACEHOLDER_WEEK = "[WEEK]";
        public const string PLACEHOLDER_WEEKDAY = "[WEEKDAY]";

        public const string RESULT_FOR_JUMP = "Salto le prossime";
        public const string RESULT_FOR_JUMP_END = "azioni";

        /// <summary>
        /// Registers the parameters in display order. The option strings, joined by "|", carry the
        /// width, enum options, placeholders and layout hints for each parameter's controller.
        /// </summary>
        public Action_Test_File(Task parent)
            : base(parent)
        {
            // Parametro file
            Parameters.Add(new Parameter(this, EParameterType.File, PARAM_FILE, "File da verificare", "", true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":600" +
                "|placeholder:" + PLACEHOLDER_YEAR + ":Anno corrente" +
                "|placeholder:" + PLACEHOLDER_MONTH + ":Mese corrente" +
                "|placeholder:" + PLACEHOLDER_DAY + ":Giorno corrente" +
                "|placeholder:" + PLACEHOLDER_WEEK + ":N° della settimana nel corso dell'anno" +
                "|placeholder:" + PLACEHOLDER_WEEKDAY + ":Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)" +
                "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));

            // The check mode defaults to empty, which matches no option, so a new action logs at
            // Normal and skips nothing until a mode is chosen.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_CHECKMODE, "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", "", true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":300" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE_notexists + ":Se il file non esiste" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE_exists + ":Se il file esiste" +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE_exists_date + ":Se il file esiste e la data di modifica del file è ...|"));
            // Both age filters default to "-1|0". Execute reads them only in exists_and_date mode,
            // where it ignores any filter whose reference is DontUse.
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMIN, "... più vecchia di", "-1|0", true, ""));
            Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_FILE_FILTER_AGEMAX, "... più recente di", "-1|0", true, Parameter.OPTIONAL_PARAM__BREAKFLOW));


            // The default log level is empty, which int.TryParse turns into 0, so the level
            // applied is the ELogLevel_Level value 0.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Genera log", "", true,
                Parameter.OPTIONAL_PARAM__ENUM + ":" + ((int)ELogLevel_Level.Normal) + ":" + Log.ToString(ELogLevel_Level.Normal) +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + ((int)ELogLevel_Level.Warning) + ":" + Log.ToString(ELogLevel_Level.Warning) +
                "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + ((int)ELogLevel_Level.Critical) + ":" + Log.ToString(ELogLevel_Level.Critical)));


            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_JUMPNEXTACTIONS, "Salta le prossime", "", true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":100" +
                "|" + Parameter.OPTIONAL_PARAM__MIN + ":0" +
                "|" + Parameter.OPTIONAL_PARAM__UNIT + ":azioni"));


            // Keeps the age-filter controls visible only while the date mode is selected;
            // SetValuesToControllers also calls the handler directly.
            this[PARAM_CHECKMODE].ControllerValueChanged += new ParameterEventHandler(PARAM_CHECKMODE_ControllerValueChanged);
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

            try
            {
                DateTime dtStart = DateTime.Now;

                // Dichiaro l'eventuale dato addizionale da restituire
                string sAdditionalInfo = "";

                // Leggo il tipo di file manager in uso
                FileManagerType fileType = ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType;

                // Leggo i parametri
                string sFile = this[PARAM_FILE].Value;
                // The log level and skip count fall back to 0 when their text is invalid.
                string sCheckMode = this[PARAM_CHECKMODE].Value;
                string sLogLevel = this[PARAM_LOGLEVEL].Value;
                int iLogLevel = 0;
                int.TryParse(sLogLevel, out iLogLevel);
                string sJumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
                int iJumpNextActions = 0;
                int.TryParse(sJumpNextActions, out iJumpNextActions);

                // These direct casts hold because the constructor registered both parameters as
                // Parameter_Age.
                Parameter_Age fileAgeMin = (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN];
                Parameter_Age fileAgeMax = (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX];

                // Verifico se esiste il file di destinazione
                bool fileExists = false;
                
                // Rimpiazzo gli eventuali placeholders
                sFile =  ReplacePlaceholders(sFile, DateTime.Now);
                
                // Any failure while checking, such as a bad path after placeholder replacement,
                // counts as a missing file rather than an error, so notexists mode fires on it.
                try
                {
                    fileExists = FileSupport.FileExists(sFile, fileType);
                }
                catch
                {
                    fileExists = false;
                }

                // The level stays Normal unless the chosen mode's condition holds.
                ELogLevel_Level warningLevel = ELogLevel_Level.Normal;
                // Starts true, so in date mode a disabled filter imposes no limit; outside date
                // mode this flag affects nothing.
                bool conditionMatched = true;
                DateTime fileDate, referenceTime;
                // An empty or unknown check mode matches no case, so warningLevel stays Normal and,
                // as the parameter label says, zero actions are skipped.
                switch (sCheckMode)
                {
                    case PARAM_CHECKMODE_notexists:
                        // Non-matching outcomes reset the skip count to 0, so following actions
                        // are skipped only when the test fires.
                        if (!fileExists) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                        break;
                    case PARAM_CHECKMODE_exists:
                        if (fileExists) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                        break;
                    case PARAM_CHECKMODE_exists_date:
                        if (fileExists)
                        {
                            // Preset to MinValue before GetFileInfo fills it through ref. If it
                            // stayed at MinValue, the min filter would match and the max filter
                            // would fail.
                            fileDate = DateTime.MinValue;
                            FileSupport.GetFileInfo(sFile, fileType, ref fileDate);
                            
                            log = new Log();
                            // warningLevel is still Normal at this point, so these detail logs are
                            // always written at Normal level.
                            log.Level = warningLevel;
                            log.Detail = ELogLevel_Detail.Detail;
                            log.Description = "File: " + fileDate.ToString("s");
                            AddLog(log);

                            if (fileAgeMin.Value_Reference != EAge_TimeReference.DontUse)
                            {
                                // The reference is the selected time reference shifted by the
                                // configured age, and the file passes only if it is dated before
                                // it.
                                referenceTime = Age.GetDateReference(fileAgeMin.Value_Reference);
                                referenceTime = fileAgeMin.Value_Age.AddTimeSpan(referenceTime, true);
                                conditionMatched = fileDate < referenceTime;

                                log = new Log();
                                log.Level = warningLevel;
                                log.Detail = ELogLevel_Detail.Detail;
                                log.Description = "Reference min: " + referenceTime.ToString("s");
                                AddLog(log);
                            }

                            // The max filter is evaluated only if the min filter passed or was
                            // disabled. The file must then be dated after this reference, so with
                            // both filters enabled the date must lie between the two references.
                            if ((conditionMatched) && (fileAgeMax.Value_Reference != EAge_TimeReference.DontUse))
                            {
                                referenceTime = Age.GetDateReference(fileAgeMax.Value_Reference);
                                referenceTime = fileAgeMax.Value_Age.AddTimeSpan(referenceTime, true);
                                conditionMatched = fileDate > referenceTime;

                                log = new Log();
                                log.Level = warningLevel;
                                log.Detail = ELogLevel_Detail.Detail;
                                log.Description = "Reference max: " + referenceTime.ToString("s");
                                AddLog(log);
                            }

                            // Example: if the min reference works out to now minus 1 day and the
                            // max reference to now minus 7 days, a file dated 3 days ago fires,
                            // while one dated 10 days ago fails the max check and skips nothing.
                            if (conditionMatched) warningLevel = (ELogLevel_Level)iLogLevel; else iJumpNextActions = 0;
                        }
                        else
                            iJumpNextActions = 0;
                        break;
                    default:
                        iJumpNextActions = 0;
                        break;
                }

                // Creo log riepilogativo con esito/esisto complessivo
                log = new Log();
                log.Level = warningLevel;
                log.Detail = ELogLevel_Detail.Summary;

                // The summary reports existence first; in date mode it also reports whether the
                // date limits matched, as OK or KO.
                if (fileExists)
                {
                    switch (sCheckMode)
                    {
                        case PARAM_CHECKMODE_exists_date:
                            if (conditionMatched)
                                log.Description = "Test file: esiste e date OK (" + sFile + ")";
                            else
                                log.Description = "Test file: esiste e date KO (" + sFile + ")";
                        break;
                        default:
                            log.Description = "Test file: esiste (" + sFile + ")";
                        break;
                    }
                }
                else
                    log.Description = "Test file: non esiste (" + sFile + ")";

                // The path shown in the summary is the one after placeholder replacement.
                if (iJumpNextActions > 0) log.Description += " - Salto le prossime " + iJumpNextActions + " azioni";

                // Aggiungo il log di riepilogo
                AddLog(log);

                // Assegno il valore che indica il successo o insuccesso finale dell'operazione
                e.Result = true;
            }
            catch (Exception ex)
            {
                // Errors outside the guarded existence check, such as a failing GetFileInfo, end
                // here with a Critical log and Result false, with ToString describing the action.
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
                // Catches only exceptions that do not derive from System.Exception.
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
            string action = "";
            // The path is shown as stored, with its placeholders not replaced.
            action = "'" + this[PARAM_FILE].Value + "' ";
            // There is no default branch, so an empty or unknown mode adds no text.
            switch (this[PARAM_CHECKMODE].Value)
            {
                case PARAM_CHECKMODE_exists:
                    action += "esiste";
                    break;
                case PARAM_CHECKMODE_exists_date:
                    action += "esiste (con date)";
                    break;
                case PARAM_CHECKMODE_notexists:
                    action += "non esiste";
                    break;
            }

            string sLogLevel = this[PARAM_LOGLEVEL].Value;
            int iLogLevel = 0;
            int.TryParse(sLogLevel, out iLogLevel);
            action += " --> " + Log.ToString((ELogLevel_Level)iLogLevel);

            string sJumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
            int iJumpNextActions = 0;
            int.TryParse(sJumpNextActions, out iJumpNextActions);
            if (iJumpNextActions > 0) action += ", salta " + iJumpNextActions + " azioni";

            // Example: a path of 'D:\b\[YEAR].zip' in exists mode gives "Test: verifica presenza
            // file ['D:\b\[YEAR].zip' esiste --> ", followed by the level text and "]".
            return ACTION_DESCRIPTION + " [" + action + "]";
        }



        /// <summary>
        /// Mostra nei controller il valore dei parametri
        /// </summary>
        public override void SetValuesToControllers()
        {
            // The base implementation runs first, and then the handler computes visibility from
            // the check-mode controller.
            base.SetValuesToControllers();
            PARAM_CHECKMODE_ControllerValueChanged(null, null);
        }

        /// <summary>
        /// Used both as an event handler and with null arguments; it ignores sender and e.
        /// </summary>
        private void PARAM_CHECKMODE_ControllerValueChanged(object sender, ParameterEventArgs e)
        {
            // Returns without changing anything when any of the three controllers is missing, for
            // example before the parameter controls exist.
            if (this[PARAM_CHECKMODE].Controller == null) return;
            if (this[PARAM_FILE_FILTER_AGEMIN].Controller == null) return;
            if (this[PARAM_FILE_FILTER_AGEMAX].Controller == null) return;

            // The controller's current selection, not the stored parameter value, decides
            // visibility, so the filters appear as soon as the user picks the date mode.
            string s = this[PARAM_CHECKMODE].Controller.GetValue();
            ((UserControl)this[PARAM_FILE_FILTER_AGEMIN].Controller).Visible = (s == PARAM_CHECKMODE_exists_date);
            ((UserControl)this[PARAM_FILE_FILTER_AGEMAX].Controller).Visible = (s == PARAM_CHECKMODE_exists_date);
        }

        /// <summary>
        /// A thin wrapper over FileSupport.ReplacePlaceholders; Execute passes DateTime.Now, so the
        /// tokens take the run-time date.
        /// </summary>
        protected string ReplacePlaceholders(string originalText, DateTime date)
        {
            return FileSupport.ReplacePlaceholders(originalText, date);
        }

    }
}
