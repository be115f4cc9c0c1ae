/*
 * Fetches a page by HTTP GET and tests a boolean expression of bracketed keys against its text.
 * Execute reads the page and replaces each [key] in the expression with 1 or 0, depending on
 * whether the lowercased page contains it. It strips the result down to known tokens with
 * Execute_ClearExpression and reduces it with Execute_Calculate; the expression holds only when it
 * reduces to exactly "1". The check mode then decides whether the summary gets the configured log
 * level and whether the jump count is kept or zeroed. A controller event hides the key, log-level
 * and jump fields when no key check is chosen.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Security.Cryptography;
using Dalnevia;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary {
    /// <summary>
    /// Azione.
    /// </summary>
    public class Action_Test_HTTP: Action__Base {
        
        /// <summary>
        /// GetActionType returns ACTION_TYPE and GetActionDescription returns ACTION_DESCRIPTION,
        /// with no other logic.
        /// </summary>
        public const string ACTION_TYPE = "InfoHTTP"; //tipo dell'azione
        public const string ACTION_DESCRIPTION = "Test: verifica via HTTP"; //descrizione per la visualizzazione
        
        //parametri
        public const string PARAM_URL = "Url"; //parametro per l'url da cercare
        public const string PARAM_KEYS = "Keys"; //parametro per le chiavi da cercare
            //operatori: and or not * + ! 
            //esempio: [[key A] and not [key B]] or [key 1] -> ('key A' e non 'key B') oppure 'key 1'
        public const string PARAM_CHECKMODE = "CheckMode"; //parametro per il controllo delle chiavi     
        /// <summary>
        /// Execute compares the stored mode with these values as plain strings. Any value other
        /// than no_keys gets a key check; a value matching neither keys_ok nor keys_ko leaves the
        /// summary Normal and the jump count as configured.
        /// </summary>
        public const string PARAM_CHECKMODE__Value_NoKeys = "no_keys"; //non controlla le chiavi
        public const string PARAM_CHECKMODE__Value_KeysOk = "keys_ok"; //stampa l'errore se le chiavi sono trovate
        public const string PARAM_CHECKMODE__Value_KeysKo = "keys_ko"; //stampa l'errore se le chiavi non sono trovate

        /// <summary>
        /// Parsed as an int and cast to ELogLevel_Level. A value that does not parse becomes 0.
        /// </summary>
        public const string PARAM_LOGLEVEL = "LogLevel"; //parametro per il livello di logging dell'azione se si trova una chiave
        /// <summary>
        /// Parsed as an int, with 0 when it does not parse. Execute zeroes it when the check does
        /// not apply and writes it into the summary text.
        /// </summary>
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions"; //numero di azioni successive da saltare

        //risultati
        public const string RESULT_FOR_JUMP = "Salto le prossime"; //risultato da forzare LAST_RESULT per saltare
        public const string RESULT_FOR_JUMP_END = "azioni"; //risultato da forzare LAST_RESULT per saltare

        /// <summary>
        /// Tokens that Execute_ClearExpression keeps, tried in this array order at each position.
        /// Every other character is dropped.
        /// </summary>
        private string[] alfabeto;
        
        /// <summary>
        /// Istanzia un'azione di verifica via HTTP
        /// </summary>
        /// <param name="parent">Task proprietario</param>
        public Action_Test_HTTP(Task parent)
            : base(parent) {
                // Besides 0 and 1, the set holds the negation, AND and OR operators in symbol and
                // word form, plus brackets: exactly the tokens Execute_Calculate rewrites.
                alfabeto = new string[] { "0", "1", "*", "+", "!", "-", "and", "or", "not", "[", "]" };
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_URL, "URL da verificare", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":600|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_KEYS, "Parole chiave (operatori: and or not * + ! - ) es: [[key A] and not [key B]] or [key 1] -> ('key A' e non 'key B') oppure 'key 1'", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":600|" + Parameter.OPTIONAL_PARAM__MULTILINE + "|" + Parameter.OPTIONAL_PARAM__HEIGHT + ":100|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            // The enum entries carry the three PARAM_CHECKMODE values. The label promises a Normal
            // log and no skipped actions without a check, which Execute enforces by zeroing the
            // jump count.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_CHECKMODE, "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":300|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_NoKeys + ":Non controllare il risultato:|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_KeysOk + ":Se le parole chiave sono confermate:|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_KeysKo + ":Se le parole chiave NON sono confermate:"));
            // The enum values are the integer values of the three log levels, so Execute can cast
            // the parsed number straight back to ELogLevel_Level.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Genera log", "", true, Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Normal + ":" + Log.ToString(ELogLevel_Level.Normal) + "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Warning + ":" + Log.ToString(ELogLevel_Level.Warning) + "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Critical + ":" + Log.ToString(ELogLevel_Level.Critical)));
            // The minimum of 0 is set only through the MIN option. Execute mentions the count only
            // when it is above 0.
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_JUMPNEXTACTIONS, "Salta le prossime", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":100|" + Parameter.OPTIONAL_PARAM__MIN + ":0|" + Parameter.OPTIONAL_PARAM__UNIT + ":azioni"));
            // Changing the check mode in the editor reruns the visibility update.
            // SetValuesToControllers also runs it once after values are loaded.
            this[PARAM_CHECKMODE].ControllerValueChanged += new ParameterEventHandler(PARAM_CHECKMODE_ControllerValueChanged);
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
        /// Collects the distinct keys of the expression in the order they are found. An element
        /// that still holds a bracket after its outer pair is stripped is not a key and is skipped.
        /// </summary>
        private List<string> Execute_ExtractKeys(string keyList) {
            List<string> list = new List<string>();
            string key = "";
            for (int X = 0; X < keyList.Length; X++) {
                // The helper moves X through the text by ref. A negative X ends the scan.
                key = StringSupport.ExtractNextFullElementByMarker(keyList, "[", "]", ref X);
                if (X < 0) break;
                if (key.Trim() != "") {
                    // Drops the first and last character, the enclosing brackets.
                    key = key.Substring(1, key.Length - 2);
                    // A group that still contains brackets is a sub-expression, not a key, so it
                    // is not added. Duplicates are added once.
                    if (!key.Contains("[") && !key.Contains("]")) {
                        if (!list.Contains(key)) list.Add(key);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Lowercases the text and removes spaces before matching, so "1 AND not 0" becomes
        /// "1andnot0".
        /// </summary>
        private string Execute_ClearExpression(string expression) {
            expression = expression.ToLower().Replace(" ", "");
            string cleared = "";
            // The text is read left to right: a word or symbol of alfabeto is kept whole, any
            // other character is dropped, so stray letters never cut into "and", "or" or "not".
            for (int X = 0; X < expression.Length; ) {
                int W = 0;
                while (W < alfabeto.Length && string.CompareOrdinal(expression, X, alfabeto[W], 0, alfabeto[W].Length) != 0) W++;
                if (W < alfabeto.Length) { cleared += alfabeto[W]; X += alfabeto[W].Length; }
                else X++;
            }
            return cleared;
        }

        /// <summary>
        /// Reduces a 0/1 expression by rewriting text. Each pass applies negation, then AND (and, *
        /// or two adjacent digits), then OR (or, +), then drops brackets around a single digit. It
        /// recurses while a pass changed something and more than one character remains; an
        /// expression that cannot shrink to one digit comes back as longer text.
        /// </summary>
        private string Execute_Calculate(string expression) {
            string toSave = expression;
            // Negation comes first, in all three spellings: !, - and not.
            expression = expression.Replace("!0", "1");
            expression = expression.Replace("!1", "0");
            expression = expression.Replace("-0", "1");
            expression = expression.Replace("-1", "0");
            expression = expression.Replace("not0", "1");
            expression = expression.Replace("not1", "0");
            // AND rules run before OR in the same pass, so AND binds tighter. Example: "1or1and0"
            // becomes "1or0" here and then "1" in the OR rules.
            expression = expression.Replace("0and0", "0");
            expression = expression.Replace("0and1", "0");
            expression = expression.Replace("1and0", "0");
            expression = expression.Replace("1and1", "1");
            expression = expression.Replace("0*0", "0");
            expression = expression.Replace("0*1", "0");
            expression = expression.Replace("1*0", "0");
            expression = expression.Replace("1*1", "1");
            // Two adjacent digits also count as AND. Example: "[1][0]" turns into "10" once the
            // brackets go, then into "0" on the next pass.
            expression = expression.Replace("00", "0");
            expression = expression.Replace("01", "0");
            expression = expression.Replace("10", "0");
            expression = expression.Replace("11", "1");
            expression = expression.Replace("0or0", "0");
            expression = expression.Replace("0or1", "1");
            expression = expression.Replace("1or0", "1");
            expression = expression.Replace("1or1", "1");
            expression = expression.Replace("0+0", "0");
            expression = expression.Replace("0+1", "1");
            expression = expression.Replace("1+0", "1");
            expression = expression.Replace("1+1", "1");
            // Brackets disappear only around a single digit, so a group is released once its
            // inside has reduced.
            expression = expression.Replace("[0]", "0");
            expression = expression.Replace("[1]", "1");
            // Example: "[1]and![0]" becomes "1and!0" in the first pass and "1" in the second.
            // Recursion then stops at length 1.
            if (toSave != expression && expression.Length > 1) expression = Execute_Calculate(expression);
            return expression;
        }
        
        /// <summary>
        /// Esegue l'azione. Questo è il metodo che deve essere sovrascritto per eseguire l'azione.
        /// </summary>
        /// <param name="sender">BackgroundWorker che esegue l'operazione</param>
        /// <param name="e">Argomenti dell'operazione</param>
        public override void Execute(object sender, DoWorkEventArgs e) {
            Log log;
            try {
                DateTime startTime = DateTime.Now;
                string url = this[PARAM_URL].Value;
                string checkMode = this[PARAM_CHECKMODE].Value;
                string strLogLevel = this[PARAM_LOGLEVEL].Value;
                // TryParse leaves 0 on failure, so an empty field gives level value 0 and no jump.
                int logLevel = 0; int.TryParse(strLogLevel, out logLevel);
                string strJumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
                int jumpNextActions = 0; int.TryParse(strJumpNextActions, out jumpNextActions);
                UTF8Encoding enc;
                HttpWebRequest request;
                HttpWebResponse response;
                Stream responseStream;
                StreamReader reader;
                string rawPage;
                enc = (System.Text.UTF8Encoding)System.Text.Encoding.GetEncoding("utf-8");
                // A plain GET with a fixed user agent. GetResponse throws for failures such as an
                // unreachable host or an error status; that exception lands in the catch below and
                // fails the action.
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.UserAgent = "Dalnevia SecureBackup Robot";
                // The page and, further on, the keys are both lowercased, so the key match ignores
                // case. The connection is closed also when reading fails.
                using (response = (HttpWebResponse)request.GetResponse())
                using (responseStream = response.GetResponseStream())
                using (reader = new StreamReader(responseStream, enc))
                    rawPage = reader.ReadToEnd().ToLower();
                // The whole page is logged at Detail level. Because the description itself carries
                // HTML, the page is HTML-encoded so it shows as text.
                log = new Log();
                log.Level = ELogLevel_Level.Normal;
                log.Detail = ELogLevel_Detail.Detail;
                log.Description = url + " -> " + Environment.NewLine + "<br><div style=\"color:gray;background-color:lightgray;\" >" + WebUtility.HtmlEncode(rawPage) + "</div>";
                AddLog(log);
                bool ok = true;
                string list_key_ok = "";
                string list_key_ko = "";
                ELogLevel_Level cLogLevel = ELogLevel_Level.Normal;
                // With no key check the jump count is forced to 0 and the summary stays Normal.
                if (checkMode == PARAM_CHECKMODE__Value_NoKeys) jumpNextActions = 0;
                else {
                    // Each bracketed key in the lowercased expression becomes 1 when the page
                    // contains it and 0 otherwise, and each key gets one Warning detail line.
                    string command = this[PARAM_KEYS].Value.ToLower();
                    List<string> keys = Execute_ExtractKeys(command);
                    int key_n = keys.Count;
                    for (int key_i = 0; key_i < key_n; key_i++) {
                        log = new Log();
                        log.Level = ELogLevel_Level.Warning;
                        log.Detail = ELogLevel_Detail.Detail;
                        // Plain substring test, so a key also matches inside longer words or
                        // inside markup.
                        if (rawPage.Contains(keys[key_i])) {
                            command = command.Replace("[" + keys[key_i] + "]", "1");
                            log.Description += "Chiave '" + keys[key_i] + "': presente"; 
                            if (list_key_ok != "") list_key_ok += ", ";
                            list_key_ok += "'" + keys[key_i] + "'";
                        } else {
                            command = command.Replace("[" + keys[key_i] + "]", "0");
                            log.Description += "Chiave '" + keys[key_i] + "': non presente";
                            if (list_key_ko != "") list_key_ko += ", ";
                            list_key_ko += "'" + keys[key_i] + "'";
                        }
                        AddLog(log);
                    }
                    // Spaces are removed only after the keys were replaced, so keys may contain
                    // spaces.
                    command = Execute_ClearExpression(command);
                    command = Execute_Calculate(command);
                    // Only an exact "1" counts as true. An empty or malformed expression that does
                    // not reduce to it counts as false.
                    ok = command == "1";
                    switch (checkMode) {
                        // When the mode's condition holds, the summary takes the configured level
                        // and the jump count stays. Otherwise the summary stays Normal and the
                        // jump count becomes 0. Example: keys_ko with every key found gives ok
                        // true, so the level is Normal and there is no jump.
                        case PARAM_CHECKMODE__Value_KeysOk: if (ok) cLogLevel = (ELogLevel_Level)logLevel; else jumpNextActions = 0; break;
                        case PARAM_CHECKMODE__Value_KeysKo: if (!ok) cLogLevel = (ELogLevel_Level)logLevel; else jumpNextActions = 0; break;
                    }
                }
                log = new Log();
                log.Level = cLogLevel;
                log.Detail = ELogLevel_Detail.Summary;
                // The summary lists the found keys when the expression held and the missing keys
                // when it did not, in either key mode.
                if (checkMode != PARAM_CHECKMODE__Value_NoKeys) {
                    if (ok) log.Description += "Chiavi verificate (" + list_key_ok + ") su " + url;
                    else log.Description += "Chiavi NON verificate (" + list_key_ko + ") su " + url;
                } else log.Description = "Verifica " + url;
                // Only a positive jump count is mentioned.
                if (jumpNextActions > 0)
                    log.Description += " - Salto le prossime " + jumpNextActions + " azioni";
                AddLog(log);
                // The action succeeds whatever the key outcome; only an exception gives false.
                e.Result = true;
            } catch (Exception ex) {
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
            string url = this[PARAM_URL].Value;
            string checkMode = this[PARAM_CHECKMODE].Value;
            string strJumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
            int jumpNextActions = 0; int.TryParse(strJumpNextActions, out jumpNextActions);
            string actionDescription = "Verifica " + url;
            switch (checkMode) {
                case PARAM_CHECKMODE__Value_NoKeys: actionDescription += " - Senza condizioni"; break;
                case PARAM_CHECKMODE__Value_KeysOk: actionDescription += " - Verifica presenza chiavi"; break;
                // The default branch covers keys_ko and any other stored value.
                default: actionDescription += " - Verifica mancanza chiavi"; break;
            }
            // Log level and jump count are shown only when keys are checked.
            switch (checkMode) {
                case PARAM_CHECKMODE__Value_NoKeys:
                    break;
                default:
                    string strLogLevel = this[PARAM_LOGLEVEL].Value;
                    int logLevel = 0; int.TryParse(strLogLevel, out logLevel);
                    actionDescription += " --> " + Log.ToString((ELogLevel_Level)logLevel);
                    if (jumpNextActions > 0) actionDescription += ", salta " + jumpNextActions + " azioni";
                    break;
            }
            return "Test: verifica via HTTP [" + actionDescription + "]";
        }
       
        /// <summary>
        /// Imposta i valori fisici dei parametri dalle variabili nei relativi controllers
        /// </summary>
        public override void SetValuesToControllers() {
            // After the base class fills the controllers, the handler is called with nulls to
            // bring field visibility in line with the loaded mode.
            base.SetValuesToControllers();
            PARAM_CHECKMODE_ControllerValueChanged(null, null);
        }

        private void PARAM_CHECKMODE_ControllerValueChanged(object sender, ParameterEventArgs e) {
            // Returns until all four controllers exist, so it does nothing before the editor is
            // built.
            if (this[PARAM_CHECKMODE].Controller == null) return;
            if (this[PARAM_KEYS].Controller == null) return;
            if (this[PARAM_LOGLEVEL].Controller == null) return;
            if (this[PARAM_JUMPNEXTACTIONS].Controller == null) return;
            // Reads the value shown in the controller, not the stored parameter value, so
            // visibility follows the current selection.
            string strCheckMode = this[PARAM_CHECKMODE].Controller.GetValue();
            ((System.Windows.Forms.UserControl)this[PARAM_KEYS].Controller).Visible = strCheckMode != PARAM_CHECKMODE__Value_NoKeys;
            ((System.Windows.Forms.UserControl)this[PARAM_LOGLEVEL].Controller).Visible = strCheckMode != PARAM_CHECKMODE__Value_NoKeys;
            ((System.Windows.Forms.UserControl)this[PARAM_JUMPNEXTACTIONS].Controller).Visible = strCheckMode != PARAM_CHECKMODE__Value_NoKeys;
        }

    }
}
