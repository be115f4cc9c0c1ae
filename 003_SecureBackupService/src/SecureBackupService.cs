namespace SecureBackupService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using Dalnevia.Collections.Generic;
    using SecureBackupLibrary;

    class Program : ServiceBase
    {
        #region Member
        //const
        public const string SERVICE_NAME = "SecureBackupService";

        private const string CONFIG_FILENAME = "settings.xml";
        int IDEVENTO_RELOAD_SETTINGS = 3;
        int IDEVENTO_START_TASK = 4;
        int IDEVENTO_END_TASK = 5;
        int IDEVENTO_RECYCLE_TASK = 6;
        int IDEVENTO_ERRORE = 7;
        int TIMER_PERIOD = 10000;

        //member
        private Timer timer;
        private string STARTUP_PATH = "";
        private string CONFIG_FULL_FILENAME = "";
        private string EXE_FULL_FILENAME = "";

        private DateTime lastConfigWrite = DateTime.MinValue;    // lasttime in laod" del file di configurazione
        private TaskSet taskSet = null;

        private DynamicArray<Task> runningTasks = new DynamicArray<Task>();  // lista dei task avviati e correntemente in esecuzione
        private DateTime lastTmrCheck = DateTime.MinValue;
        #endregion
        #region Main
        static void Main(string[] args)
        {
            ServiceBase.Run(new Program());
            // This line runs only after ServiceBase.Run returns when the service stops. It writes
            // to the current directory, which the constructor set to STARTUP_PATH.
            File.WriteAllText("securebackup.chiusura.txt", "Chiusura servizio alle " + DateTime.Now.ToString());
        }
        public Program()
        {
            this.ServiceName = SERVICE_NAME;
            this.AutoLog = true;
            this.CanPauseAndContinue = false;

            // CodeBase is a URI: its LocalPath is the service's own file, such as "C:\dir\x.exe".
            STARTUP_PATH = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            if (!STARTUP_PATH.EndsWith(""+System.IO.Path.DirectorySeparatorChar)) STARTUP_PATH += System.IO.Path.DirectorySeparatorChar;
            CONFIG_FULL_FILENAME = STARTUP_PATH + CONFIG_FILENAME;
            // Imposta la directory di lavoro, che in questa fase per un SERVIZIO è Windows...
            Environment.CurrentDirectory = STARTUP_PATH;
            // Scrittura del log di avvio del servizio
            try
            {
                // A failure to set the source or write the entry must not prevent the service from
                // being constructed, so errors are swallowed.
                this.EventLog.Source = "Dalnevia Secure Backup";
                this.EventLog.WriteEntry("Directory di avvio: " + STARTUP_PATH);
            }
            catch
            {
            }
        }
        #endregion
        #region Timer
        protected override void OnStart(string[] args)
        {
            base.OnStart(args);
            timer = new Timer(new TimerCallback(timer_TimerCallback));
            // The first tick comes after one TIMER_PERIOD, 10 seconds, and then repeats every 10
            // seconds.
            timer.Change(TIMER_PERIOD, TIMER_PERIOD);
        }
        //--------------------------------------------------------------------------------------------
        protected override void OnStop()
        {
            base.OnStop();
        }
        //--------------------------------------------------------------------------------------------
        private void UpdateSettingsFile()
        {
	        try
	        {
        		if (taskSet != null)
        		{
        			// The settings are saved only if the file on disk still has the timestamp
        			// recorded at load. An external edit made since then is kept rather than
        			// overwritten, and the next timer_Fire reloads it.
        			if (lastConfigWrite == File.GetLastWriteTime(CONFIG_FULL_FILENAME))
        			{
						taskSet.SaveSettings(CONFIG_FULL_FILENAME);
						// The timestamp is re-read after saving so the service's own write is not
						// mistaken for an external change and does not trigger a reload.
						lastConfigWrite = File.GetLastWriteTime(CONFIG_FULL_FILENAME);
        			}
				}
			}
			catch (Exception ex)
			{
				try
				{
					this.EventLog.WriteEntry("Eccezione UpdateSettingsFile(): " + ex.ToString(), EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
			}
        }
        // abortisce i task in esecuzione che hanno la stessa descrizione del task t. Ritorna false se un task non è
        // stato abortito entro il tempo di attesa
        //--------------------------------------------------------------------------------------------
        private bool RunningTasks_AbortAllSimilarTasks(Task t)
        {
	        try
	        {
		        // cicla tutti i task in esecuzione
				for (int i = 0; i < runningTasks.Count; i++)
				{
					// verifica se è uguale
					if (runningTasks[i]["Description"].Value == t["Description"].Value)
					{
						// verifica se è in esecuzione
						if (runningTasks[i].ExecuteInProgress())
						{
							// crea un nuovo log 
							SecureBackupLibrary.Log log = new SecureBackupLibrary.Log();
							log.Detail = SecureBackupLibrary.ELogLevel_Detail.Detail;
							log.Level = SecureBackupLibrary.ELogLevel_Level.Warning;
							log.Description = "Il task in corso '" + t["Description"].Value + "' è stato abortito per far eseguire la successiva pianificazione.";
							
							// richiede l'abort (la funzione ritorna senza attendere che l'operazione sia terminata
							runningTasks[i].ExecuteAbort(log);
							// attende che termini senza inserire il task corrente in lista, altrimenti si potrebbero avere due task
							// contemporaneamente in esecuzione
							const int MAX_WAIT_CYCLE = 30;
							// The old task gets up to 30 one-second checks to stop after the abort
							// request. The break leaves as soon as it is no longer in progress.
							for (int k = 0; k < MAX_WAIT_CYCLE; k++)
							{
								if (runningTasks[i].ExecuteInProgress())
									System.Threading.Thread.Sleep(1000);	// attesa di 1 secondo
								else
								{
									try
									{
										this.EventLog.WriteEntry("Task vecchio abortito (" + t["Description"].Value + " [" + i + "])", EventLogEntryType.Warning, IDEVENTO_START_TASK);
									}
									catch { }
									break;
								}
							}
							// se dopo l'attesa il task è ancora in esecuzione, visualizza una notifica di errore ed interrompe. Deve essere la prossima
							// volta che la funzione trova altri task, eventualmente eseguirà un'altro abort
							if (runningTasks[i].ExecuteInProgress())
							{
								// crea un nuovo log 
								log = new SecureBackupLibrary.Log();
								log.Detail = SecureBackupLibrary.ELogLevel_Detail.Detail;
								log.Level = SecureBackupLibrary.ELogLevel_Level.Critical;
								log.Description = "Non è stato possibile abortire il task '" + t["Description"].Value + "'";
								// inserisce il task in stato di abort nella lista da inserire nel log
								runningTasks[i].LogList.Add(log);
								// ritorna false entro MAX_WAIT_CYCLE secondi, verifica di nuovo nel prossimo ciclo se il task è terminato, altrimenti continua ad attendere
								try
								{
									this.EventLog.WriteEntry("Impossibile abortire il task '" + t["Description"].Value + "' [" + i + "]" , EventLogEntryType.Error, IDEVENTO_START_TASK);
								}
								catch { }
								// The method returns on the first task that cannot be aborted, so
								// later entries are not examined. The new task is not started this
								// minute.
								return false;
							}
						}
					}
				}
				// ritorna true se nessun task uguale è rimasto in esecuzione
				return true;
			}
			catch (Exception ex)
			{
				try
				{
					this.EventLog.WriteEntry("Eccezione RunningTasks_AbortAllSimilarTasks(): " + ex.ToString(), EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
				// If an exception occurs, the new task is not started. False means the same as "a
				// similar task is still running".
				return false;
			}
        }
        //--------------------------------------------------------------------------------------------
        private bool RunningTasks_TestIfRunnable(Task t, out Task alreadyRunningTask)
        {
        	alreadyRunningTask = null;
			try
			{
				// cicla tutti i task in esecuzione
				for (int i = 0; i < runningTasks.Count; i++)
				{
					// verifica se è uguale
					if (runningTasks[i]["Description"].Value == t["Description"].Value)
					{
						// verifica se è termianto
						if (runningTasks[i].ExecuteInProgress())
						{
							// The first matching task still in progress is returned. The caller
							// writes its warning into that task's log list.
							alreadyRunningTask = runningTasks[i];
							// se non è terminato ritorna false per segnalare che i task non è nuovo
							return false;
						}
					}
				}
				// ritorna true se non trova altri task uguali in esecuzione
				return true;
			}
			catch (Exception ex)
			{
				try
				{
					this.EventLog.WriteEntry("Eccezione RunningTasks_TestIfRunnable(): " + ex.ToString(), EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
				// On an exception, the task is treated as not runnable, so nothing is started and
				// alreadyRunningTask stays null.
				return false;
			}
        }
        //--------------------------------------------------------------------------------------------
        protected void RunningTasks_AddAndRunTask(Task t)
        {
			try
			{
				// rimuove gli altri task con la stessa descrizione La operazione va effettuata prima di Execute per evitare che il task viene intercettato
				// come doppione
				int idx = 0;
				// The same Task object from taskSet is reused across schedules, so a finished run
				// can still be in the list. In that case it is re-executed in place instead of
				// being added twice.
				if (runningTasks.Contains(t))
				{
					idx = runningTasks.IndexOf(t);
					try
					{
						this.EventLog.WriteEntry("Avviato task '" + t["Description"].Value + "' [" + idx + " =]", EventLogEntryType.Information, IDEVENTO_RECYCLE_TASK);
					}
					catch { }
				}
				else
				{
				    // aggiunge il task alla lista prima di Execute per evitare che io stesso sia intercettato come doppione
					runningTasks.Add(t);
				    // The index is shown in the event log only; removals shift positions, so it is
				    // not a stable identifier.
				    idx = runningTasks.Count - 1;
					
				    try
					{
					    this.EventLog.WriteEntry("Avviato task '" + t["Description"].Value + "' [" + idx + " +]", EventLogEntryType.Information, IDEVENTO_START_TASK);
					}
					catch {}
				}
			    // lancia l'esecuzione
				t.Execute();
			    // salva lo stato del thread nel file relativo al task
				t.UpdateInfoToFile();
			}
			catch (Exception ex)
			{
				try
				{
					this.EventLog.WriteEntry("Eccezione RunningTasks_AddAndRunTask(): " + ex.ToString(), EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
			}
        }
        //--------------------------------------------------------------------------------------------
        protected void RunningTasks_RemoveFinishedTasks()
        {
	        try
	        {
		        // cicla ogni task in esecuzione
				for (int i = runningTasks.Count - 1; i >= 0; i--)
				{
					// salva lo stato del thread nel file relativo al task
					runningTasks[i].UpdateInfoToFile();
					if (!runningTasks[i].ExecuteInProgress())
					{
						// The description is read before RemoveAt, because index i refers to
						// another task (or none) afterwards.
						string desc = runningTasks[i]["Description"].Value;
						if (runningTasks[i].Aborted) desc += " (ABORTED)";
						// se non è più in esecuzione lo rimuove dalla lista
						runningTasks.RemoveAt(i);
						// scrive la notifica di terminazione esecuzione
						try
						{
							this.EventLog.WriteEntry("Terminato task '" + desc + "' [" + i + " -]", EventLogEntryType.Information, IDEVENTO_END_TASK);
						}
						catch {}
					}
				}
			}
			catch (Exception ex)
			{
				try
				{
					this.EventLog.WriteEntry("Eccezione RunningTasks_RemoveFinishedTasks(): " + ex.ToString(), EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
			}
        }
        //--------------------------------------------------------------------------------------------
        private void timer_TimerCallback(object state)
        {
	        try
	        {
		        // controllo eseguito una sola volta al minuto, per evitare che vengano segnalate più volte le pianificazioni
		        DateTime now = DateTime.Now;
		        // Every tick in the same minute yields the same value, because seconds are pinned
		        // to 30 and milliseconds are zero. The schedule is therefore checked at most once
		        // per minute even though the timer fires every 10 seconds. For example, 14:07:02
		        // and 14:07:52 both become 14:07:30.
		        now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 30);
		        // The timer is stopped while timer_Fire runs. Waiting to abort similar tasks can
		        // take up to 30 seconds per task, and without the stop, overlapping callbacks
		        // could start the same schedule twice.
		        if (now != lastTmrCheck)
        	    {
	                // ferma il timer
	                timer.Change(Timeout.Infinite, Timeout.Infinite);
		            lastTmrCheck = now;
	    	            // esegue il controllo e l'avvio delle procedure
        	            try
                	    {
                        	timer_Fire(now);
	                    }
    	    	        // gestione degli errori non bloccante
            	        catch {}
                	    
					// riattiva il timer
        	        timer.Change(TIMER_PERIOD, TIMER_PERIOD);
				}
				// This runs on every tick, not only on a new minute, so finished tasks leave
				// runningTasks and are reported within about 10 seconds.
				RunningTasks_RemoveFinishedTasks();

			}
			catch (Exception ex)
			{
				try
				{
					this.EventLog.WriteEntry("Eccezione timer_TimerCallback(): " + ex.ToString(), EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
			}
		}
		//--------------------------------------------------------------------------------------------
        private void timer_Fire(DateTime now)
        {
	        try
	        {
		        // verifica l'esistenza del file di configurazione
				FileInfo fi = new FileInfo(CONFIG_FULL_FILENAME);
				// Without a configuration file, nothing runs this minute. Update files are not
				// processed either, since the method returns first.
				if ( ! fi.Exists)
				{
					try
					{
						this.EventLog.WriteEntry("Impossibile trovare il file di configurazione '" + CONFIG_FULL_FILENAME + "'", EventLogEntryType.Error, IDEVENTO_RELOAD_SETTINGS);
					}
					catch {}
					return;
				}
	            // verifica la presenza di file di update, trasferiti nel direttorio di startup
	            try
	            {
	                DirectoryInfo di = new DirectoryInfo(System.IO.Path.Combine(STARTUP_PATH,"update"));
	                FileInfo[] flist = di.GetFiles();
	                for (int i = 0; i < flist.Length; i++)
	                {
	                    // ignora il file di update
	                    if (flist[i].Extension.ToLower() == ".zip")
	                    {
	                    }
	                    // elimina i file di configurazioni dalla directory di update
	                    else if (flist[i].Extension.ToLower() == ".xml")
	                    {
                            try
                            {
                                flist[i].Delete();
                            }
                            catch
                            {
                            }
                        }
	                    else
	                    {
	                        try
	                        {
	                            // Other files overwrite the same-named file in the startup folder
	                            // and are then removed from the update folder. A failed copy
	                            // leaves the source in place for the next minute.
	                            string dst = System.IO.Path.Combine(STARTUP_PATH, flist[i].Name);
	                            flist[i].CopyTo(dst, true);
	                            flist[i].Delete();
	                        }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
	            }
	            catch {}
		        // se il file di configurazione è stato modificato effettua il reload di tutti i tasks
		        if (fi.LastWriteTime != lastConfigWrite)
		        {
					// taskSet is replaced before the load is checked. If loading fails, the new
					// set stays in use and lastConfigWrite is not updated, so loading is retried
					// every minute.
					taskSet = new TaskSet();
					if ( ! taskSet.LoadSettings(CONFIG_FULL_FILENAME))
					{
						try
						{
							this.EventLog.WriteEntry("Impossibile caricare il file di configurazione '" + CONFIG_FULL_FILENAME + "'", EventLogEntryType.Error, IDEVENTO_RELOAD_SETTINGS);
						}
						catch {}
						return;
					}
					else
					{
						try
						{
							this.EventLog.WriteEntry("Caricato nuovo file di configurazione '" + CONFIG_FULL_FILENAME + "'", EventLogEntryType.Warning, IDEVENTO_RELOAD_SETTINGS);
						}
						catch {}
					}
					// This is updated only after a successful load.
					lastConfigWrite = fi.LastWriteTime;
				}
				// cicla ogni task in pianificazione
				if (taskSet != null)
				{
	                // cicla ogni task
					for (int i = 0; i < taskSet.TaskList.Count; i++)
					{
						Task t = taskSet.TaskList[i];
						// controlla se il task è pianificato per essere avviato in questo minuto
						if (taskSet.ExecuteAllTasks_TestTask_IsPlanned(t, now))
	                    {
	                        // prima di tentare di avviare un nuovo task, verifica se esiste un task con la stessa descrizione già in esecuzione:
	                        // 1- se il flag AbortOldRunningTask == TRUE lancia l'abort del task pre-esistente e attende un numero massimo di secondi specificato
                            //    nel parametro SECONDS_RETRY, Se alla fine del tempo di attesa non riesce ad abortirlo provvede a scrivere una segnalazione nel log del
	                        //    task target, termina l'attività di verifica per questo task alla pianificazione corrente potrebbe rifare il tentativo di abort.
	                        //    Se riesce ad abortire il task pre-esistente inserisce e lancia il nuovo task in lista
	                        // 2- se il flag AbortOldRunningTask == FALSE scrive una segnalazione nel log del task target, termina l'attività di verifica per questo task
	                        //    e resta in attesa della successiva pianificazione. Sarebbe molto difficile o perlomeno complesso lanciare più istanze dello stesso 
                            //    task in esecuzione contemporaneamente.
	                        if (t["AbortOldRunningTask"].Value == "0")
	                        {
	                            Task alreadyRunningTask = null;
	                            // verifica se il task è già in esecuzione
	                            if ( ! RunningTasks_TestIfRunnable(t, out alreadyRunningTask))
	                            {
	                                string level = t["LogLevelForRunningTask"].Value;
	                                SecureBackupLibrary.Log log = new SecureBackupLibrary.Log();
	                                log.Detail = SecureBackupLibrary.ELogLevel_Detail.Detail;
									// LogLevelForRunningTask is compared with the enum's integer
									// text. Anything other than Normal or Warning falls back to
									// Critical.
									if (level == ""+(int)SecureBackupLibrary.ELogLevel_Level.Normal)
										log.Level = SecureBackupLibrary.ELogLevel_Level.Normal;
									else if (level == ""+(int)SecureBackupLibrary.ELogLevel_Level.Warning)
										log.Level = SecureBackupLibrary.ELogLevel_Level.Warning;
									else
	                                	log.Level = SecureBackupLibrary.ELogLevel_Level.Critical;
	                                log.Description = "Impossibile avviare nuovamente il task pianificato '" + t["Description"].Value + "' perchè questo task è ancora in esecuzione.";
	                                // dopo un'eccezione nella verifica non c'è un task in esecuzione a cui scrivere
	                                if (alreadyRunningTask != null)
	                                    alreadyRunningTask.LogList.Add(log);
									try
									{
										this.EventLog.WriteEntry("Impossibile avviare nuovamente il task pianificato '" + t["Description"].Value + "' perchè è ancora in esecuzione.", EventLogEntryType.Warning, IDEVENTO_START_TASK);
									}
									catch {}
	                            }
	                            else
	                            {
	                                RunningTasks_AddAndRunTask(t);
	                            }
	                        }
	                        else
	                        {
	                            // verifica se può abortire altri task uguali
	                            if (RunningTasks_AbortAllSimilarTasks(t))
	                            {
	                                // inserisce e avvia il task
	                                RunningTasks_AddAndRunTask(t);
	                            }
	                        }

                            
	                    }
	                }
		        }
                // verifica se esistono task terminati e ne aggiorna la lista
                RunningTasks_RemoveFinishedTasks();
			}
			catch (Exception ex)
			{
				try
				{
					// Only the message is logged here, not the stack trace. The catch in
					// timer_TimerCallback would receive nothing, because exceptions stop here.
					this.EventLog.WriteEntry("ERROR: " + ex.Message, EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
			}
			catch {
				try
				{
					this.EventLog.WriteEntry("ERROR: Eccezione non gestita!", EventLogEntryType.Error, IDEVENTO_ERRORE);
				}
				catch {}
			}
        }
        #endregion
    }
    //------------------------------------------------------------------------------------------------
    [RunInstaller(true)]
    public class SecureBackupServiceInstaller : System.Configuration.Install.Installer
    {
        public const string SERVICE_NAME = "SecureBackupService";
        public SecureBackupServiceInstaller()
        {
            // Create a new process installer.
            ServiceProcessInstaller inst = new ServiceProcessInstaller();

            // Create a new service installer
            ServiceInstaller serviceInst = new ServiceInstaller();

            // Set the process to local system account.
            inst.Account = ServiceAccount.LocalSystem;

            // The name must match Program.SERVICE_NAME, or the service controller started on
            // commit and the running service would not match.
            serviceInst.DisplayName = SERVICE_NAME;
            serviceInst.Description = "Sistema di backup dati Dalnevia";
            serviceInst.StartType = ServiceStartMode.Automatic;

            // This must be identical to the ServiceBase name
            // set in the constructor of Program
            serviceInst.ServiceName = SERVICE_NAME;

            // Add the installers
            Installers.Add(inst);
            Installers.Add(serviceInst);

            // When Committed
            Committed += new System.Configuration.Install.InstallEventHandler(ServiceInstaller_Committed);
        }
        private void ServiceInstaller_Committed(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            System.ServiceProcess.ServiceController controller = new System.ServiceProcess.ServiceController(SERVICE_NAME);
            // The service is started right after installation. An exception here propagates out of
            // the Committed handler.
            controller.Start();
        }
        private void InitializeComponent()
        {
        }
    }
}
