/*
 * Builds and sends an HTML email that summarizes the owning task's logs, and adds a Test button
 * that sends a sample message from the values currently entered in the form. Execute keeps the
 * parent task's logs that meet the configured level and detail. It parses file counts from the
 * last results of file-counter actions and collects the last result of every action. It then fills
 * placeholders in the attachment path, subject and body through the ReplacePlaceholders overloads,
 * and sends through MailSender with the SMTP parameter's settings. CreateWindowsFormsControllers
 * builds the Test panel that the PlaceWindowsFormControllers overloads later add to the container.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net.Mail;
using System.Text;
using Dalnevia.Collections.Generic;
using Dalnevia.Net.Mail;

namespace SecureBackupLibrary
{
    public class Action_Log_SendMail : Action__Base
    {
        #region Costanti

        /// <summary>
        /// Identificativo del tipo di azione
        /// </summary>
        public const string ACTION_TYPE = "LogMail";

        /// <summary>
        /// Descrizione dell'azione
        /// </summary>
        public const string ACTION_DESCRIPTION = "Log: invia per email i risultati";

        /// <summary>
        /// Keys of the parameters added in the constructor. Execute, ToString and the Test handler
        /// use them to read values back through the indexer.
        /// </summary>
        public const string PARAM_MAIL_FROM = "From";

        public const string PARAM_MAIL_TO = "To";

        public const string PARAM_MAIL_ATTACHMENT = "Attachment";

        public const string PARAM_MAIL_SMTP = "SMTP";

        public const string PARAM_MAIL_SUBJECT = "Subject";

        public const string PARAM_MAIL_MESSAGE = "Message";

        public const string PARAM_LOG_LEVEL = "Level";

        public const string PARAM_SEND_EMPTY_LOG = "WithEmptyLogs";

        /// <summary>
        /// Segnaposto per anno: 4 cifre
        /// </summary>
        public const string PLACEHOLDER_YEAR = "[YEAR]";

        /// <summary>
        /// Segnaposto per mese: 2 cifre
        /// </summary>
        public const string PLACEHOLDER_MONTH = "[MONTH]";

        /// <summary>
        /// Segnaposto per giorno: 2 cifre
        /// </summary>
        public const string PLACEHOLDER_DAY = "[DAY]";

        /// <summary>
        /// Segnaposto per la settimana: 2 cifre
        /// </summary>
        public const string PLACEHOLDER_WEEK = "[WEEK]";

        /// <summary>
        /// Segnaposto per il giorno: 1=lunedì, .., 7=domenica
        /// </summary>
        public const string PLACEHOLDER_WEEKDAY = "[WEEKDAY]";

        /// <summary>
        /// Segnaposto per la data: YYYY-MM-DD
        /// </summary>
        public const string PLACEHOLDER_DATE = "[DATE]";

        /// <summary>
        /// Segnaposto per la data + ora: YYYY-MM-DD_HH.MM.SS
        /// </summary>
        public const string PLACEHOLDER_DATE_TIME = "[DATE_TIME]";

        /// <summary>
        /// Segnaposto per l'ora: HH.MM.SS
        /// </summary>
        public const string PLACEHOLDER_TIME = "[TIME]";

        /// <summary>
        /// Replaced with the text of the highest level among the logs included in the email.
        /// </summary>
        public const string PLACEHOLDER_MAX_LOG_LEVEL = "[MAX_LOG_LEVEL]";

        /// <summary>
        /// Replaced with the sum of the positive counts from all file-counter actions. The numbered
        /// forms below are rebuilt in ReplacePlaceholders by swapping SUM for a 1-based index, so
        /// indexes above 2 are replaced too.
        /// </summary>
        public const string PLACEHOLDER_FILE_COUNTER_SUM = "[FILE_COUNTER_SUM]";

        public const string PLACEHOLDER_FILE_COUNTER_1 = "[FILE_COUNTER_1]";

        public const string PLACEHOLDER_FILE_COUNTER_2 = "[FILE_COUNTER_2]";

        /// <summary>
        /// Numbered result placeholders are derived from the _N form by index, so [ACTION_RESULT_3]
        /// and higher also work. A literal [ACTION_RESULT_N] is removed from the text.
        /// </summary>
        public const string PLACEHOLDER_ACTION_RESULT_1 = "[ACTION_RESULT_1]";

        public const string PLACEHOLDER_ACTION_RESULT_2 = "[ACTION_RESULT_2]";

        public const string PLACEHOLDER_ACTION_RESULT_N = "[ACTION_RESULT_N]";
        
        #endregion

        #region Dati

        /// <summary>
        /// The panel and Test button are created on the first CreateWindowsFormsControllers call
        /// and reused afterwards. Until then both stay null.
        /// </summary>
        private Panel pnl = null;
        private Button btnTest = null;

        #endregion

        #region Metodi di contruzione

        public Action_Log_SendMail(Task parent)
            : base(parent)
        {
            // Each address is a single value, later passed to MailAddress for the sender and to
            // To.Add for the recipient.
            Parameters.Add(new Parameter(this, EParameterType.EMail, PARAM_MAIL_FROM, "E-Mail mittente", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":150"));
            Parameters.Add(new Parameter(this, EParameterType.EMail, PARAM_MAIL_TO, "E-Mail destinatario", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":150"));
            // The attachment path may hold date placeholders, which are resolved when the email is
            // sent. Each placeholder:name:description entry is listed by PlaceholderSelector,
            // which accepts only entries with exactly three ':' parts.
            Parameters.Add(new Parameter(this, EParameterType.File, PARAM_MAIL_ATTACHMENT, "File da allegare", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":450" +
                "|placeholder:[YEAR]:Anno corrente" +
                "|placeholder:[MONTH]:Mese corrente" +
                "|placeholder:[DAY]:Giorno corrente" +
                "|placeholder:[WEEK]:N° della settimana nel corso dell'anno" +
                "|placeholder:[WEEKDAY]:Giorno della settimana (1=Lun, 2=Mar, .., 7=Dom)" +
                Parameter.OPTIONAL_PARAM__BREAKFLOW));
            // The action description has ':' and '|' removed because those characters separate
            // option entries and placeholder fields. Leaving them in would split the entry, and
            // PlaceholderSelector would drop it.
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_MAIL_SUBJECT, "Oggetto", "SecureBackup - Log", true, Parameter.OPTIONAL_PARAM__BREAKFLOW + "|" + Parameter.OPTIONAL_PARAM__WIDTH + ":750" +
                "|placeholder:[DATE]:Data di esecuzione" +
                "|placeholder:[TIME]:Ora di esecuzione" +
                "|placeholder:[DATE_TIME]:Data+Ora di esecuzione" +
                "|placeholder:" + PLACEHOLDER_MAX_LOG_LEVEL + ":Livello più alto dei log" +
                "|placeholder:" + PLACEHOLDER_FILE_COUNTER_SUM + ":Numero totale di files contati dalle azioni del tipo '" + Action_Test_FileCounter.ACTION_DESCRIPTION.Replace(":", "").Replace("|", "") + "'" +
                "|placeholder:" + PLACEHOLDER_FILE_COUNTER_1 + ":Numero di files contati dalla prima azione '" + Action_Test_FileCounter.ACTION_DESCRIPTION.Replace(":", "").Replace("|", "") + "'" +
                "|placeholder:" + PLACEHOLDER_FILE_COUNTER_2 + ":Numero di files contati dalla seconda azione '" + Action_Test_FileCounter.ACTION_DESCRIPTION.Replace(":", "").Replace("|", "") + "'" +
                "|placeholder:" + PLACEHOLDER_ACTION_RESULT_1 + ":Risultato della prima azione" +
                "|placeholder:" + PLACEHOLDER_ACTION_RESULT_2 + ":Risultato della seconda azione" +
                "|placeholder:" + PLACEHOLDER_ACTION_RESULT_N + ":Risultato dell'azione N" +
                "|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            // All SMTP settings live in this one parameter. Execute reads them through its Value_*
            // properties, while the Test handler also splits its raw value.
            Parameters.Add(new Parameter_SMTP(this, EParameterType.SMTP, PARAM_MAIL_SMTP, PARAM_MAIL_SMTP, "", true, ""));
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_MAIL_MESSAGE, "Messaggio", "", true, Parameter.OPTIONAL_PARAM__BREAKFLOW + "|" + Parameter.OPTIONAL_PARAM__HEIGHT + ":100|" + Parameter.OPTIONAL_PARAM__MULTILINE +
                "|placeholder:[DATE]:Data di esecuzione" +
                "|placeholder:[TIME]:Ora di esecuzione" +
                "|placeholder:[DATE_TIME]:Data+Ora di esecuzione" +
                "|placeholder:" + PLACEHOLDER_MAX_LOG_LEVEL + ":Livello più alto dei log" +
                "|placeholder:" + PLACEHOLDER_FILE_COUNTER_SUM + ":Numero totale di files contati dalle azioni del tipo '" + Action_Test_FileCounter.ACTION_DESCRIPTION.Replace(":", "").Replace("|", "") + "'" +
                "|placeholder:" + PLACEHOLDER_FILE_COUNTER_1 + ":Numero di files contati dalla prima azione '" + Action_Test_FileCounter.ACTION_DESCRIPTION.Replace(":", "").Replace("|", "") + "'" +
                "|placeholder:" + PLACEHOLDER_FILE_COUNTER_2 + ":Numero di files contati dalla seconda azione '" + Action_Test_FileCounter.ACTION_DESCRIPTION.Replace(":", "").Replace("|", "") + "'" +
                "|placeholder:" + PLACEHOLDER_ACTION_RESULT_1 + ":Risultato della prima azione" +
                "|placeholder:" + PLACEHOLDER_ACTION_RESULT_2 + ":Risultato della seconda azione" +
                "|placeholder:" + PLACEHOLDER_ACTION_RESULT_N + ":Risultato dell'azione N"));
            // A log is included only when both its level and its detail are at or above the values
            // chosen here.
            Parameters.Add(new Parameter_LogLevel(this, EParameterType.LogLevel, PARAM_LOG_LEVEL, "Livello di dettaglio dei log da inviare", "1.1", true, ""));
            // Any stored value other than "0" means the email is sent even when no log passes the
            // filter. The default "1" turns this on.
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_SEND_EMPTY_LOG, "Invia anche senza log", "1", true, ""));
        }

        #endregion

        #region Metodi di Action_: override dei metodi astratti

        /// <summary>
        /// Ritorna la descrizione dell'azione
        /// </summary>
        /// <returns></returns>
        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }

        /// <summary>
        /// Ritorna il tipo dell'azione
        /// </summary>
        /// <returns></returns>
        public override string GetActionType()
        {
            return ACTION_TYPE;
        }

        /// <summary>
        /// Esecuzione dell'azione
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            // Every step runs inside one try, so any exception, including an unmanaged connection
            // type, becomes a Critical log and Result false. A send that merely returns false is
            // not an exception: it ends with a Critical result log and Result true.
            try
            {
                //
                // Annoto il risultato dell'azione
                //
                DateTime startExecutionTime = DateTime.Now;
                // resultText and resultLevel become the final Summary log. They stay at Normal
                // when no email is needed.
                string resultText = "";
                ELogLevel_Level resultLevel = ELogLevel_Level.Normal;
                //
                // Preparazione delle impostazioni per il messaggio da inviare
                //
                Parameter_LogLevel logLevelFilter = (Parameter_LogLevel)this[PARAM_LOG_LEVEL];
                // The level and detail thresholds are read once from the log level parameter
                // before the loop compares every log against them.
                ELogLevel_Level filter = logLevelFilter.Value_Level;
                ELogLevel_Detail detail = logLevelFilter.Value_Detail;
                bool sendEmailAnywhere = (this[PARAM_SEND_EMPTY_LOG].Value != "0");
                string attachmentFileName = this[PARAM_MAIL_ATTACHMENT].Value;
                //
                // Contnimento dei log del messaggio corrente
                //
                DynamicArray<Log> parentLogs = base.Parent.LogList;
                int logCount = parentLogs.Count;
                int validLogCount = 0;

                // Starts at Normal, so [MAX_LOG_LEVEL] shows Normal when no log passes the filter.
                ELogLevel_Level loggedMaxLevel = ELogLevel_Level.Normal;

                StringBuilder strLogs = new StringBuilder();
                for (int i = 0; i < logCount; i++)
                {
                    Log currentLog = parentLogs[i];
                    // Levels and details are compared as enum values, so a log is kept only if
                    // both are at or above the thresholds. Each kept log becomes an HTML line, is
                    // counted, and can raise loggedMaxLevel.
                    if (currentLog.Level >= filter && currentLog.Detail >= detail) // Log considerabile
                    {
                        // Messaggio
                        strLogs.AppendLine(currentLog + "<br/>");
                        // Conto i log validi
                        validLogCount++;
                        // Aggiorno il log di livello massimo
                        if (currentLog.Level > loggedMaxLevel) loggedMaxLevel = currentLog.Level;
                    }
                }
                //
                // Informazioni sui file contati dalle azioni "Action_Test_FileCounter"
                //
                int actionCount = Parent.ActionList.Count;
                // Holds one entry per file-counter action in list order, so [FILE_COUNTER_1] means
                // the first such action wherever it sits among other actions. An entry of -1 marks
                // a last result that lacks the expected words.
                DynamicArray<int> fileCounter = new DynamicArray<int>();
                for (int i = 0; i < actionCount; i++)
                {
                    // Only actions of the file-counter type add entries here, exactly one each.
                    if (Parent.ActionList[i] is Action_Test_FileCounter)
                    {
                        string lastResult = Parent.ActionList[i][PARAM_LAST_RESULT].Value;
                        // The count is taken from the text after "Presenti": digits are collected
                        // until the scanned text contains "files". Example: "Presenti 1234 files"
                        // gives "1234". Every digit in that span is joined, so "Presenti 1.234
                        // files" also gives 1234.
                        if (lastResult.Contains("files") && lastResult.Contains("Presenti"))
                        {
                            string strFiles = "";
                            string trail = "";
                            int istart = lastResult.IndexOf("Presenti");
                            for (int j = istart; j < lastResult.Length; j++)
                            {
                                if ('0' <= lastResult[j] && lastResult[j] <= '9') strFiles += lastResult[j];
                                trail += lastResult[j];
                                if (trail.Contains("files")) break;
                            }
                            int countedFiles = 0;
                            // TryParse leaves 0 when strFiles is empty or too large for an int, so
                            // such cases count as 0 files rather than as an error.
                            int.TryParse(strFiles, out countedFiles);
                            fileCounter.Add(countedFiles);
                        }
                        else fileCounter.Add(-1);
                    }
                }
                //
                // Informazioni sugli ultimi risultati delle azioni
                //
                DynamicArray<string> lastResults = new DynamicArray<string>();
                // Unlike fileCounter, this list has one entry per action of any type, so
                // [ACTION_RESULT_n] follows the action's position in the whole action list.
                for (int i = 0; i < actionCount; i++)
                {
                    lastResults.Add(Parent.ActionList[i][PARAM_LAST_RESULT].Value);
                }
                //
                // Invia l'email
                //
                if (validLogCount>0 || sendEmailAnywhere)
                {
                    // The path is resolved against the current date. If the resolved file does not
                    // exist it is left out, and the email is still sent.
                    if (attachmentFileName != "")
                    {
                        attachmentFileName = ReplacePlaceholders(attachmentFileName, DateTime.Now);
                        if (System.IO.File.Exists(attachmentFileName) == false) attachmentFileName = "";    // Non allego il file perchè è inesistente
                    }
                    // Each ReplacePlaceholders call with a date reads DateTime.Now separately. If
                    // a second passes between calls, the attachment, subject and body can show
                    // slightly different times.
                    MailMessageEx message = new MailMessageEx();
                    message.From = new System.Net.Mail.MailAddress(this[PARAM_MAIL_FROM].Value);
                    message.To.Add(this[PARAM_MAIL_TO].Value);
                    if (attachmentFileName != "") message.Attachments.Add(new System.Net.Mail.Attachment(attachmentFileName));
                    // Replacements run in a fixed order: date, log level, file counts, then action
                    // results. Text inserted by a later step is not scanned again by the earlier
                    // ones.
                    message.Subject = ReplacePlaceholders(this[PARAM_MAIL_SUBJECT].Value, System.DateTime.Now);   // Per gestire eventuali segnaposto relativi alla data
                    message.Subject = ReplacePlaceholders(message.Subject, loggedMaxLevel);   // Per gestire eventuali segnaposto relativi al livello di log
                    message.Subject = ReplacePlaceholders(message.Subject, fileCounter);   // Conteggi dei files previsti dalle azioni "Action_Test_FileCounter"
                    message.Subject = ReplacePlaceholders(message.Subject, lastResults);   // Ultimi risultati delle azioni

                    message.Body = ReplacePlaceholders(this[PARAM_MAIL_MESSAGE].Value, System.DateTime.Now);      // Per gestire eventuali segnaposto relativi alla data
                    message.Body = ReplacePlaceholders(message.Body, loggedMaxLevel);      // Per gestire eventuali segnaposto relativi al livello di log
                    message.Body = ReplacePlaceholders(message.Body, fileCounter);   // Conteggi dei files previsti dalle azioni "Action_Test_FileCounter"
                    message.Body = ReplacePlaceholders(message.Body, lastResults);   // Ultimi risultati delle azioni
                    // Newlines become <br/> only after all substitutions, so line breaks inside
                    // inserted action results are converted too. The log block appended next is
                    // not converted, but each of its lines already ends with <br/>.
                    message.Body = message.Body.Replace(Environment.NewLine, "<br/>");   // Per gestire a capo nel messaggio testuale
                    // The final body is a bold header with the application version, then the
                    // user's message, then the filtered logs.
                    message.Body = "<b>Dalnevia Secure Backup v" + Application.ProductVersion + "</b><br/>" + message.Body + "<br/>"+strLogs.ToString();
                    message.IsBodyHtml = true;

                    // Create an HTML and Plain text view of the email
                    message.SetPlainText();

                    // Optional message ID addition
                    message.SetMessageID();


                    // Preparazione del Mail Sender
                    Parameter_SMTP smtpParameters = (Parameter_SMTP)this[PARAM_MAIL_SMTP];
                    // Credentials are set only when the SMTP parameter asks for login. Any
                    // connection type other than Normal or SSL throws and is reported by the outer
                    // catch.
                    MailSender mailSDK = new MailSender();
                    mailSDK.SmtpServerName = smtpParameters.Value_Server;
                    if (smtpParameters.Value_Login)
                    {
                        mailSDK.SmtpUser = smtpParameters.Value_User;
                        mailSDK.SmtpPassword = smtpParameters.Value_Password;
                    }
                    switch (smtpParameters.Value_ConnectionType)
                    {
                        case ESMPT_ConnectionType.Normal:
                            mailSDK.EnableSSL = false;
                            break;
                        case ESMPT_ConnectionType.SSL:
                            mailSDK.EnableSSL = true;
                            break;
                        default:
                            throw new Exception(smtpParameters.Value_ConnectionType + " unmanaged");
                    }
                    // The stored port is used as it is here; the Test handler's fallback to 25 is
                    // not applied.
                    mailSDK.Port = smtpParameters.Value_Port;
                    mailSDK.MailMessage = message;

                    // Send the email
                    bool sendEmailOk = mailSDK.SendMail(false);
                    // Releases the attachment file.
                    message.Dispose();
                    // A false return is reported through MailSender.LastError in a Critical result
                    // log.
                    if (sendEmailOk)
                    {
                        resultText = "EMail inviata correttamente";
                        resultLevel = ELogLevel_Level.Normal;
                    }
                    else
                    {
                        resultText = "EMail NON inviata: " + mailSDK.LastError;
                        resultLevel = ELogLevel_Level.Critical;
                    }
                }
                else
                {
                    // Reached only when no log passed the filter and sending without logs is
                    // turned off.
                    resultText = "Nessun log da segnalare";
                    resultLevel = ELogLevel_Level.Normal;
                }
                //
                //Log:
                //
                // Tempo di esecuzione
                Log log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                // The elapsed time, in milliseconds, covers log filtering, placeholder work and
                // sending. It is logged at Detail level before the Summary result log.
                log.Description = "Tempo di esecuzione: " + (DateTime.Now - startExecutionTime).TotalMilliseconds + "ms";
                AddLog(log);
                // Risultato
                log = new Log();
                log.Description = resultText;
                log.Level = resultLevel;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                //
                // Risultato dell'azione
                //
                e.Result = true;
            }
            catch (Exception ex)
            {
                //
                // Annoto l'errore
                //
                Log log = new Log();
                // ToString adds the level, detail and recipient to the error text, which
                // identifies the email action that failed.
                log.Description = this.ToString()+" - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                //
                // Risultato dell'azione
                //
                e.Result = false;
            }
            catch
            {
                //
                // Annoto l'errore
                //
                Log log = new Log();
                // Catches throws not derived from Exception, which the typed clause above does not
                // handle.
                log.Description = this.ToString()+" - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                //
                // Risultato dell'azione
                //
                e.Result = false;
            }
        }

        /// <summary>
        /// Stringa di presentazione dell'azione
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Reads the log level parameter twice, once for its level and once for its detail, and
            // shows the recipient exactly as entered.
            return "Log: invia per email i risultati [" + Log.ToString(((Parameter_LogLevel)this[PARAM_LOG_LEVEL]).Value_Level) + " - " + Log.ToString(((Parameter_LogLevel)this[PARAM_LOG_LEVEL]).Value_Detail) + " --> '" + this[PARAM_MAIL_TO].Value + "']";
        }

        /// <summary>
        /// Rimpiazza i segnaposto usati nelle stringhe relativi alla data
        /// </summary>
        /// <param name="originalText"></param>
        /// <returns></returns>
        protected string ReplacePlaceholders(string originalText, DateTime date)
        {
            //
            // Ritorno il risultato
            //
            return SecureBackupLibrary.FileSupport.ReplacePlaceholders(originalText, date);
        }

        /// <summary>
        /// Rimpiazza i segnaposto usati nelle stringhe relativi al livello di log
        /// </summary>
        /// <param name="originalText"></param>
        /// <returns></returns>
        protected string ReplacePlaceholders(string originalText, ELogLevel_Level logLevel)
        {
            //
            // Ritorno il risultato
            //
            return originalText.Replace(PLACEHOLDER_MAX_LOG_LEVEL, Log.ToString(logLevel));
        }



        /// <summary>
        /// Rimpiazza i segnaposto usati nelle stringhe relativi al conteggio dei files contati dalle azioni di tipo 'Conteggio files'
        /// </summary>
        /// <param name="originalText"></param>
        /// <returns></returns>
        protected string ReplacePlaceholders(string originalText, DynamicArray<int> conteggioFiles)
        {
            // Example with counts {12, -1, 5}: [FILE_COUNTER_1] becomes 12, [FILE_COUNTER_2]
            // becomes ERROR, [FILE_COUNTER_3] becomes 5, and [FILE_COUNTER_SUM] becomes 17.
            string destText = originalText;

            string toBeReplaced="";
            int totalFiles = 0;

            // Files suddivisi per azione
            for (int a = 0; a < conteggioFiles.Count; a++)
            {
                // Swapping SUM for a+1 in the SUM placeholder's text yields [FILE_COUNTER_1],
                // [FILE_COUNTER_2] and so on.
                toBeReplaced = PLACEHOLDER_FILE_COUNTER_SUM.Replace("SUM", "" + (a + 1));
                // A count of 0 prints as 0. Only a negative count, set when the last result could
                // not be read, prints ERROR.
                if (conteggioFiles[a] >= 0) destText = destText.Replace(toBeReplaced, "" + conteggioFiles[a]);
                else destText = destText.Replace(toBeReplaced, "ERROR");

                // Only positive counts enter the total, so -1 markers do not lower it.
                if(conteggioFiles[a]>0) totalFiles += conteggioFiles[a];
            }

            // Files totali
            destText = destText.Replace(PLACEHOLDER_FILE_COUNTER_SUM, "" + totalFiles);

            return destText;
        }

        /// <summary>
        /// Rimpiazza i segnaposto usati nelle stringhe relativi agli ultimi risultati delle azioni
        /// </summary>
        /// <param name="originalText"></param>
        /// <returns></returns>
        protected string ReplacePlaceholders(string originalText, DynamicArray<string> risultati)
        {
            string destText = originalText;

            string toBeReplaced = "";
            for (int a = 0; a < risultati.Count; a++)
            {
                // For a = 0 the _N] tail becomes _1], giving [ACTION_RESULT_1]. Numbered
                // placeholders beyond the number of actions stay in the text unchanged.
                toBeReplaced = PLACEHOLDER_ACTION_RESULT_N.Replace("_N]", "_" + (a + 1) + "]");
                destText = destText.Replace(toBeReplaced, risultati[a]);
            }
            // Any literal [ACTION_RESULT_N] still in the text is removed rather than sent.
            destText = destText.Replace(PLACEHOLDER_ACTION_RESULT_N, "");

            return destText;
        }


        public override void CreateWindowsFormsControllers()
        {
            // The null check keeps a later call from creating a second button and wiring a second
            // Click handler.
            if (btnTest == null)
            {
                btnTest = new Button();
                btnTest.Text = "Test";
                btnTest.Click += new EventHandler(btnTest_Click);

                pnl = new Panel();
                pnl.Width = 150;
                pnl.Height = 50;
                pnl.Controls.Add(btnTest);

                btnTest.Left = 7;
                btnTest.Top = 20;
            }
            base.CreateWindowsFormsControllers();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // Control values are validated first and copied into the parameters only when the
            // check passes, so the test uses the values currently entered.
            string checkMessage = CheckValuesFromControllers();
            if (checkMessage != "") MessageBox.Show(checkMessage, "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
            {
                GetValuesFromControllers();
                string smtpString = this[PARAM_MAIL_SMTP].Value;
                // The SMTP value is read as a '|' separated string of server, login flag, user,
                // password, connection type and port; empty fields stay in place. Server, user and
                // password are read through the parameter, which restores a '|' they contain.
                string[] smtpParameters = smtpString.Split(new char[1] { '|' }, StringSplitOptions.None);
                Parameter_SMTP smtp = (Parameter_SMTP)this[PARAM_MAIL_SMTP];
                // Any field count other than six stops the test before an email is built.
                if (smtpParameters.Length != 6)
                {
                    MessageBox.Show("Parametri SMTP errati", "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // Genero l'email e la invio
                    try
                    {
                        Parameter_LogLevel levelParameter = (Parameter_LogLevel)this[PARAM_LOG_LEVEL];
                        MailMessageEx message = new MailMessageEx();
                        message.From = new System.Net.Mail.MailAddress(this[PARAM_MAIL_FROM].Value);
                        message.To.Add(this[PARAM_MAIL_TO].Value);
                        // Only date and log level placeholders are filled, with Normal as the
                        // level. File-count and action-result placeholders stay as typed.
                        message.Subject = ReplacePlaceholders(this[PARAM_MAIL_SUBJECT].Value, System.DateTime.Now);
                        message.Subject = ReplacePlaceholders(message.Subject, ELogLevel_Level.Normal);
                        message.Body = ReplacePlaceholders(this[PARAM_MAIL_MESSAGE].Value, System.DateTime.Now);
                        message.Body = ReplacePlaceholders(message.Body, ELogLevel_Level.Normal);
                        message.Body = message.Body.Replace(Environment.NewLine, "<br/>");   // Per gestire a capo nel messaggio testuale
                        // The header repeats the subject as entered, before placeholder
                        // replacement, along with the chosen level and detail.
                        message.Body = "<b>Secure Backup - Test parametri SMTP</b><br/><br/>Oggetto:<b>" + this[PARAM_MAIL_SUBJECT].Value + "</b><br/>Livello:<b>" + Log.ToString(levelParameter.Value_Level) + "</b><br/>Dettaglio:<b>" + Log.ToString(levelParameter.Value_Detail) + "</b><br/><br/>"+message.Body;
                        message.IsBodyHtml = true;
                        message.SetPlainText();
                        message.SetMessageID();
                        

                        // Preparazione del Mail Sender
                        MailSender mailSDK = new MailSender();
                        mailSDK.SmtpServerName = smtp.Value_Server;
                        // The login flag, connection type and port come from the raw split fields,
                        // while server, user and password are read through the parameter's
                        // properties.
                        if (smtpParameters[1] != "0")
                        {
                            mailSDK.SmtpUser = smtp.Value_User;
                            mailSDK.SmtpPassword = smtp.Value_Password;
                        }
                        int connType=0;
                        // An unparsable connection type leaves 0, which is cast to the enum. A
                        // value other than Normal or SSL throws and ends up in the catch below as
                        // an error box.
                        int.TryParse(smtpParameters[4], out connType);
                        switch ((ESMPT_ConnectionType)connType)
                        {
                            case ESMPT_ConnectionType.Normal:
                                mailSDK.EnableSSL = false;
                                break;
                            case ESMPT_ConnectionType.SSL:
                                mailSDK.EnableSSL = true;
                                break;
                            default:
                                throw new Exception(((ESMPT_ConnectionType)connType) + " unmanaged");
                        }
                        int port = 0;
                        int.TryParse(smtpParameters[5], out port);
                        // A missing, unparsable or zero port falls back to 25.
                        if (port == 0) port = 25;
                        mailSDK.Port = port;
                        mailSDK.MailMessage = message;

                        // Send the email
                        bool mailOk= mailSDK.SendMail(false);
                        if(mailOk)
                        {
                            MessageBox.Show("Test completato con successo", "Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show("Test fallito: "+mailSDK.LastError, "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions, such as a FormatException from MailAddress on a malformed
                        // address, are shown in a message box instead of escaping the click
                        // handler.
                        MessageBox.Show("Errore interno:" + ex.ToString(), "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        public override void PlaceWindowsFormControllers(Control parentContainer)
        {
            // Passes true for clearContainer and uses the same container for both roles in the
            // three-argument overload.
            PlaceWindowsFormControllers(parentContainer, true);
        }

        public override void PlaceWindowsFormControllers(Control parentContainer, bool clearContainer)
        {
            PlaceWindowsFormControllers(parentContainer, parentContainer, clearContainer);
        }

        public override void PlaceWindowsFormControllers(Control parentContainer, Control classesContainer, bool clearContainers)
        {
            base.PlaceWindowsFormControllers(parentContainer, classesContainer, clearContainers);
            // The Test panel is added after the base controls, into the parent container. It
            // exists only once CreateWindowsFormsControllers has run.
            parentContainer.Controls.Add(pnl);
        }

        #endregion
    }
}
