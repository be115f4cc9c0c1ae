/*
 * Models a backup task: a list of actions run one at a time on a BackgroundWorker, plus settings
 * parameters, a run log and a status file on disk. Execute resets per-run state and starts the
 * chain through Execute_Next, which each worker completion calls again. Each call records the
 * finished action, picks the next index (honouring abort and skip markers), and at the end tallies
 * summary logs and raises ExecuteFinished. Code running during execution is meant to call
 * SleepWithSpeedLimit, which throttles CPU and rewrites the status file at most once a minute;
 * GetInfoFromFile reads that file back. LoadSettings and SaveSettings round-trip parameters and
 * actions through XML, while the controller handlers switch which advanced fields are visible.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.ComponentModel;
using Dalnevia;
using Dalnevia.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;

namespace SecureBackupLibrary
{
    public class Task : ObjectWithParameters, ICloneable
    {
        #region Public params

        /// <summary>
        /// Names passed to the indexer this[...] to reach the task's parameters; every one of these
        /// is registered in the constructor.
        /// </summary>
        public const string PARAM_DESCRIPTION = "Description";
        public const string PARAM_ACTIVE = "Active";
        public const string PARAM_COLLAPSED = "Collapsed";
        public const string PARAM_LAST_EXECUTION = "LastRun";
        public const string PARAM_LAST_START = "LastStart";
        public const string PARAM_LIMIT_MODE = "LimitMode";
        public const string PARAM_LIMIT_CPU = "CPULimit";
        public const string PARAM_SCHEDULE = "Schedule";
        public const string PARAM_ABORT_OLD_RUNNING_TASK = "AbortOldRunningTask";
        public const string PARAM_LOGLEVEL = "LogLevelForRunningTask";
        public const string PARAM_AUTOUPDATE= "UpdateAtEndOfTask";

        /// <summary>
        /// Values of the Active parameter; Execute compares only against VALUE_ACTIVE__DISABLED, so
        /// every other value, including the two negative ones, lets the task run.
        /// </summary>
        public const string VALUE_ACTIVE__DISABLED = "0";
        public const string VALUE_ACTIVE__ENABLED = "1";
        public const string VALUE_ACTIVE__ENABLED_NO_RUN = "-1";
        public const string VALUE_ACTIVE__ENABLED_TO_RUN = "-2";

        #endregion

        /// <summary>
        /// A relative file name, so it resolves against the process working directory; characters
        /// that are bad in file names are replaced by '_' in the description.
        /// </summary>
        public string RunningFileSignal
        {
            get
            {
                string ret = "task - " +
                    StringSupport.ReplaceBadFilenameChars(this[PARAM_DESCRIPTION].Value, '_') + ".info";
                return ret;
            }
        }

        /// <summary>
        /// Actions run in list order through Execute_Next; the status file holds one line per
        /// action in the same order, and GetInfoFromFile matches those lines by position.
        /// </summary>
        public DynamicArray<Action__Base> ActionList = new DynamicArray<Action__Base>();
        /// <summary>
        /// Cleared at the start of each run that has actions; at the end, its Summary entries are
        /// counted by level to build the task result.
        /// </summary>
        public DynamicArray<Log> LogList = new DynamicArray<Log>();
        /// <summary>
        /// Owning set: Execute dereferences it for the license check, and
        /// CheckValuesFromControllers uses its TaskList for the uniqueness test.
        /// </summary>
        public TaskSet Parent=null;

        /// <summary>
        /// Write time of the status file at the last read; GetInfoFromFile ignores the file until
        /// its write time moves past this value.
        /// </summary>
        private DateTime lastInfoRead = DateTime.MinValue;

        #region Other functions

        public override string CurrentClass
        {
            get
            {
                return base.CurrentClass;
            }
            set
            {
                // Setting the class re-runs the limit-mode handler so the CPU-limit field's
                // visibility follows the new class.
                base.CurrentClass = value;
                //forzo chiamata evento
                PARAM_LIMIT_MODE_ControllerValueChanged(null, null);
            }
        }

        /// <summary>
        /// Pulls run status written by UpdateInfoToFile into this task and its actions. It returns
        /// true only when at least one value differed from the current one. Any exception yields
        /// false and leaves lastInfoRead unchanged, so the next call tries the file again.
        /// </summary>
        public bool GetInfoFromFile()
        {
            bool ret = false;
            try
            {
                if (File.Exists(RunningFileSignal))
                {
                    DateTime lastWrite = File.GetLastWriteTime(RunningFileSignal);
                    if (lastWrite > lastInfoRead)
                    {
                        // Split on Environment.NewLine to match the AppendLine calls in
                        // UpdateInfoToFile: the first line is task status and line k+1 belongs to
                        // ActionList[k].
                        string[] fileContent = File.ReadAllText(RunningFileSignal).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        if (fileContent != null && fileContent.Length > 0)
                        {
                            string[] info = fileContent[0].Split('|');
                            // Four fields: start, last execution, last result and the writer's
                            // PID, which is not read back. Example: "a|b|c|PID:12" sets LastStart
                            // to a, LastRun to b and the result to c. A first line with a
                            // different field count leaves the task values alone, but the action
                            // lines are still read.
                            if (info.Length == 4)
                            {
                                ret |= (this[PARAM_LAST_START].Value != info[0]);
                                this[PARAM_LAST_START].Value = info[0];
                                ret |= (this[PARAM_LAST_EXECUTION].Value != info[1]);
                                this[PARAM_LAST_EXECUTION].Value = info[1];
                                ret |= (this[PARAM_LAST_RESULT].Value != info[2]);
                                this[PARAM_LAST_RESULT].Value = info[2];
                            }
                            for (int i = 0; i < ActionList.Count; i++)
                            {
                                int j = i + 1;
                                if (j < fileContent.Length)
                                {
                                    string[] infoAction = fileContent[j].Split('|');
                                    if (infoAction.Length == 2)
                                    {
                                        // An action line is applied only if its type matches the
                                        // action now at that position, so lines that no longer
                                        // line up with the list are ignored.
                                        if (infoAction[0] == ActionList[i].GetActionType())
                                        {
                                            ret |= (ActionList[i][PARAM_LAST_RESULT].Value != infoAction[1]);
                                            ActionList[i][PARAM_LAST_RESULT].Value = infoAction[1];
                                        }
                                    }
                                }
                            }
                        }
                        // Recorded even when no line matched, so an unchanged file is not parsed
                        // again.
                        lastInfoRead = lastWrite;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Writes the format GetInfoFromFile parses: "start|lastRun|result|PID:n", then one
        /// "type|result" line per action. Write errors are swallowed, so a locked or unwritable
        /// file only leaves the status stale.
        /// </summary>
        public void UpdateInfoToFile()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(this[PARAM_LAST_START].Value + "|" + this[PARAM_LAST_EXECUTION].Value + "|" + this[PARAM_LAST_RESULT].Value+"|PID:"+Process.GetCurrentProcess().Id);
            for (int i = 0; i < ActionList.Count; i++)
            {
                Action__Base action = ActionList[i];
                sb.AppendLine(action.GetActionType() + "|" + action[PARAM_LAST_RESULT].Value);
            }
            try
            {
                File.WriteAllText(RunningFileSignal, sb.ToString());
            }
            catch { }
        }

        /// <summary>
        /// A run counts as in progress whenever currentBackgroundAction holds an index;
        /// Execute_Next sets it back to -1 only after the last action.
        /// </summary>
        public bool ExecuteInProgress()
        {
            return currentBackgroundAction != -1;
        }


        #endregion


        #region ICloneable Members


        /// <summary>
        /// Deep copy: actions, logs, parameters and classes are cloned one by one, and each action
        /// and parameter is re-pointed at the copy. The copy has no Parent, so one must be assigned
        /// before Execute is called on it, because Execute dereferences Parent.
        /// </summary>
        public object Clone()
        {
            // The parameters this constructor adds are cleared below and replaced by clones; the
            // call provides a fresh Task with its own worker and lists.
            Task ret = new Task(this.Parent);
            ret.Parent = null;
            //Actions
            ret.ActionList.Clear();
            for (int i = 0; i < this.ActionList.Count; i++)
            {
                ret.ActionList.Add((Action__Base)this.ActionList[i].Clone());
                ret.ActionList[i].Parent = ret;
            }

            //Logs
            ret.LogList.Clear();
            for (int i = 0; i < this.LogList.Count; i++) ret.LogList.Add((Log)this.LogList[i].Clone());

            //Parameters
            ret.Parameters.Clear();
            for (int i = 0; i < this.Parameters.Count; i++)
            {
                ret.Parameters.Add((Parameter)this.Parameters[i].Clone());
                ret.Parameters[i].Value = this.Parameters[i].Value;
                ret.Parameters[i].Parent = ret;
            }
            // The cloned parameters carry this task's handlers: the copy's own take their place.
            ret[PARAM_LIMIT_MODE].ControllerValueChanged -= new ParameterEventHandler(PARAM_LIMIT_MODE_ControllerValueChanged);
            ret[PARAM_ABORT_OLD_RUNNING_TASK].ControllerValueChanged -= new ParameterEventHandler(PARAM_ABORT_OLD_RUNNING_TASK_ControllerValueChanged);
            ret[PARAM_LIMIT_MODE].ControllerValueChanged += new ParameterEventHandler(ret.PARAM_LIMIT_MODE_ControllerValueChanged);
            ret[PARAM_ABORT_OLD_RUNNING_TASK].ControllerValueChanged += new ParameterEventHandler(ret.PARAM_ABORT_OLD_RUNNING_TASK_ControllerValueChanged);

            //Classes
            ret.Classes.Clear();
            // Classes are copied before CurrentClass is set, because that setter runs the copy's
            // limit-mode handler against the copied parameters.
            for (int i = 0; i < this.Classes.Count; i++) ret.Classes.Add((String)this.Classes[i].Clone());

            //Current Class
            ret.CurrentClass = this.CurrentClass;
            return ret;
        }

        #endregion

        #region Execution Task

        /// <summary>
        /// Registers every parameter with its default value. Each options string holds class tags,
        /// enum choices as value:label, and layout flags. PARAM_LAST_RESULT and the class handling
        /// come from the base class.
        /// </summary>
        public Task(TaskSet parent)
        {
            this.Parent = parent;
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_DESCRIPTION, "Descrizione del Task", "", true, "class:Semplice|class:Avanzata"));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_ACTIVE, "Task attivo", "1", true, Parameter.OPTIONAL_PARAM__BREAKFLOW));

            // 0 = do not start the new run, 1 = end the old task. The log-level field below is
            // shown only for choice 0, as its handler decides.
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_ABORT_OLD_RUNNING_TASK, "Se è già in esecuzione", "0", true, "class:Avanzata|"
                + Parameter.OPTIONAL_PARAM__ENUM + ":0:Non eseguire il nuovo|"
                + Parameter.OPTIONAL_PARAM__ENUM + ":1:Termina il vecchio task"
                ));

            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Livello log se in esecuzione", "",
                true
                , "class:Avanzata|"
                + Parameter.OPTIONAL_PARAM__ENUM + ":0:" + Log.ToString(ELogLevel_Level.Normal) + "|"
                + Parameter.OPTIONAL_PARAM__ENUM + ":1:" + Log.ToString(ELogLevel_Level.Warning) + "|"
                + Parameter.OPTIONAL_PARAM__ENUM + ":2:" + Log.ToString(ELogLevel_Level.Critical)
                ));

            // 0 = no limit, 1 = cap whole-machine CPU, 2 = cap this process's CPU; Execute parses
            // the value into sleep_Mode.
            Parameters.Add(new Parameter_DateTime(this, EParameterType.Enum, PARAM_LIMIT_MODE, "Limita velocità", "",
                true
                , "class:Avanzata|"//solo in classe avanzata
                + Parameter.OPTIONAL_PARAM__ENUM + ":0:Non limitare|"
                + Parameter.OPTIONAL_PARAM__ENUM + ":1:%CPU totale|"//limiti %CPU dell'intero computer
                + Parameter.OPTIONAL_PARAM__ENUM + ":2:%CPU del programma"//limito il %CPU di questo programma
                ));
            // Percentage cap read into sleep_MaxCPU; Execute turns zero, negative or unparsable
            // values into 100.
            Parameters.Add(new Parameter_DateTime(this, EParameterType.Percent, PARAM_LIMIT_CPU, "Max %CPU", "50", true, "class:Avanzata"));

            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_AUTOUPDATE, "Auto aggiorna il software al termine del task", "0"
                , true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__WIDTH + ":300"+"|"+Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter_Schedule(this, EParameterType.Schedule, PARAM_SCHEDULE, "Pianificazione delle esecuzioni", "0 0 * * 7", true, ""));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_COLLAPSED, "", "", false, ""));
            Parameters.Add(new Parameter_DateTime(this, EParameterType.DateTime, PARAM_LAST_EXECUTION, "", "", false, ""));
            Parameters.Add(new Parameter_DateTime(this, EParameterType.DateTime, PARAM_LAST_START, "", "", false, ""));

            // Both handlers also run from SetValuesToControllers, and the limit-mode one also runs
            // from the CurrentClass setter, so visibility is correct before the user changes
            // anything.
            this[PARAM_LIMIT_MODE].ControllerValueChanged += new ParameterEventHandler(PARAM_LIMIT_MODE_ControllerValueChanged);
            this[PARAM_ABORT_OLD_RUNNING_TASK].ControllerValueChanged += new ParameterEventHandler(PARAM_ABORT_OLD_RUNNING_TASK_ControllerValueChanged);
        }

        /// <summary>
        /// Load from XML
        /// </summary>
        public bool LoadSettings(ref XmlNode xmlNode)
        {
            // Reads every parameter from the node, then builds one action per child of the Actions
            // element through the factory. Actions are appended to the existing list, so a freshly
            // built task is expected. The result is false if any parameter fails or any child
            // yields no action, but the remaining items still load.
            bool ret = true;
            for (int i = 0; i < Parameters.Count; i++)
            {
                ret &= Parameters[i].LoadSettings(ref xmlNode);
            }

            XmlNode actionsNode = xmlNode["Actions"];
            if (actionsNode != null)
            {
                int action_x = actionsNode.ChildNodes.Count;
                for (int i = 0; i < action_x; i++)
                {
                    XmlNode tempXmlNode = actionsNode.ChildNodes[i];
                    Action__Base azione = Action__Base.CreateSpecificAction(ref tempXmlNode, this);
                    if (azione != null)
                    {
                        azione.LoadSettings(ref tempXmlNode);
                        ActionList.Add(azione);
                    }
                    else ret = false;
                }
            }

            // Picks up the status file so LastStart, LastRun and the results reflect a run
            // recorded after these settings were saved.
            GetInfoFromFile();
            return ret;
        }

        /// <summary>
        /// Save to XML
        /// </summary>
        public bool SaveSettings(ref XmlElement xmlElement)
        {
            // The cleaned description replaces the live value as well as the saved one.
            string s = this[PARAM_DESCRIPTION].Value;
            s = Dalnevia.StringSupport.RemoveBadFilenameChars(s);
            this[PARAM_DESCRIPTION].Value = s;

            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameters[i].SaveSettings(ref xmlElement);
            }

            // The element name "Actions" must match the name LoadSettings looks up; each action
            // writes into its own Action child, in list order.
            XmlElement actionListNode = xmlElement.OwnerDocument.CreateElement("", "Actions", "");
            for (int i = 0; i < ActionList.Count; i++)
            {
                Action__Base a = ActionList[i];
                XmlElement actionNode = xmlElement.OwnerDocument.CreateElement("", "Action", "");
                a.SaveSettings(ref actionNode);
                actionListNode.AppendChild(actionNode);
            }

            xmlElement.AppendChild(actionListNode);
            // Saving also rewrites the status file, so its action lines follow the saved list
            // order.
            UpdateInfoToFile();
            return true;
        }

        /// <summary>
        /// Throttle state: Execute fills the mode and cap, and SleepWithSpeedLimit updates the
        /// rest. Execute does not reset sleep_TimeOut or sleep_actualCPU, so both carry over
        /// between actions and between runs.
        /// </summary>
        int sleep_Mode = 0;// 0=Nessuna limitazione ; 1=%TotCPU ; 2=%TaskCPU
        int sleep_MaxCPU = 100;

        /// <summary>
        /// Upper bound, in milliseconds, for a single throttle sleep.
        /// </summary>
        const int sleep_MaxTimeOut = 150;
        int sleep_TimeOut = 0;

        //backup variables for "busy ware"
        float sleep_actualCPU = 0;
        const int sleep_StepUp = 2;
        const int sleep_StepDown = 1;
        /// <summary>
        /// Weights of an exponential moving average: new = 0.95 × old + 0.05 × current, so a change
        /// in CPU load takes many calls to dominate. Example: old 40, current 80 gives 38 + 4 = 42.
        /// </summary>
        const float sleep_AverageK = 0.95f;//average rispetto al vecchio
        const float sleep_AverageKI = 0.050000012f;//average rispetto al nuovo

        /// <summary>
        /// use: during execution, call this function "frequently" to limit %CPU..
        /// </summary>
        public void SleepWithSpeedLimit()
        {
            // Modes 1 and 2 sleep for an adaptive time; any other mode only yields with Sleep(0).
            switch (sleep_Mode)
            {
                case 1://CPU totale
                case 2://CPU del programma
                    float currentCPU = 100;
                    switch (sleep_Mode)
                    {
                        case 1: currentCPU = TaskSet.CPUUsage_Total; break;
                        case 2: currentCPU = TaskSet.CPUUsage_ThisProcess; break;
                    }
                    //busy ware
                    sleep_actualCPU = sleep_actualCPU * sleep_AverageK + currentCPU * sleep_AverageKI;
                    
                    // The timeout grows by 2 ms while either the instant reading or the average is
                    // above the cap, and shrinks by 1 ms only when both are at or below it.
                    // Example: cap 50, average 42 and reading 80 gives +2; reading 30 with average
                    // 42 gives -1.
                    if (currentCPU > sleep_MaxCPU) sleep_TimeOut += sleep_StepUp;
                    //e se mantiene basse le risorse lo devo rilassare
                    else
                        if (sleep_actualCPU > sleep_MaxCPU) sleep_TimeOut += sleep_StepUp;
                    else sleep_TimeOut -= sleep_StepDown;

                    // Clamped to 0..150 ms, so one call never blocks longer than sleep_MaxTimeOut.
                    if (sleep_TimeOut < 0) sleep_TimeOut = 0;
                    if (sleep_TimeOut > sleep_MaxTimeOut) sleep_TimeOut = sleep_MaxTimeOut;
                    System.Threading.Thread.Sleep(sleep_TimeOut);
                    break;
                default:// 0 o qualunque altra opzione non prevista
                    System.Threading.Thread.Sleep(0);
                    break;
            }
            //ora corrente
            if (DateTime.Now > lastRunningSignal)
            {
                //salvo le info di esecuzione
                UpdateInfoToFile();
                
                // The next status-file refresh is due one minute later; lastRunningSignal starts
                // at MinValue, so the first call writes at once.
                lastRunningSignal = DateTime.Now.AddMinutes(1);
            }
        }
        public int CurrentSleepTime
        {
            get
            {
                return sleep_TimeOut;
            }
        }

        /// <summary>
        /// Set by ExecuteAbort and cleared by Execute; Execute_Next checks it after each action
        /// and, while it is set, jumps ahead to log actions.
        /// </summary>
        public bool Aborted = false;

        public void ExecuteAbort()
        {
            ExecuteAbort(null);
        }

        /// <summary>
        /// reason of the stop
        /// </summary>
        public void ExecuteAbort(Log abortReason)
        {
            // The reason, if given, is kept in the run log. Cancellation is requested only while a
            // run is active; whether the current action stops early depends on that action
            // checking for cancellation.
            if (abortReason != null) LogList.Add(abortReason);
            Aborted = true;
            if (ExecuteInProgress())
            {
                bw.CancelAsync();
            }
        }

        public event EventHandler ExecuteFinished;
        /// <summary>
        /// Reached at the end of every run with actions, and at once for an empty action list. When
        /// auto-update is on, it launches SecureBackupUpdater.exe, or logs a critical entry if the
        /// file is absent, then raises ExecuteFinished.
        /// </summary>
        public void OnExecuteFinished(EventArgs e)
        {
            Parameter p;
            p=this[PARAM_AUTOUPDATE];
            // Any value other than "0" counts as enabled.
            if (p.Value != "0")
            {
                Log L=new Log();
                L.Detail=ELogLevel_Detail.Detail;
                L.Level=ELogLevel_Level.Normal;
                L.Description = "Avvio tentativo di aggiornamento software";
                LogList.Add(L);

                // Looked up in the application's startup folder, not the working directory the
                // status file uses.
                FileInfo f = new FileInfo(Path.Combine(System.Windows.Forms.Application.StartupPath, "SecureBackupUpdater.exe"));
                if (!f.Exists)
                {
                    L = new Log();
                    L.Detail = ELogLevel_Detail.Detail;
                    L.Level = ELogLevel_Level.Critical;
                    L.Description = "Il software 'SecureBackupUpdater.exe' non esiste";
                    LogList.Add(L);
                }
                else
                {
                    ProcessStartInfo psi = new ProcessStartInfo(f.FullName);
                    psi.WorkingDirectory = f.DirectoryName;
                    // only the handle is released: the updater runs on
                    using (Process.Start(psi)) { }
                }
            }
            if (ExecuteFinished != null) ExecuteFinished(this, e);
        }

        /// <summary>
        /// True when the task's own parameters or any action changed; the setter applies the value
        /// to every action and then to the task.
        /// </summary>
        public override bool ValuesChanged
        {
            get
            {
                if (base.ValuesChanged) return true;
                else
                {
                    for (int i = 0; i < ActionList.Count; i++)
                    {
                        if (ActionList[i].ValuesChanged) return true;
                    }
                }
                return false;
            }
            set
            {
                for (int i = 0; i < ActionList.Count; i++) ActionList[i].ValuesChanged = value;
                base.ValuesChanged = value;
            }
        }
        /// <summary>
        /// Base checks run first. Only if they pass is the pending description compared,
        /// case-insensitively, with the stored descriptions of the other tasks in the same set.
        /// Returns "" when valid, otherwise an error message.
        /// </summary>
        public override string CheckValuesFromControllers()
        {

            string ret = base.CheckValuesFromControllers();
            if (ret != "") return ret;
            else
            {
                if (Parent != null)
                {
                    if (this[PARAM_DESCRIPTION].Controller != null)
                    {
                        // For this task the controller's pending value is used, while the other
                        // tasks are compared by their stored values.
                        string s = this[PARAM_DESCRIPTION].Controller.GetValue().ToLower();
                        for (int taskId = 0; taskId < Parent.TaskList.Count; taskId++)
                        {
                            Task tt = Parent.TaskList[taskId];
                            if (tt != this)
                            {
                                string d = tt[PARAM_DESCRIPTION].Value.ToLower();
                                if (s == d)
                                    return "Il valore di \"" + tt[PARAM_DESCRIPTION].Description + "\" è già stato usato";
                            }
                        }
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// After the base pushes values into the controllers, both visibility handlers run so the
        /// dependent fields match the loaded values.
        /// </summary>
        public override void SetValuesToControllers()
        {
            base.SetValuesToControllers();
            PARAM_LIMIT_MODE_ControllerValueChanged(null, null);
            PARAM_ABORT_OLD_RUNNING_TASK_ControllerValueChanged(null, null);
        }

        /// <summary>
        /// Shows the CPU-limit field only when a mode other than "0" is chosen and the task is in
        /// the advanced class; outside that class the mode is treated as "0". It returns early
        /// while either controller is missing.
        /// </summary>
        private void PARAM_LIMIT_MODE_ControllerValueChanged(object sender, ParameterEventArgs e)
        {
            if (this[PARAM_LIMIT_MODE].Controller == null) return;
            if (this[PARAM_LIMIT_CPU].Controller == null) return;

            string s = this[PARAM_LIMIT_MODE].Controller.GetValue();
            if (this.CurrentClass != PARAM_CLASS_ADVANCED) s = "0";
            ((System.Windows.Forms.UserControl)this[PARAM_LIMIT_CPU].Controller).Visible = (s != "0");
        }

        /// <summary>
        /// Shows the log-level field only for choice "0"; outside the advanced class the choice is
        /// treated as "1", so the field stays hidden. It returns early while either controller is
        /// missing.
        /// </summary>
        private void PARAM_ABORT_OLD_RUNNING_TASK_ControllerValueChanged(object sender, ParameterEventArgs e)
        {
            if (this[PARAM_ABORT_OLD_RUNNING_TASK].Controller == null) return;
            if (this[PARAM_LOGLEVEL].Controller == null) return;

            string s = this[PARAM_ABORT_OLD_RUNNING_TASK].Controller.GetValue();
            if (this.CurrentClass != PARAM_CLASS_ADVANCED) s = "1";
            //in caso di class inglobo l'aggiornamento
            ((System.Windows.Forms.UserControl)this[PARAM_LOGLEVEL].Controller).Visible = (s == "0");
        }

        /// <summary>
        /// Adds "+ Aggiornamento" when auto-update holds any value but "0".
        /// </summary>
        public override string ToString()
        {
            if (this[PARAM_AUTOUPDATE].Value != "0")
                return "Task (" + this[PARAM_DESCRIPTION].Value + ") + Aggiornamento";
            else
                return "Task (" + this[PARAM_DESCRIPTION].Value + ")";
        }

        //"Lavoro in background" per non occupare il main thread..





        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// Starts a run without blocking: after the checks, it resets per-run state and calls
        /// Execute_Next to launch the first action on the worker. It throws if a run is active and
        /// returns silently if the task is disabled. An invalid license only sets the result text,
        /// and no ExecuteFinished is raised.
        /// </summary>
        public void Execute()
        {
            if (ExecuteInProgress()) throw new Exception("Task is busy! Try to test ExecuteInProgress()");
            if (this[PARAM_ACTIVE].Value == VALUE_ACTIVE__DISABLED) return;

            if (!this.Parent.LicenseIsValid())
            {
                this[PARAM_LAST_RESULT].Value = "Licenza non valida!";
            }
            else
            {
                //leggo opzioni limiti di velocità da unico punto di errore
                int.TryParse(this[PARAM_LIMIT_MODE].Value, out sleep_Mode);
                // A failed parse leaves 0: mode 0 means no throttling, and a cap of 0 becomes 100
                // below. Example: a mode of "abc" gives 0, and a cap of "" gives 100.
                int.TryParse(this[PARAM_LIMIT_CPU].Value, out sleep_MaxCPU);
                if (sleep_MaxCPU <= 0) sleep_MaxCPU = 100;

                // With an empty list, LastStart, the results and the log are left untouched, and
                // only ExecuteFinished fires.
                if (ActionList.Count > 0)
                {
                    ((Parameter_DateTime)this[PARAM_LAST_START]).Value_DateTime = DateTime.Now;
                    this[PARAM_LAST_RESULT].Value = "Task avviato il " + DateTime.Now.ToString("dd/MM/yy HH:mm:ss");
                    // Results from the previous run are cleared; Execute_Next sets each one to
                    // "..." as its action starts.
                    for (int i = 0; i < ActionList.Count; i++) ActionList[i][PARAM_LAST_RESULT].Value = "";

                    //Aggiorno asap i valori per le clone actions
                    System.Threading.Thread.Sleep(0);

                    Aborted = false;

                    // These handlers are added on every Execute. Execute_Next removes
                    // RunWorkerCompleted at the end of a run; ProgressChanged is removed before it
                    // is added, so it stays a single handler.
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Execute_Next);
                    bw.ProgressChanged -= new ProgressChangedEventHandler(Execute_ProgressChanged);
                    bw.ProgressChanged += new ProgressChangedEventHandler(Execute_ProgressChanged);
                    // Progress reporting lets actions push parameter updates through
                    // Execute_ProgressChanged; cancellation support is required for the
                    // CancelAsync call in ExecuteAbort.
                    bw.WorkerReportsProgress = true;
                    bw.WorkerSupportsCancellation = true;

                    LogList.Clear();

                    Log L = new Log();
                    L.Description = "Inizio esecuzione task '" + this[PARAM_DESCRIPTION] + "' alle " + DateTime.Now.ToString("HH:mm:ss") + " del " + DateTime.Now.ToString("dd/MM/yyyy");
                    L.Detail = ELogLevel_Detail.Detail;
                    L.Level = ELogLevel_Level.Normal;
                    LogList.Add(L);

                    try
                    {
                        L = new Log();
                        L.Description = "Utente corrente : " + Environment.UserName + "  (" + WindowsIdentity.GetCurrent().Name + ")";
                        L.Detail = ELogLevel_Detail.Detail;
                        L.Level = ELogLevel_Level.Normal;
                        LogList.Add(L);
                    }
                    catch
                    {//non bisogna necessariamente avere i permessi di listare gli utenti, in tal caso non stampo nel log
                    }

                    // Starting from -1 means the first Execute_Next call does no completion work
                    // for a finished action.
                    currentBackgroundAction = -1;
                    Execute_Next(null, null);
                }
                else
                    OnExecuteFinished(new EventArgs());
            }
        }

        /// <summary>
        /// This method is intended to be used to signal directly a parameter update (not using a MAIN bw.ReportProgress(100, ELogLevel_Command.Progress_Refresh_ParameterValueChanged))
        /// </summary>
        void Execute_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Handles ReportProgress calls whose user state is a Parameter by raising that
            // parameter's change event. BackgroundWorker raises ProgressChanged on the
            // synchronization context captured by RunWorkerAsync, so in a WinForms program
            // listeners run on the UI thread.
            if (e.UserState is Parameter)
            {
                Parameter p = (Parameter)e.UserState;
                p.OnControllerValueChanged(new ParameterEventArgs(p));
            }
        }

        /// <summary>
        /// Index of the running or just-finished action; -1 means idle, which ExecuteInProgress
        /// relies on.
        /// </summary>
        private int currentBackgroundAction = -1;
        /// <summary>
        /// Time at which SleepWithSpeedLimit may next rewrite the status file.
        /// </summary>
        private DateTime lastRunningSignal = DateTime.MinValue;
        /// <summary>
        /// Drives the run: Execute calls it once, then it serves as the worker's RunWorkerCompleted
        /// handler after each action. It finishes the bookkeeping for the action at
        /// currentBackgroundAction, picks the next index, and either starts that action or closes
        /// the run. Only one DoWork handler is attached at a time, because the finished action's
        /// handler is removed before the next one is added.
        /// </summary>
        protected void Execute_Next(object sender, RunWorkerCompletedEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("-- Execute " + currentBackgroundAction + " Action");
            Parameter p;

            if (0 <= currentBackgroundAction && currentBackgroundAction < ActionList.Count)
            {
                // An exception that escaped the action's Execute is logged as its critical result.
                if (e != null && e.Error != null)
                {
                    Log L = new Log();
                    L.Detail = ELogLevel_Detail.Summary;
                    L.Level = ELogLevel_Level.Critical;
                    L.Description = ActionList[currentBackgroundAction].ToString() + " - Errore interno:" + e.Error.Message;
                    ActionList[currentBackgroundAction].AddLog(L);
                }
                // Raises the change event of the finished action's result parameter so listeners
                // get its final value.
                p = ActionList[currentBackgroundAction][PARAM_LAST_RESULT];
                p.OnControllerValueChanged(new ParameterEventArgs(p));

                // Detaches the finished action so the next RunWorkerAsync runs only the next
                // action.
                bw.DoWork -= new DoWorkEventHandler(ActionList[currentBackgroundAction].Execute);
            }

            //utile per ignorare azioni successive in caso di errore (avendo inserito azione di info prima dell'operazione specificata)
            if (bw.CancellationPending || Aborted)
            {
                // After an abort or cancellation, the remaining actions are skipped except log
                // actions that do not clear: the lower-cased type starts with "log" and lacks
                // "clear". Aborted stays set, so each later completion jumps to the next such
                // action; if none remains, the index passes the end and the run closes.
                currentBackgroundAction++;
                for (; currentBackgroundAction < ActionList.Count; currentBackgroundAction++)
                {//nb: auto-modificatosi durante esecuzione
                    string a = ActionList[currentBackgroundAction].GetActionType().ToLower();
                    if (a.StartsWith("log") && !a.Contains("clear"))
                    {//abbiamo proseguire per l'eventuale aggiornamento log
                        break;
                    }
                }
            }
            else if (0 <= currentBackgroundAction && currentBackgroundAction < ActionList.Count)
            {
                // These info and test actions can state in their result text how many of the
                // following actions to skip; every other type advances by one.
                switch (ActionList[currentBackgroundAction].GetActionType())
                {
                    case "InfoCheckProcess":
                    case "DiskInfo":
                    case "InfoFile":
                    case "FileCounter":
                    case "InfoHTTP":
                    case "InfoPing":
                    case "RemoteDiskInfo":
                    case "TestTaskLogState":
                        string startMarker = "";
                        string endMarker = "";
                        switch (ActionList[currentBackgroundAction].GetActionType())
                        {
                            case "InfoCheckProcess": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "DiskInfo": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "InfoFile": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "FileCounter": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "InfoHTTP": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "InfoPing": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "RemoteDiskInfo": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                            case "TestTaskLogState": startMarker = "Salto le prossime"; endMarker = "azioni"; break;
                        }
                        string r = ActionList[currentBackgroundAction][PARAM_LAST_RESULT].Value;
                        // Digits are collected from the start marker until the end marker has been
                        // read. Example: "Salto le prossime 3 azioni" gives "3", so the index
                        // moves by 1 + 3, past the three skipped actions. With no digits, TryParse
                        // leaves 0 and the index moves by one. A jump past the end closes the run.
                        if (r.Contains(startMarker))
                        {
                            string number = "";
                            string check = "";
                            int j = r.IndexOf(startMarker);
                            for (; j < r.Length; j++)
                            {
                                if ('0' <= r[j] && r[j] <= '9') number += r[j];
                                check += r[j];
                                if (check.Contains(endMarker)) break;
                            }
                            int actionsToSkip = 0;
                            int.TryParse(number, out actionsToSkip);
                            currentBackgroundAction += 1 + actionsToSkip;
                        }
                        else
                            currentBackgroundAction++;
                        break;
                    default:
                        currentBackgroundAction++;
                        break;
                }
            }
            else
                currentBackgroundAction++;

            // If an action remains, the run logs progress as "n/total - action" (index 2 of 5
            // gives "3/5 - …"), writes the status file, marks the action's result as "...", points
            // the action at this task and starts it.
            if (currentBackgroundAction < ActionList.Count)
            {
                Log L = new Log();
                L.Detail = ELogLevel_Detail.Detail;
                L.Level = ELogLevel_Level.Normal;
                L.Description = (currentBackgroundAction + 1) + "/" + ActionList.Count + " - " + ActionList[currentBackgroundAction].ToString();
                LogList.Add(L);

                UpdateInfoToFile();

                //reset parameter
                p = ActionList[currentBackgroundAction][PARAM_LAST_RESULT];
                p.Value = "...";
                p.OnControllerValueChanged(new ParameterEventArgs(p));

                //sarebbe bene impostare il parent, qualora il task specifico, non vi condividesse la classe stessa (es: CloneRestore)
                ActionList[currentBackgroundAction].Parent = this;

                //Aggiorno asap i valori per le clone actions
                System.Threading.Thread.Sleep(0);

                // RunWorkerAsync needs an idle worker; from RunWorkerCompleted the worker is no
                // longer busy, because the previous DoWork has already finished.
                bw.DoWork += new DoWorkEventHandler(ActionList[currentBackgroundAction].Execute);
                bw.RunWorkerAsync();
            }
            else
            {
                // Run finished: this completion handler is detached, so the next Execute, which
                // adds it again, leaves a single subscription.
                bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Execute_Next);


                // Only log entries with Summary detail are counted, by level, and any other level
                // throws. Critical comes first, then warning, then normal, each worded by
                // Log.ToString, singular or plural. Example: one critical and two normal give
                // "Risultati: 1 … - 2 …". With no summaries, the text is just "Risultati: ".
                int i = LogList.Count;
                int normalCount = 0, warningCount = 0, criticalCount = 0, k = 0;
                for (int j = 0; j < i; j++)
                {
                    Log LL = LogList[j];
                    if (LL.Detail == ELogLevel_Detail.Summary)
                    {
                        switch (LL.Level)
                        {
                            case ELogLevel_Level.Normal: normalCount++; break;
                            case ELogLevel_Level.Warning: warningCount++; break;
                            case ELogLevel_Level.Critical: criticalCount++; break;
                            default: throw new Exception(LL.Level + " non gestito");
                        }
                    }
                }
                string s = "";
                if (criticalCount > 0) s += criticalCount + " " + Log.ToString(ELogLevel_Level.Critical, criticalCount > 1);
                if (warningCount > 0) s += (s != "" ? " - " : "") + warningCount + " " + Log.ToString(ELogLevel_Level.Warning, warningCount > 1);
                if (normalCount > 0) s += (s != "" ? " - " : "") + normalCount + " " + Log.ToString(ELogLevel_Level.Normal, normalCount > 1);
                s = "Risultati: " + s;
                this[PARAM_LAST_RESULT].Value = s;
                ((Parameter_DateTime)this[PARAM_LAST_EXECUTION]).Value_DateTime = DateTime.Now;
                // Reset to idle before ExecuteFinished is raised, so its handlers see
                // ExecuteInProgress as false and may call Execute again.
                currentBackgroundAction = -1;
                //comunque finisco il task con esito positivo
                OnExecuteFinished(new EventArgs());
                // Marks the task and every action as changed, so the new results and timestamps
                // count as unsaved.
                ValuesChanged = true;
            }
        }

        #endregion
    }
}
