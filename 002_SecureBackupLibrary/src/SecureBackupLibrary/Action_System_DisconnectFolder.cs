/*
 * Defines a task action that disconnects a network drive. Execute reads the single Unit parameter
 * and reduces it to one drive letter, then runs NET USE with /DELETE through the shell helper. It
 * records the command output and a summary as two log entries. The outcome goes back to the caller
 * through DoWorkEventArgs.Result: true once the command returned, false when an exception was
 * caught.
 */
using System;
using System.IO.Compression;
using System.ComponentModel;


namespace SecureBackupLibrary
{
    public class Action_System_DisconnectFolder : Action__Base
    {
        public const string ACTION_TYPE = "SystemDisconnectFolder";
        public const string ACTION_DESCRIPTION = "Sistema: disconnetti cartella di rete";
        public const string PARAM_UNIT = "Unit";

        public Action_System_DisconnectFolder(Task parent)
            : base(parent)
        {
            // Registers the only parameter of this action; Execute and ToString read it back by
            // name through the indexer with PARAM_UNIT.
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_UNIT, "Lettera unit\u00E0", "", true, ""));
        }

        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }

        public override string GetActionType()
        {
            return ACTION_TYPE;
        }

        public override void Execute(object sender, DoWorkEventArgs e)
        {
            Log log;
            try
            {
                DateTime start = DateTime.Now;

                // Normalization example: " z: " loses the colon and spaces to give "z"; "Z:\share"
                // keeps only "Z"; "1" fails the letter check and becomes empty, so the command is
                // built as "NET USE : /DELETE".
                string sourceUnit = this[PARAM_UNIT].Value.Replace(":", "").Trim();
                if (sourceUnit.Length > 0)
                    sourceUnit = sourceUnit.Substring(0, 1);
                if (sourceUnit.Length > 0 && !char.IsLetter(sourceUnit[0]))
                    sourceUnit = "";
                string cmdLine = "NET USE";
                cmdLine += " " + sourceUnit + ":";
                cmdLine += " /DELETE";

                // The raw output is logged at Detail level and a fixed summary follows; Result is
                // true even when that output reports a failure, since only an exception sets
                // false.
                string ret = Dalnevia.Shell.CommandLine.Execute(cmdLine, Dalnevia.Shell.CommandLine.ExecuteMode.WaitAndReturnResults);

                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                log.Description = ret;
                AddLog(log);

                log = new Log();
                log.Detail = ELogLevel_Detail.Summary;
                log.Level = ELogLevel_Level.Normal;
                
                log.Description = "Tentativo di disconnessione di '" + sourceUnit + ":' eseguito.";
                AddLog(log);

                e.Result = true;
            }
            catch (Exception ex)
            {
                log = new Log();
                log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
            catch
            {
                log = new Log();
                log.Description = this.ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);
                e.Result = false;
            }
        }

        public override string ToString()
        {
            // Same trimming as Execute but without the letter check, so a non-letter such as '1'
            // still appears in the description.
            string sourceUnit = this[PARAM_UNIT].Value.Replace(":", "").Trim();
            if (sourceUnit.Length > 0)
                sourceUnit = sourceUnit.Substring(0, 1);

            return "Sistema: disconnetti cartella di rete ['" + sourceUnit + ":']";
        }
    }
}
