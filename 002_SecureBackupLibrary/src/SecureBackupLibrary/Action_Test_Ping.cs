/*
 * Pings a host as a task action and logs the result at a level that depends on whether a
 * configured condition holds. The constructor declares host, threshold, check mode, log level and
 * jump-count parameters, and hooks the check-mode controller so the threshold field hides when the
 * mode is 'unreachable'. Execute parses the values, sends one ping, marks a failed reply as round
 * trip -1, then decides per mode whether to use the configured level and keep the jump count or
 * fall back to Normal with no jump. ToString and SetValuesToControllers serve the configuration
 * form.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.NetworkInformation;

using Dalnevia.Net.Mail;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Action that ping a remote computer on the network
    /// </summary>
    public class Action_Test_Ping : Action__Base
    {
        public const string ACTION_TYPE = "InfoPing";
        public const string ACTION_DESCRIPTION = "Test: ping sulla rete";

        public const string PARAM_REMOTEPC = "RemotePC";        // il pc remoto da pingare
        public const string PARAM_CHECKMODE = "CheckMode";      // la modalita' di valutazione del risultato
        public const string PARAM_TIME = "RoundTripTime";       // latenza, secondo quanto impostato in PARAM_CHECKMODE determina il suo effetto
        public const string PARAM_LOGLEVEL = "LogLevel";        // il livello di log di testo da scrivere nel log
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions"; // quante azioni saltare se il risultato del test è negativo

        /// <summary>
        /// Both strings frame the jump count in the text Execute logs, as in "... - Salto le
        /// prossime 2 azioni"; the second is also the unit label of the jump parameter.
        /// </summary>
        public const string RESULT_FOR_JUMP = "Salto le prossime";
        public const string RESULT_FOR_JUMP_END = "azioni";

        /// <summary>
        /// Constructor of Action_Test_Ping object
        /// </summary>
        /// <param name="parent">Task that containing the parameter</param>
        public Action_Test_Ping(Task parent)
            : base(parent)
        {
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_REMOTEPC, "Nome o indirizzo PC remoto", "",
                true, ""));
            // Optional attributes are pipe-separated key:value entries: width 100, minimum 0, unit
            // ms, plus the break-flow entry.
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_TIME, "Latenza soglia", "",
                true, 
                Parameter.OPTIONAL_PARAM__WIDTH + ":100|" +
                Parameter.OPTIONAL_PARAM__MIN + ":0|" +
                Parameter.OPTIONAL_PARAM__UNIT + ":ms|" + 
                Parameter.OPTIONAL_PARAM__BREAKFLOW));
            // Each 'enum:value:text' entry becomes one combo item; Execute and ToString compare
            // against the value part, so unreachable, lessthan and greaterthan must match their
            // switch cases.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_CHECKMODE,
                "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", "",
                true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":300|" +
                "enum:unreachable:Se la destinazione è irragiungibile|" +
                "enum:lessthan:Se il tempo è minore della latenza soglia|" +
                "enum:greaterthan:Se il tempo è maggiore della latenza soglia"));
            // The enum values are the numeric ELogLevel_Level values, which Execute parses back
            // with int.TryParse and casts to the enum.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Genera log", "",
                true,
                "enum:" + (int)ELogLevel_Level.Normal + ":" + Log.ToString(ELogLevel_Level.Normal) + "|" +
                "enum:" + (int)ELogLevel_Level.Warning + ":" + Log.ToString(ELogLevel_Level.Warning) + "|" +
                "enum:" + (int)ELogLevel_Level.Critical + ":" + Log.ToString(ELogLevel_Level.Critical)
                ));
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_JUMPNEXTACTIONS, "Salta le prossime", "",
                true,
                Parameter.OPTIONAL_PARAM__WIDTH + ":100|" +
                Parameter.OPTIONAL_PARAM__MIN + ":0|" +
                Parameter.OPTIONAL_PARAM__UNIT + ":" + RESULT_FOR_JUMP_END));

            // Subscribes so that changing the mode in the form shows or hides the threshold
            // controller.
            this[PARAM_CHECKMODE].ControllerValueChanged += new ParameterEventHandler(PARAM_CHECKMODE_ControllerValueChanged);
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
        /// Questo evento viene chiamato per ogni action
        /// Una volta richiamata, siamo gia' all'interno di un BackgroundWorker e possiamo fare quello che vogliamo
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            Log l;

            try
            {
                DateTime startTime = DateTime.Now;

                // Parametri
                string remotePC = this[PARAM_REMOTEPC].Value;
                string checkMode = this[PARAM_CHECKMODE].Value;
                string str_RoundTripTime = this[PARAM_TIME].Value;
                int i_RoundTripTime = 0;
                // TryParse leaves 0 when the text is empty or not a number, so a missing threshold
                // or jump count behaves as 0.
                int.TryParse(str_RoundTripTime, out i_RoundTripTime);

                string str_LogLevel = this[PARAM_LOGLEVEL].Value;
                int i_LogLevel = 0;
                int.TryParse(str_LogLevel, out i_LogLevel);

                string str_JumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
                int i_JumpNextActions = 0;
                int.TryParse(str_JumpNextActions, out i_JumpNextActions);

                // Sends one echo with DontFragment and a 32-byte payload; exceptions from Send,
                // such as for a host name that cannot be resolved, reach the catch and set
                // e.Result to false.
                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();
                options.DontFragment = true;
                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                // Ping.Send's own default: a slow reply is a round trip, not an unreachable host.
                int timeout = 5000;


                // -1 marks any reply whose status is not Success, and every later test relies on
                // that marker.
                long roundtriptime = -1;
                PingReply reply;
                using (pingSender) reply = pingSender.Send(remotePC, timeout, buffer, options);
                if (reply.Status == IPStatus.Success)
                    roundtriptime = reply.RoundtripTime;
                
                // Level stays Normal unless the chosen mode's condition is met; then the
                // configured level is used and the jump count kept, otherwise a positive jump
                // count is reset to 0.
                ELogLevel_Level finalLevel = ELogLevel_Level.Normal;

                switch (checkMode)
                {
                    case "unreachable":
                        if (roundtriptime != -1)
                        {
                            if (i_JumpNextActions > 0) i_JumpNextActions = 0;
                        }
                        else
                            finalLevel = (ELogLevel_Level)i_LogLevel;
                        break;
                    case "lessthan":
                        // Met only by a real reply faster than the threshold: with threshold 100,
                        // a 40 ms reply meets it, while 150 ms or no reply does not.
                        if ((i_RoundTripTime > roundtriptime) && (roundtriptime != -1))
                            finalLevel = (ELogLevel_Level)i_LogLevel;
                        else
                            if (i_JumpNextActions > 0) i_JumpNextActions = 0;
                        break;
                    case "greaterthan":
                        // A missing reply counts as exceeding the threshold: with threshold 100,
                        // 150 ms or no reply meets it, 40 ms does not.
                        if ((i_RoundTripTime < roundtriptime) || (roundtriptime == -1))
                            finalLevel = (ELogLevel_Level)i_LogLevel;
                        else
                            if (i_JumpNextActions > 0) i_JumpNextActions = 0;
                        break;
                    default:
                        // An empty or unknown mode behaves like 'unreachable', matching the
                        // default text in ToString.
                        if (roundtriptime == -1)
                            finalLevel = (ELogLevel_Level)i_LogLevel;
                        else
                            if (i_JumpNextActions > 0) i_JumpNextActions = 0;
                        break;
                }

                l = new Log();
                l.Level = finalLevel;
                l.Detail = ELogLevel_Detail.Summary;
                // The description shows either the round trip in ms or that the host was
                // unreachable, while the level chosen above carries whether the condition held.
                if (roundtriptime == -1)
                    l.Description = "Ping " + remotePC + ": irraggiungibile";
                else
                    l.Description = "Ping " + remotePC + ": " + roundtriptime + "ms";

                // Only a positive count is appended, so after a reset or with a negative value the
                // text has no jump clause.
                if (i_JumpNextActions > 0)
                    l.Description += " - " + RESULT_FOR_JUMP + " " + i_JumpNextActions + " " + RESULT_FOR_JUMP_END;

                AddLog(l);


                // True whenever the ping completed, even for an unreachable host; only exceptions
                // give false.
                e.Result = true;
            }
            catch (Exception ex)
            {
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
            // Builds the summary from raw parameter values, e.g. "Test: ping sulla rete [Ping host
            // < 100ms --> level text, salta 2 azioni]".
            string remotePC = this[PARAM_REMOTEPC].Value;
            string checkMode = this[PARAM_CHECKMODE].Value;
            string str_RoundTripTime = this[PARAM_TIME].Value;
            string str_JumpNextActions = this[PARAM_JUMPNEXTACTIONS].Value;
            int i_JumpNextActions = 0;
            int.TryParse(str_JumpNextActions, out i_JumpNextActions);

            string s = "Ping " + remotePC;

            switch (checkMode)
            {
                case "unreachable":
                    s += " = irraggiungibile";
                    break;
                case "lessthan":
                    s += " < " + str_RoundTripTime + "ms";
                    break;
                case "greaterthan":
                    s += " > " + str_RoundTripTime + "ms";
                    break;
                default:
                    s += " = irraggiungibile";
                    break;
            }
            // log level
            string str_log = this[PARAM_LOGLEVEL].Value;
            int i_log = 0;
            int.TryParse(str_log, out i_log);
            s += " --> " + Log.ToString((ELogLevel_Level)i_log);
            // jump
            if (i_JumpNextActions > 0)
                s += ", salta " + i_JumpNextActions + " azioni";

            return "Test: ping sulla rete [" + s + "]";
        }

        /// <summary>
        /// Runs the visibility handler after the base pushes values, so a loaded 'unreachable' mode
        /// hides the threshold field without any user change.
        /// </summary>
        public override void SetValuesToControllers()
        {
            base.SetValuesToControllers();
            PARAM_CHECKMODE_ControllerValueChanged(null, null);
        }

        private void PARAM_CHECKMODE_ControllerValueChanged(object sender, ParameterEventArgs e)
        {
            // Without both controllers there is nothing to show or hide, so the handler does
            // nothing.
            if (this[PARAM_CHECKMODE].Controller == null) return;
            if (this[PARAM_TIME].Controller == null) return;
            // Reads the controller's current selection rather than the parameter's Value, so the
            // field follows the choice shown in the form.
            string checkMode = this[PARAM_CHECKMODE].Controller.GetValue();
            ((UserControl)this[PARAM_TIME].Controller).Visible = (checkMode != "unreachable");
        }
    }

}
