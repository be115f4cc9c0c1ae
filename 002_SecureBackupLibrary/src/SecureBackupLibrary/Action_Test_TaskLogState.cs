/*
 * Implements a task action that scans the parent task's log list for the worst level among summary
 * entries. It compares that level with the configured LogLevel parameter and records the outcome
 * as a new summary log. On an exact match, the log description carries the configured number of
 * following actions to jump. Otherwise that count is forced to zero. The action itself only writes
 * this log and sets the worker result; it moves to no other action.
 */
using System;
using System.ComponentModel;
using Dalnevia;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    public class Action_Test_TaskLogState : Action__Base
    {
        #region === PROPERTIES ===

        public const string ACTION_TYPE = "TestTaskLogState";
        public const string ACTION_DESCRIPTION = "Test: stato dei log del task";
        public const string PARAM_LOGLEVEL = "LogLevel";
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions";
        /// <summary>
        /// The description Execute appends when a jump applies reads "Salto le prossime N azioni",
        /// with the count between these two texts, so they must change together with that literal.
        /// </summary>
        public const string RESULT_FOR_JUMP = "Salto le prossime";
        public const string RESULT_FOR_JUMP_END = "azioni";

        #endregion

        #region === CONSTRUCTORS ===

        public Action_Test_TaskLogState(Task parent) : base(parent)
        {
            // The option string is pipe-separated "enum:<numeric value>:<label>" entries for
            // Normal, Warning and Critical, so the stored Value is the enum's integer as text.
            Parameters.Add( 
                new Parameter(this, EParameterType.Enum, Action_Test_TaskLogState.PARAM_LOGLEVEL, "Se lo stato del task è", "", true,
                    "enum:" + (int)ELogLevel_Level.Normal + ":" + Log.ToString(ELogLevel_Level.Normal) +
                    "|enum:" + (int)ELogLevel_Level.Warning + ":" + Log.ToString(ELogLevel_Level.Warning) +
                    "|enum:" + (int)ELogLevel_Level.Critical + ":" + Log.ToString(ELogLevel_Level.Critical) ) );
            // Optional attributes use the "key:value|" form: a 100-pixel width, a minimum of 0 and
            // the unit label "azioni".
            Parameters.Add( 
                new Parameter(this, EParameterType.Numeric, Action_Test_TaskLogState.PARAM_JUMPNEXTACTIONS, "Salta le prossime", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":100|" + Parameter.OPTIONAL_PARAM__MIN + ":0|" + Parameter.OPTIONAL_PARAM__UNIT + ":azioni") );
        }

        #endregion

        #region === METHODS ===

        public override string GetActionDescription() { return ACTION_DESCRIPTION; }
        public override string GetActionType() { return ACTION_TYPE; }
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            Log l;
            try
            {
                DateTime start = DateTime.Now;
                string lastFile = "";

                //*** Get parameters
                string sTestTaskState = this[Action_Test_TaskLogState.PARAM_LOGLEVEL].Value;
                int iTestTaskState = 0;
                // A missing or non-numeric value leaves zero, which the comparison below then
                // treats as (ELogLevel_Level)0.
                int.TryParse(sTestTaskState, out iTestTaskState);
                string sJumpNextAction = this[Action_Test_TaskLogState.PARAM_JUMPNEXTACTIONS].Value;
                int iJumpNextAction = 0;
                int.TryParse(sJumpNextAction, out iJumpNextAction);

                //*** Get actual Log state
                DynamicArray<Log> logs = this.Parent.LogList;
                int logsCount = logs.Count;
                ELogLevel_Level actualState = ELogLevel_Level.Normal;
                // Only Summary entries count, and the state rises to the largest level by the
                // enum's numeric order; an empty log list leaves Normal.
                for (int i = 0; i < logsCount; i++)
                {
                    Log log = logs[i];
                    if (log.Level >= actualState && log.Detail == ELogLevel_Detail.Summary)
                    {
                        actualState = log.Level;
                    }
                }

                //*** Test if next actions has to been jumped
                if (actualState != (ELogLevel_Level)iTestTaskState){
                    // The match must be exact, not "at least": with Warning configured and a
                    // Critical summary found, the jump count becomes 0.
                    iJumpNextAction = 0;
                }

                //*** Add Log
                l = new Log();
                // The new entry records the detected level as a Summary, so it never raises the
                // maximum a later scan of the same levels would find.
                l.Level = actualState;
                l.Detail = ELogLevel_Detail.Summary;
                l.Description = "Stato rilevato: " + Log.ToString(actualState);
                if (iJumpNextAction > 0)
                {
                    l.Description += " - Salto le prossime " + iJumpNextAction + " azioni";
                }
                // The result is true whenever the scan completed, whether or not a jump was
                // requested; false is kept for the error paths below.
                AddLog(l);

                //*** Report success
                e.Result = true;
            }
            catch (Exception exc)
            {
                // Any exception becomes a Critical summary log holding this action's ToString text
                // and the full exception text, and the worker result becomes false.
                l = new Log();
                l.Description = ToString() + " - Errore interno:" + exc.ToString();
                l.Level = ELogLevel_Level.Critical;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);
                e.Result = false;
            }
            catch
            {
                // A parameterless catch also receives thrown objects that do not derive from
                // System.Exception, which the typed clause above cannot take.
                l = new Log();
                l.Description = ToString() + " - Errore grave sconosciuto";
                l.Level = ELogLevel_Level.Critical;
                l.Detail = ELogLevel_Detail.Summary;
                AddLog(l);
                e.Result = false;
            }
        }

        public override string ToString()
        {
            // The text shows the configured level and jump count as parsed, for example "[<level>
            // --> salta 2 azioni]", even when the level condition would not hold at run time.
            string s = "Test: stato dei log del task [";
            string sResult = this[Action_Test_TaskLogState.PARAM_LOGLEVEL].Value;
            int iResult = 0;
            int.TryParse(sResult, out iResult);
            s += Log.ToString((ELogLevel_Level)iResult);
            string sJumpNextAction = this[Action_Test_TaskLogState.PARAM_JUMPNEXTACTIONS].Value;
            int iJumpNextAction = 0;
            int.TryParse(sJumpNextAction, out iJumpNextAction);
            s += " --> salta " + iJumpNextAction + " azioni";
            s += "]";
            return s;
        }

        #endregion
    }
}
