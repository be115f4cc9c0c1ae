/*
 * Kills every running process whose name matches a configured name and, optionally, that started
 * before a configurable age limit. Execute scans Process.GetProcesses once and matches each entry
 * by ProcessName or by main module file name. When the MinAge parameter is in use, it also filters
 * matches by start time, then kills them and counts the successes. Errors for a single process are
 * swallowed or logged, so one inaccessible process does not stop the scan, and a summary entry
 * reports the counts.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SecureBackupLibrary
{
  public class Action_System_KillProcess : Action__Base
  {
    public const string ACTION_TYPE = "SystemKillProcess";
    public const string ACTION_DESCRIPTION = "Sistema: uccidi processo";

    public const string PARAM_PROCESS_NAME = "ProcessName";
    public const string PARAM_MINAGE = "MinAge";

    public Action_System_KillProcess(Task parent)
      : base(parent)
    {
      this.Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_PROCESS_NAME, "Nome del processo (es: 'service1.exe' o 'service1')", "", true, ""));
      // MinAge is a Parameter_Age; its reference setting decides whether start time is checked at
      // all.
      this.Parameters.Add(new Parameter_Age(this, EParameterType.Age, PARAM_MINAGE, "Processi più vecchi di", "-1|0", true, ""));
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

        string processName = this[PARAM_PROCESS_NAME].Value;
        Parameter_Age minAge = (Parameter_Age)this[PARAM_MINAGE];


        // processi:
        int countSearched = 0;
        int countKilled = 0;
        int countYoung = 0;
        try
        {
          Process[] arrayOfProcesses = Process.GetProcesses();
          if (arrayOfProcesses != null)
          {
            for (int index = 0; index < arrayOfProcesses.Length; index++)
            {
              Process processInArray = arrayOfProcesses[index];

              // Id 0 is skipped before any name or module lookup.
              if (processInArray.Id == 0) continue;

              // a prese se il nome include '.exe' o meno..
              bool isProcessFoundByName = false;
              try
              {
                // ProcessName has no extension, so this matches a search for service1. Reading it
                // can throw for some processes, and that just leaves the match false.
                isProcessFoundByName = (processInArray.ProcessName == processName);
              }
              catch { }
              if (!isProcessFoundByName)
              {
                try
                {
                  // ModuleName includes the extension, so service1.exe matches here. Reading
                  // another process's main module can throw, for example when access is denied,
                  // and that is ignored.
                  isProcessFoundByName = (processInArray.MainModule.ModuleName == processName);
                }
                catch { }
              }

              // il processo si chiama come nel nome cercato?
              if (isProcessFoundByName)
              {
                // cerco anche la DATA del processo e la confronto:
                if (minAge.Value_Reference == EAge_TimeReference.DontUse)
                {
                  isProcessFoundByName = true;

                  log = new Log();
                  log.Detail = ELogLevel_Detail.Detail;
                  log.Level = ELogLevel_Level.Normal;
                  log.Description = "Individuato processo: " + processName;
                  this.AddLog(log);
                }
                else
                {
                  // If the limit or the start time cannot be read, the process is treated as no
                  // match and is not counted as young either.
                  try
                  {
                    // The limit is the reference instant shifted by the configured age; a process
                    // qualifies only when it started strictly before that limit.
                    DateTime referenceDate = Age.GetDateReference(minAge.Value_Reference);
                    referenceDate = minAge.Value_Age.AddTimeSpan(referenceDate, true);
                    
                    DateTime dateProcess = processInArray.StartTime;
                    isProcessFoundByName = dateProcess < referenceDate;
                    
                    // Matches that started at or after the limit are counted as young and left
                    // running.
                    if (isProcessFoundByName)
                    {
                      log = new Log();
                      log.Detail = ELogLevel_Detail.Detail;
                      log.Level = ELogLevel_Level.Normal;
                      log.Description = "Individuato processo: " + processName + " (started:" + dateProcess.ToString("s") + " limit:" + referenceDate.ToString("s") + ")";
                      this.AddLog(log);
                    }
                    else countYoung++;
                  }
                  catch { isProcessFoundByName = false; }
                }
              }


              // il nome e la data del processo corrispondono..
              if (isProcessFoundByName)
              {
                // countSearched counts every qualifying process, while countKilled counts only
                // those where Kill did not throw.
                countSearched++;

                try
                {
                  processInArray.Kill();
                  countKilled++;

                  log = new Log();
                  log.Detail = ELogLevel_Detail.Detail;
                  log.Level = ELogLevel_Level.Normal;
                  // The message names the searched value, not the process's own name or Id.
                  log.Description = "Ucciso processo: " + processName;
                  this.AddLog(log);
                }
                catch (Exception ex)
                {
                  log = new Log();
                  log.Detail = ELogLevel_Detail.Detail;
                  log.Level = ELogLevel_Level.Critical;
                  log.Description = "Errore su uccisione processo: " + processName + " " + ex.ToString();
                  this.AddLog(log);
                }
              }
            }
            // releases the handles opened to read names, modules and start times
            foreach (Process processInArray in arrayOfProcesses) processInArray.Dispose();
          }
        }
        catch (Exception ex)
        {
          // Errors outside the per-process handlers, such as GetProcesses failing, end the scan
          // with a warning but still reach the summary below.
          log = new Log();
          log.Detail = ELogLevel_Detail.Detail;
          log.Level = ELogLevel_Level.Warning;
          log.Description = "Errore generale: " + processName + " " + ex.ToString();
          this.AddLog(log);
        }

        log = new Log();
        log.Detail = ELogLevel_Detail.Summary;
        // The summary is critical whenever at least one matched process could not be killed, for
        // example 3 found and 2 killed.
        if (countKilled != countSearched) log.Level = ELogLevel_Level.Critical; else log.Level = ELogLevel_Level.Normal;
        log.Description = "Uccisione processo '"+processName+"' (individuati:"+countSearched+" uccisi:"+countKilled+" giovani:"+countYoung+")";
        this.AddLog(log);

        // The action reports true even when kills failed; only the outer handlers set false.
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
      string processName = this[PARAM_PROCESS_NAME].Value;

      return ACTION_DESCRIPTION + " ['" + processName + "']";
    }
  }
}
