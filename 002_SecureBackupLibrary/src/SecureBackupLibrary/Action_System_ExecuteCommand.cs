/*
 * Runs a configured shell command as a task action, optionally switching to a working folder
 * first, and logs the timing and, in one mode, the command's output. The constructor declares
 * three parameters: the command text, a wait mode and a folder. Execute reads them at run time,
 * builds a list of command lines and passes it to CommandLine.Execute with the matching wait mode.
 * Failures are caught, logged as critical and reported as a false DoWork result.
 */
using System;
using Dalnevia.Shell;
using System.ComponentModel;

namespace SecureBackupLibrary
{
  public class Action_System_ExecuteCommand : Action__Base
  {
    public const string ACTION_TYPE = "SystemExecuteCommand";
    public const string ACTION_DESCRIPTION = "Sistema: esegui un comando";

    public const string PARAM_EXE = "Command";
    public const string PARAM_MODE = "Wait";
    public const string PARAM_PATH = "Path";

    public Action_System_ExecuteCommand(Task parent)
      : base(parent)
    {
      this.Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_EXE, "Comando da eseguire (shell, exe, bat, ..)", "", true, ""));
      // Mode is stored as a string: -1 runs without waiting, 0 (the default) waits, and 1 waits
      // and logs the returned output.
      this.Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_MODE, "Modalita di esecuzione", "0", true, Parameter.OPTIONAL_PARAM__BREAKFLOW + "|" + Parameter.OPTIONAL_PARAM__WIDTH + ":300|enum:-1:Non attendere il completamento|enum:0:Attendi il completamento|enum:1:Attendi il completamento + log del risultato"));
      this.Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH, "Cartella di esecuzione", "", true, ""));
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

        BackgroundWorker worker = (BackgroundWorker)sender;

        Parameter parameterResult = this[PARAM_LAST_RESULT];

        string mode = this[PARAM_MODE].Value;
        
        string exe = this[PARAM_EXE].Value;
        string path = this[PARAM_PATH].Value;

        string[] command;
        // Only absolute drive paths are used. For D:\Backup the lines become D:, then cd
        // D:\Backup, then the command, so the drive switch comes before cd. An empty, relative or
        // UNC path runs the command alone with no folder change.
        if(path != "" && path.Contains(":\\"))
        {
          command = new string[] { path.Substring(0,2), "cd " + path, exe }; 
        }
        else
        {
          command = new string[] { exe }; 
        }

        switch (mode)
        {
          case "0":
            CommandLine.Execute(command, CommandLine.ExecuteMode.Wait);
            break;
          case "1":
            string result = CommandLine.Execute(command, CommandLine.ExecuteMode.WaitAndReturnResults);
            log = new Log();
            log.Detail = ELogLevel_Detail.Detail;
            log.Level = ELogLevel_Level.Normal;
            log.Description = "Risultato: " + result;
            this.AddLog(log);

            break;
          case "-1":
            CommandLine.Execute(command, CommandLine.ExecuteMode.NoWait);
            break;
          // Any unknown mode value falls back to waiting, as for 0.
          default:
            CommandLine.Execute(command, CommandLine.ExecuteMode.Wait);
            break;
        }


        log = new Log();
        log.Detail = ELogLevel_Detail.Detail;
        log.Level = ELogLevel_Level.Normal;
        // Timed from before the switch, so the figure includes however long CommandLine.Execute
        // blocked.
        log.Description = "Tempo di esecuzione: " + DateTime.Now.Subtract(timeStart).TotalMilliseconds + "ms";
        this.AddLog(log);

        log = new Log();
        log.Detail = ELogLevel_Detail.Summary;
        log.Level = ELogLevel_Level.Normal;
        log.Description = "Comando '" + exe + "' eseguito";
        this.AddLog(log);

        e.Result = true;
      }
      catch (Exception ex)
      {
        log = new Log();
        log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
        log.Level = ELogLevel_Level.Critical;
        log.Detail = ELogLevel_Detail.Summary;
        this.AddLog(log);

        e.Result = false;
      }
      catch
      {
        // A bare catch after catch (Exception) only receives thrown objects that do not derive
        // from System.Exception.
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
      string exe = this[PARAM_EXE].Value;
      // Long commands are cut to their last 30 characters with a leading .., so a 45-character
      // command shows .. followed by characters 16 to 45.
      if (exe.Length > 30) exe = ".." + exe.Substring(exe.Length - 30);
      string mode = this[PARAM_MODE].Value;
      switch (mode)
      {
        case "0":
          return ACTION_DESCRIPTION + " ['" + exe + "' + Attesa]";
        case "-1":
          return ACTION_DESCRIPTION + " ['" + exe + "']";
        case "1":
          return ACTION_DESCRIPTION + " ['" + exe + "' + Attesa + Log]";
        default:
          return ACTION_DESCRIPTION + " ['" + exe + "' + Attesa]";
      }
    }
  }
}
