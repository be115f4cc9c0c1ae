/*
 * Defines a task action that holds free-form notes in its single text parameter and does no real
 * work when run. Execute only adds one Normal, Summary log naming the action type and sets
 * DoWorkEventArgs.Result to true. Its string form shows a short, one-line preview of the note.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    public class Action_Annotation : Action__Base
    {
        #region Costanti

        /// <summary>
        /// Identificativo del tipo di azione
        /// </summary>
        public const string ACTION_TYPE = "Annotation";

        /// <summary>
        /// Descrizione dell'azione
        /// </summary>
        public const string ACTION_DESCRIPTION = "Annotazioni";

        /// <summary>
        /// Key under which the note is stored. ToString reads it back through the indexer with this
        /// key.
        /// </summary>
        public const string PARAM_TEXT = "Text";

        #endregion  

        #region Dati

        #endregion      

        #region Metodi di contruzione

        public Action_Annotation(Task parent)
            : base(parent)
        {
            // The option string joins pipe-separated key:value entries, here asking for a 600 by
            // 150 multiline editor. The note defaults to an empty string.
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_TEXT, "Annotazioni libere","", true,
                Parameter.OPTIONAL_PARAM__WIDTH+":600|" +
                Parameter.OPTIONAL_PARAM__HEIGHT + ":150|" + 
                Parameter.OPTIONAL_PARAM__MULTILINE));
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
            // If building or adding the log throws, a Critical log naming the action is added and
            // Result is set to false. The untyped catch handles throws that are not derived from
            // Exception.
            try
            {
                //
                //Log
                //
                Log log = new Log();
                log.Level = ELogLevel_Level.Normal;
                log.Detail = ELogLevel_Detail.Summary;
                log.Description = ACTION_TYPE;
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
                log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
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
                log.Description = this.ToString() + " - Errore grave sconosciuto";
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
            string text = this[PARAM_TEXT].Value;
            // Newlines are flattened so the preview stays on one line. Example: a 60-character
            // note becomes its first 50 characters plus "...", 53 characters in all, and is
            // wrapped as Annotazioni ["..."].
            text = text.Replace(Environment.NewLine, " ");
            if (text.Length > 50) text = text.Substring(0, 50) + "...";
            return "Annotazioni [\"" + text + "\"]";
        }

        #endregion

    }
}
