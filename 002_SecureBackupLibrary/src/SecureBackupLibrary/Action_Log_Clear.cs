/*
 * Defines a task action that empties the log list of its parent task and reports success or
 * failure through the worker's DoWork result.
 */
using System;
using System.ComponentModel;

namespace SecureBackupLibrary
{
  public class Action_Log_Clear : Action__Base
  {
    public const string ACTION_TYPE = "LogClear";
    public const string ACTION_DESCRIPTION = "Log: elimina i log precedenti";

    public Action_Log_Clear(Task parent)
      : base(parent)
    {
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
        DateTime timeStart = System.DateTime.Now;

        // Removes every entry in the parent task's LogList; entries added after this point are
        // kept.
        this.Parent.LogList.Clear();

        log = new Log();
        log.Level = ELogLevel_Level.Normal;
        log.Description = "Log cancellati";
        // The success message is stored only in the last-result parameter; no log entry is added
        // after the clear.
        this[PARAM_LAST_RESULT].Value = log.ToString();

        e.Result = true;
      }
      catch (Exception ex)
      {
        // Any failure becomes a critical summary entry, and the DoWork result is false.
        log = new Log();
        log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
        log.Level = ELogLevel_Level.Critical;
        log.Detail = ELogLevel_Detail.Summary;
        this.AddLog(log);

        e.Result = false;
      }
      catch
      {
        log = new Log();
        log.Description = this.ToString() + " - Errore grave sconosciuto";
        log.Level = ELogLevel_Level.Critical;
        log.Detail = ELogLevel_Detail.Summary;
        this.AddLog(log);

        e.Result = false;
      }
    }

    public override string ToString()
    {
      return ACTION_DESCRIPTION;
    }
  }
}
