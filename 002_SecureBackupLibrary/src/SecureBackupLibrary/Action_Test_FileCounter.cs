/*
 * Counts the files in a folder that pass a set of filters, and compares that count against one or
 * two thresholds. The constructor registers every setting as a Parameter and hooks check-mode
 * changes to a handler that shows or hides the dependent controls. Execute reads the settings and
 * stops early if the folder is missing, checking it with the file-manager type of Parent.Parent.
 * It then gets the filtered list from FileSupport.SelectFiles, chooses a log level and a skip
 * count from the check mode, and writes one summary log. ToString builds a one-line summary from
 * the same settings, and SetValuesToControllers re-applies control visibility once the base class
 * has filled the controls.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using Dalnevia.NativeWin32.IO;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Controllo: conta i file in una cartella
    /// </summary>
    public class Action_Test_FileCounter : Action__Base
    {




        #region Action - Costanti

        /// <summary>
        /// Tipo di azione
        /// </summary>
        public const string ACTION_TYPE = "FileCounter";

        /// <summary>
        /// Descrizione azione
        /// </summary>
        public const string ACTION_DESCRIPTION = "Test: conteggio dei files";

        #endregion // Action - Costanti





        #region Parametri - Costanti

        /// <summary>
        /// Percorso da controllare
        /// </summary>
        public const string PARAM_PATH = "Path";



        /// <summary>
        /// Attraversa le cartelle ?
        /// </summary>
        public const string PARAM_RECURSIVE = "Recursive";



        /// <summary>
        /// Filtro file: flag 'archive' del filesystem
        /// </summary>
        public const string PARAM_FILE_FILTER_ARCHIVE_FLAG = "FilterArchiveFlag";



        /// <summary>
        /// Filtro file: data di creazione minima
        /// </summary>
        public const string PARAM_FILE_FILTER_AGEMIN = "FilterMinAge";



        /// <summary>
        /// Filtro file: data di creazione massima
        /// </summary>
        public const string PARAM_FILE_FILTER_AGEMAX = "FilterMaxAge";



        /// <summary>
        /// Maschera filtro file: includi files
        /// </summary>
        public const string PARAM_FILE_FILTER_FILENAME_INCLUDE = "FilterFilenameInclude";



        /// <summary>
        /// Maschera filtro file: escludi files
        /// </summary>
        public const string PARAM_FILE_FILTER_FILENAME_EXCLUDE = "FilterFilenameExclude";



        /// <summary>
        /// Modo di check dei files
        /// </summary>
        public const string PARAM_CHECKMODE = "CheckMode";

        /// <summary>
        /// Valori di PARAM_CHECKMODE: no_control
        /// </summary>
        public const string PARAM_CHECKMODE__Value_NoControl = "no_control";

        /// <summary>
        /// Valori di PARAM_CHECKMODE: greaterthan
        /// </summary>
        public const string PARAM_CHECKMODE__Value_GreaterThan = "greaterthan";

        /// <summary>
        /// Valori di PARAM_CHECKMODE: equalto
        /// </summary>
        public const string PARAM_CHECKMODE__Value_EqualTo = "equalto";

        /// <summary>
        /// Valori di PARAM_CHECKMODE: lessthan
        /// </summary>
        public const string PARAM_CHECKMODE__Value_LessThan = "lessthan";

        /// <summary>
        /// Valori di PARAM_CHECKMODE: between
        /// </summary>
        public const string PARAM_CHECKMODE__Value_Between = "between";

        /// <summary>
        /// Valori di PARAM_CHECKMODE: different
        /// </summary>
        public const string PARAM_CHECKMODE__Value_Different = "different";



        /// <summary>
        /// Numero (solo 'greaterthan', 'equalto', 'lessthan', 'different')
        /// </summary>
        public const string PARAM_NUMBER = "Number";



        /// <summary>
        /// Numero (solo 'between')
        /// </summary>
        public const string PARAM_NUMBER2 = "Number2";



        /// <summary>
        /// Level del log che si genera nel caso in cui il controllo fallisca
        /// </summary>
        public const string PARAM_LOGLEVEL = "LogLevel";



        /// <summary>
        /// Numero di azioni da saltare nel caso in cui il controllo fallisca
        /// </summary>
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions";

        #endregion // Parametri - Costanti





        #region Risultato - Costanti

        /// <summary>
        /// Stringa del risultato in caso di salto delle prossime azioni
        /// </summary>
        public const string RESULT_FOR_JUMP = "Salto le prossime";

        /// <summary>
        /// Stringa del risultato in caso di salto delle prossime azioni
        /// </summary>
        public const string RESULT_FOR_JUMP_END = "azioni";

        #endregion // Risultato - Costanti





        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public Action_Test_FileCounter(Task parent)
            :base(parent)
        {
            // Each parameter is added under its PARAM_* name, and Execute, ToString and the
            // visibility handler fetch it back by that name through this[...]. The last argument
            // is an option string built from items joined by '|', where each item is a key and its
            // values joined by ':'.
            Parameters.Add(new Parameter(this,
                                        EParameterType.Path,
                                        PARAM_PATH,
                                        "Cartella da controllare", "", true,
                                        "class:Semplice|class:Avanzata"));


            // The archive-flag filter offers three keys: -1 labelled EFileFlag.DontUse, 1 labelled
            // Checked and 0 labelled Unchecked. Execute never reads this value itself; it casts
            // the parameter to Parameter_FileFlag and passes the object to
            // FileSupport.SelectFiles, so it must stay this subclass.
            Parameters.Add(new Parameter_FileFlag(this,
                                                    EParameterType.Enum,
                                                    PARAM_FILE_FILTER_ARCHIVE_FLAG,
                                                    "Flag 'Archivio' del file", "", true,
                                                    "class:Avanzata|" +
                                                    Parameter.OPTIONAL_PARAM__ENUM + ":" + (-1).ToString() + ":" + FileSupport.ToString(EFileFlag.DontUse) + "|" +
                                                    Parameter.OPTIONAL_PARAM__ENUM + ":" + 1.ToString() + ":" + FileSupport.ToString(EFileFlag.Checked) + "|" +
                                                    Parameter.OPTIONAL_PARAM__ENUM + ":" + 0.ToString() + ":" + FileSupport.ToString(EFileFlag.Unchecked)));
            // il valore DEFAULT non si può mettere, perchè prevede il controllo di EParameterType.Enum



            Parameters.Add(new Parameter(this,
                                        EParameterType.Boolean,
                                        PARAM_RECURSIVE,
                                        "Includi le sottocartelle", "1", true,
                                        Parameter.OPTIONAL_PARAM__BREAKFLOW));



            // Both age bounds use Parameter_Age with the default "-1|0" and go to SelectFiles as
            // typed objects. If either is built as a plain Parameter, the cast in Execute throws,
            // the general catch logs an internal error, and the result is false.
            Parameters.Add(new Parameter_Age(this,
                                        EParameterType.Age,
                                        PARAM_FILE_FILTER_AGEMIN,
                                        "File più vecchi di", "-1|0", true,
                                        "class:Avanzata"));
            // Like the recursion flag and the exclude mask, the last parameter of its group
            // carries OPTIONAL_PARAM__BREAKFLOW in its options.
            Parameters.Add(new Parameter_Age(this,
                                        EParameterType.Age,
                                        PARAM_FILE_FILTER_AGEMAX,
                                        "File più recenti di", "-1|0", true,
                                        "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));



            // The include and exclude masks are not parsed here; SelectFiles receives them as
            // Parameter_MaskFilename objects and applies the wildcard, separator and extension
            // syntax given in the label.
            Parameters.Add(new Parameter_MaskFilename(this,
                                        EParameterType.Text,
                                        PARAM_FILE_FILTER_FILENAME_INCLUDE,
                                        "Includi files (*=wildcard |=separatore .=estensione)", "", true,
                                        "class:Avanzata"));
            // The exclude mask pairs with the include mask above; both must stay
            // Parameter_MaskFilename for the casts in Execute.
            Parameters.Add(new Parameter_MaskFilename(this,
                                        EParameterType.Text,
                                        PARAM_FILE_FILTER_FILENAME_EXCLUDE,
                                        "Escludi files (*=wildcard |=separatore .=estensione)", "", true,
                                        "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));



            // The enum keys are the PARAM_CHECKMODE__Value_* strings, and the switches in Execute
            // and ToString match on them exactly. The default is no_control, so a new action
            // performs no comparison until the mode is changed.
            Parameters.Add(new Parameter(this,
                                        EParameterType.Enum,
                                        PARAM_CHECKMODE,
                                        "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", PARAM_CHECKMODE__Value_NoControl, true,
                                        Parameter.OPTIONAL_PARAM__WIDTH + ":300|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_NoControl + ":" + "Non controllare" + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_LessThan + ":" + "Se il numero è minore di ..." + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_GreaterThan + ":" + "Se il numero è maggiore di ..." + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_EqualTo + ":" + "Se il numero è uguale a ..." + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_Different + ":" + "Se il numero è diverso da ..." + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_Between + ":" + "Se il numero è compreso tra ..." + "|"));
            // Number, with a minimum of 0, is the only threshold for equalto, different,
            // greaterthan and lessthan, and the lower bound for between.
            Parameters.Add(new Parameter(this,
                                        EParameterType.Numeric,
                                        PARAM_NUMBER,
                                        "Numero", "", true,
                                        Parameter.OPTIONAL_PARAM__WIDTH + ":100|" +
                                        Parameter.OPTIONAL_PARAM__MIN + ":0"));
            // Number2 is read only by the between mode as the inclusive upper bound; the
            // visibility handler shows its control only in that mode.
            Parameters.Add(new Parameter(this,
                                        EParameterType.Numeric,
                                        PARAM_NUMBER2,
                                        "... e", "", true,
                                        Parameter.OPTIONAL_PARAM__WIDTH + ":100|" +
                                        Parameter.OPTIONAL_PARAM__MIN + ":0"));
            // Keys 0, 1 and 2 are labelled with the Normal, Warning and Critical names. Execute
            // and ToString cast the parsed key straight to ELogLevel_Level.
            Parameters.Add(new Parameter(this,
                                        EParameterType.Enum,
                                        PARAM_LOGLEVEL,
                                        "Genera log", "", true,
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + 0.ToString() + ":" + Log.ToString(ELogLevel_Level.Normal) + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + 1.ToString() + ":" + Log.ToString(ELogLevel_Level.Warning) + "|" +
                                        Parameter.OPTIONAL_PARAM__ENUM + ":" + 2.ToString() + ":" + Log.ToString(ELogLevel_Level.Critical)));
            // il valore DEFAULT non si può mettere, perchè prevede il controllo di EParameterType.Enum
            Parameters.Add(new Parameter(this,
                                        EParameterType.Numeric,
                                        PARAM_JUMPNEXTACTIONS,
                                        "Salta le prossime", "", true,
                                        Parameter.OPTIONAL_PARAM__WIDTH + ":100|" +
                                        Parameter.OPTIONAL_PARAM__MIN + ":0|" +
                                        Parameter.OPTIONAL_PARAM__UNIT + ":" + "azioni"));



            // ####################
            this[PARAM_CHECKMODE].ControllerValueChanged += new ParameterEventHandler(PARAM_CHECKMODE_ControllerValueChanged);
        }

        #endregion // Constructor





        #region Action - Private properties

        /// <summary>
        /// Restituisce la descrizione dell'azione
        /// </summary>
        /// <returns></returns>
        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }



        /// <summary>
        /// Restituisce il tipo di azione
        /// </summary>
        /// <returns></returns>
        public override string GetActionType()
        {
            return ACTION_TYPE;
        }

        #endregion // Action - Private properties





        #region Action - Public override methods

        /// <summary>
        /// Metodo di esecuzione dell'azione
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            // Each message gets a new Log object before its fields are set, so reusing this
            // variable never changes an entry already passed to AddLog.
            Log log;



            // The try block covers all of Execute. Any exception, including a failed parameter
            // cast or a failure inside SelectFiles, ends as a Critical summary log and e.Result =
            // false.
            try
            {
                // ########## TimeStump
                DateTime tmStartTask = DateTime.Now;



                // ########## Variabili locali
                BackgroundWorker bwReport = (BackgroundWorker)sender;

                // The last-result parameter is only forwarded to SelectFiles; nothing here reads
                // or writes it.
                Parameter lastResult = this[PARAM_LAST_RESULT];

                string path = this[PARAM_PATH].Value;

                // Any value other than "0" enables recursion, so the default "1", and any other
                // text, walk the subfolders.
                bool recursive = this[PARAM_RECURSIVE].Value != "0";

                string paramLogLevel = this[PARAM_LOGLEVEL].Value;
                // TryParse leaves 0 when the stored text does not parse, so an unset log level
                // falls back to key 0.
                int logLevel = 0; int.TryParse(paramLogLevel, out logLevel);

                string paramJumpN = this[PARAM_JUMPNEXTACTIONS].Value;
                // An unparsable skip count likewise becomes 0, which also keeps the skip note out
                // of the final log.
                int jumpNextActions = 0; int.TryParse(paramJumpN, out jumpNextActions);



                string paramNumber = this[PARAM_NUMBER].Value;
                // An unparsable Number becomes 0. For example, greaterthan with no usable Number
                // tests count > 0.
                int number = 0; int.TryParse(paramNumber, out number);

                string paramNumber2 = this[PARAM_NUMBER2].Value;
                // Number2 falls back to 0 the same way. With between and Number2 at 0, only a
                // count of exactly 0 with Number at 0 can match.
                int number2 = 0; int.TryParse(paramNumber2, out number2);



                // ###############
                bool errorSubDir = false;



                // ########## Passo 0: esistenza della cartella
                if (FileSupport.DirectoryExists(path, ((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType) == false)
                {
                    // ########## Log: messaggio
                    log = new Log();
                    // This block runs when DirectoryExists reports the folder absent for the task
                    // set's file-manager type. It is a hard stop, logged Critical at Summary
                    // detail whatever CheckMode and LogLevel say.
                    log.Detail = ELogLevel_Detail.Summary;
                    log.Level = ELogLevel_Level.Critical;

                    log.Description = "La cartella '" + path + "' non esiste";
                    AddLog(log);

                    // Only this early exit and the catch blocks set e.Result to false. A completed
                    // count returns true whether or not the check matched; the check's outcome
                    // shows only in the log level and the skip note.
                    e.Result = false;
                    return; // ----------------------------> Fine del metodo
                }



                // ########## Passo 1: seleziono i files ----------------------
                DynamicArray<string> files = FileSupport.SelectFiles(((Parameter_FileManagerType)Parent.Parent[TaskSet.PARAM_FILE_MANAGER]).Value_FileManagerType,
                                                                    path,
                                                                    recursive,
                                                                    (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_INCLUDE],
                                                                    (Parameter_MaskFilename)this[PARAM_FILE_FILTER_FILENAME_EXCLUDE],
                                                                    (Parameter_Age)this[PARAM_FILE_FILTER_AGEMIN],
                                                                    (Parameter_Age)this[PARAM_FILE_FILTER_AGEMAX],
                                                                    (Parameter_FileFlag)this[PARAM_FILE_FILTER_ARCHIVE_FLAG],
                                                                    ref errorSubDir,
                                                                    this,
                                                                    bwReport,
                                                                    lastResult);
                // A null list from SelectFiles ends the method here, with no further logs and
                // without assigning e.Result.
                if (files == null) return; // ----------------------------> Fine del metodo



                // ########## TimeStump
                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                // The elapsed time is measured with DateTime.Now from the start of Execute, so it
                // covers the existence check and the file selection only. It is logged at Detail
                // level with Normal severity.
                log.Description = "Tempo di esecuzione: " + (DateTime.Now - tmStartTask).TotalMilliseconds + "ms";
                AddLog(log);



                // ########## Passo 2: verifico il risultato
                ELogLevel_Level errorLogLevel = ELogLevel_Level.Normal;

                // When the mode's condition holds, the configured log level is used and the skip
                // count is kept; otherwise the level stays Normal and the skip count drops to 0. A
                // mode value matching no case leaves Normal with the parsed skip count. Example:
                // greaterthan, Number 10, LogLevel key 1, JumpNActions 2. With 12 files the level
                // comes from key 1 and "salto 2" is reported; with 8 files the level is Normal and
                // no skip is reported.
                switch (this[PARAM_CHECKMODE].Value)
                {
                    // no_control ignores LogLevel and JumpNActions completely, forcing Normal and
                    // 0.
                    case PARAM_CHECKMODE__Value_NoControl:
                        errorLogLevel = ELogLevel_Level.Normal;
                        jumpNextActions = 0;
                        break;

                    case PARAM_CHECKMODE__Value_EqualTo:
                        // The comparison uses files.Count, the number of entries after all
                        // filters, against the parsed Number.
                        if (files.Count == number)
                        { errorLogLevel = (ELogLevel_Level)logLevel; }
                        else { jumpNextActions = 0; }
                        break;

                    case PARAM_CHECKMODE__Value_Different:
                        // This is the inverse of equalto: any count other than Number triggers the
                        // configured level.
                        if (files.Count != number)
                        { errorLogLevel = (ELogLevel_Level)logLevel; }
                        else { jumpNextActions = 0; }
                        break;

                    case PARAM_CHECKMODE__Value_GreaterThan:
                        // The comparison is strict: with Number 10, exactly 10 files does not
                        // match and the skip count is cleared.
                        if (files.Count > number)
                        { errorLogLevel = (ELogLevel_Level)logLevel; }
                        else { jumpNextActions = 0; }
                        break;

                    case PARAM_CHECKMODE__Value_LessThan:
                        // The comparison is strict: with Number 0, no count can match because the
                        // count is never negative.
                        if (files.Count < number)
                        { errorLogLevel = (ELogLevel_Level)logLevel; }
                        else { jumpNextActions = 0; }
                        break;

                    case PARAM_CHECKMODE__Value_Between:
                        // Both ends are inclusive. With Number 5 and Number2 10, counts 5 through
                        // 10 match. If Number is greater than Number2, no count matches and the
                        // result is always Normal with no skip.
                        if (files.Count >= number && files.Count <= number2)
                        { errorLogLevel = (ELogLevel_Level)logLevel; }
                        else { jumpNextActions = 0; }
                        break;
                }



                // ########## Log: messaggio
                log = new Log();
                // The summary is always logged at Summary detail, and its text starts with the
                // count and the folder path.
                log.Detail = ELogLevel_Detail.Summary;
                log.Description = "Presenti " + files.Count + " files in '" + path + "'";

                // SelectFiles sets errorSubDir through its ref parameter when subfolder access
                // fails.
                if (errorSubDir)
                {
                    // A subfolder access error overrides the level chosen by the check mode with
                    // Critical, even under no_control.
                    log.Level = ELogLevel_Level.Critical;
                    log.Description += " (errori di accesso alle sottocartelle)";
                }
                else
                {
                    // Without subfolder errors, the level is the one picked by the check-mode
                    // switch: Normal unless a condition matched.
                    log.Level = errorLogLevel;
                }

                // After the switch, the skip count is positive only if a check matched or the mode
                // was unrecognised. The skip note is added even when a subfolder error forced
                // Critical.
                if (jumpNextActions > 0)
                {
                    log.Description += " - Salto le prossime " + jumpNextActions + " azioni";
                }

                // Exactly one summary entry is added per completed run, after the timing entry.
                AddLog(log);



                // ########## Risultato positivo
                e.Result = true;
            }
            catch (Exception ee)
            {
                // ########## Log: messaggio: errore interno
                log = new Log();
                // The message includes this action's ToString summary and the full exception text.
                // ToString itself reads parameters by name, so it runs inside the catch.
                log.Description = ToString() + " - Errore interno:" + ee.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);

                // ########## Risultato negativo
                e.Result = false;
            }
            catch
            {
                // ########## Log: messaggio: errore interno
                log = new Log();
                // This catch handles thrown objects not derived from System.Exception, so only a
                // fixed message with the ToString summary is logged.
                log.Description = ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);

                // ########## Risultato negativo
                e.Result = false;
            }
        }







        /// <summary>
        /// Rappresentazione in stringa di questa azione
        /// </summary>
        /// <returns>Action Description</returns>
        public override String ToString()
        {
            // The summary is built in four steps: the path, then an operator, then the number or
            // numbers, then the log level and optional skip count. Example: greaterthan, Number
            // 10, LogLevel key 2, jump 3 gives "Test: conteggio dei files ['X' > 10 --> " + the
            // level's Log.ToString text + ", salta 3 azioni]".
            string s = "Test: conteggio dei files ['" + this[PARAM_PATH].Value + "'";
            // This first switch adds only the operator symbol. no_control and unrecognised modes
            // add nothing here.
            switch (this[PARAM_CHECKMODE].Value)
            {
                case PARAM_CHECKMODE__Value_NoControl:
                    break;

                case PARAM_CHECKMODE__Value_EqualTo:
                    s += " = ";
                    break;

                case PARAM_CHECKMODE__Value_Different:
                    s += " <> ";
                    break;

                case PARAM_CHECKMODE__Value_GreaterThan:
                    s += " > ";
                    break;

                case PARAM_CHECKMODE__Value_LessThan:
                    s += " < ";
                    break;

                case PARAM_CHECKMODE__Value_Between:
                    // The between mode opens a parenthesis that the second switch closes after
                    // "Number-Number2".
                    s += " in (";
                    break;
            }

            // The default branch covers every other mode, unrecognised ones included, so an
            // unknown mode shows Number with no operator before it.
            switch (this[PARAM_CHECKMODE].Value)
            {
                case Action_Test_FileCounter.PARAM_CHECKMODE__Value_NoControl:
                    break;

                case Action_Test_FileCounter.PARAM_CHECKMODE__Value_Between:
                    // The raw stored text is used here, not the parsed integers, so unparsable
                    // values appear exactly as stored.
                    s = s + this[Action_Test_FileCounter.PARAM_NUMBER].Value + "-" + this[Action_Test_FileCounter.PARAM_NUMBER2].Value + ")";
                    break;

                default:
                    s = s + this[Action_Test_FileCounter.PARAM_NUMBER].Value;
                    break;
            }

            // The log level and skip count are appended for every mode, no_control included, from
            // the stored values rather than the values Execute would apply.
            string paramLogLevel = this[PARAM_LOGLEVEL].Value;
            int logLevel = 0; int.TryParse(paramLogLevel, out logLevel);
            s = s + " --> " + Log.ToString((ELogLevel_Level)logLevel);

            string paramJumpN = this[PARAM_JUMPNEXTACTIONS].Value;
            int jumpNextActions = 0; int.TryParse(paramJumpN, out jumpNextActions);
            // The skip text appears only for a positive parsed count; 0 or unparsable text adds
            // nothing.
            if (jumpNextActions > 0)
            {
                s = s + ", salta " + jumpNextActions + " azioni";
            }



            // The closing bracket matches the "[" opened before the path.
            s += "]";
            return s;
        }





        /// <summary>
        /// Inserisce i valori nel controllore
        /// </summary>
        public override void SetValuesToControllers()
        {
            // ####################
            base.SetValuesToControllers();



            // ####################
            PARAM_CHECKMODE_ControllerValueChanged(null, null);
        }

        #endregion // Action - Public override methods





        #region Action - Private methods

        /// <summary>
        /// Modo di controllo == NoControl, nascondo il numero e il suo controllore, tanto non serve!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PARAM_CHECKMODE_ControllerValueChanged(object sender, ParameterEventArgs e)
        {
            // The handler is hooked to the check-mode controller in the constructor, and
            // SetValuesToControllers also calls it directly with null arguments, which are never
            // read. These guards make it a no-op until all five controls exist, so calling it
            // before the editor UI is built does nothing.
            if (this[PARAM_CHECKMODE].Controller == null) return;
            if (this[PARAM_NUMBER].Controller == null) return;
            if (this[PARAM_NUMBER2].Controller == null) return;
            if (this[PARAM_LOGLEVEL].Controller == null) return;
            if (this[PARAM_JUMPNEXTACTIONS].Controller == null) return;

            // The mode is read from the controller rather than from the parameter's Value, so
            // visibility follows the choice currently shown in the editor. Number, LogLevel and
            // JumpNActions are visible for every mode except no_control; Number2 only for between.
            // Each controller is cast to UserControl, which it must be for the cast to succeed.
            string modeValue = this[PARAM_CHECKMODE].Controller.GetValue();
            ((UserControl)this[PARAM_NUMBER].Controller).Visible = (modeValue != PARAM_CHECKMODE__Value_NoControl);
            ((UserControl)this[PARAM_NUMBER2].Controller).Visible = (modeValue == PARAM_CHECKMODE__Value_Between);
            ((UserControl)this[PARAM_LOGLEVEL].Controller).Visible = (modeValue != PARAM_CHECKMODE__Value_NoControl);
            ((UserControl)this[PARAM_JUMPNEXTACTIONS].Controller).Visible = (modeValue != PARAM_CHECKMODE__Value_NoControl);
        }


        #endregion // Action - Private methods
    }
}
