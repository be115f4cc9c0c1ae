/*
 * Holds the application-wide settings and the list of tasks, saves both to one XML file and starts
 * the tasks. The file has a Config root: each parameter reads or writes its own part of it, and a
 * Tasks child holds one Task element per task. The ExecuteAllTasks methods start tasks either by
 * schedule or all at once. A task whose signal file shows it is still running gets a log-only
 * clone instead, and WaitForCompletion waits for both kinds. Static members sample CPU usage, and
 * LicenseIsValid checks and refreshes the stored license.
 */
using System;

using Dalnevia;
using Dalnevia.Collections.Generic;

using System.Xml;
using System.IO;
using System.Threading;

using System.Diagnostics;


namespace SecureBackupLibrary
{
	public class TaskSet : ObjectWithParameters
	{
		public static string PARAM_FORM_SIZE = "Size";
		public static string PARAM_FORM_WINDOWSTATE = "WindowState";
		public static string PARAM_COLUMNS_WIDTH = "Columns";
		public static string PARAM_SPLITTER_HEIGHT = "SplitterHeight";
		public static string PARAM_SERVICE = "Service";
		public static string PARAM_LICENSE = "License";
		public static string PARAM_FILE_MANAGER = "FileManager";
		public static string PARAM_TEMP_PATH = "TempPath";
		public DynamicArray<Task> TaskList = new DynamicArray<Task>();
		/// <summary>
		/// Log-only copies of tasks that were already running, kept so WaitForCompletion can wait
		/// for them too; cleared on each LoadSettings.
		/// </summary>
		DynamicArray<Task> ClonedTaskList = new DynamicArray<Task>();
		public TaskSet()
		{
			Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_FORM_SIZE, "Form.Size", "", false, ""));
			Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_FORM_WINDOWSTATE, "Form.WindowState", "", false, ""));
			
			Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_COLUMNS_WIDTH, "Columns.Width", "", false,  ""));
			Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_SPLITTER_HEIGHT, "SplitterHeight", "", false, ""));

			Parameters.Add(new Parameter_Service(this, EParameterType.Service, PARAM_SERVICE, "Agente", "", true, ""));
			Parameters.Add(new Parameter_License(this, EParameterType.License, PARAM_LICENSE, "Licenza d'uso", "", true, Parameter.OPTIONAL_PARAM__BREAKFLOW));
			Parameters.Add(new Parameter_FileManagerType(this, EParameterType.Enum, PARAM_FILE_MANAGER, "Gestore files", FileManagerType.Win32, true,
				Parameter.OPTIONAL_PARAM__WIDTH + ":250|"
				+ Parameter.OPTIONAL_PARAM__ENUM + ":" + "0" + ":Win32 - Per file più lunghi di 260 caratteri|"
				+ Parameter.OPTIONAL_PARAM__ENUM + ":" + "1" + ":.NET - Gestione managed più sicura"
				));
			Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_TEMP_PATH, "Path per elaborazioni temporanee", "", true, Parameter.OPTIONAL_PARAM__WIDTH + ":250"));
			
		}
		/// <summary>
		/// Returns false if the file is missing, if its root cannot be read, or if any parameter or
		/// task reports a failed load; a task is still added to the list even when its own load
		/// fails.
		/// </summary>
		public bool LoadSettings(string xmlFile)
		{
			bool returnValue = false;
			TaskList.Clear();
			ClonedTaskList.Clear();
			if (File.Exists(xmlFile))
			{
				returnValue = true;
				XmlDocument xmlDoc=new XmlDocument();
				xmlDoc.XmlResolver = null;

				int retry = 0;
				// Up to five load attempts, 200 ms apart. After five failures the document stays
				// empty, DocumentElement is null and the method returns false.
				while (retry < 5)
				{
					try
					{
						xmlDoc.Load(xmlFile);
					}
					catch
					{
						retry++;
						Thread.Sleep(200);
						continue;
					}
					break;
				}

				XmlNode xmlNodeConfig = xmlDoc.DocumentElement;
				if (xmlNodeConfig == null) return false;
				for (int i = 0; i < Parameters.Count; i++)
				{
					returnValue &= Parameters[i].LoadSettings(ref xmlNodeConfig);
				}
				XmlNode xmlNodeTasks = xmlNodeConfig["Tasks"];
				if (xmlNodeTasks != null)
				{
					int num = xmlNodeTasks.ChildNodes.Count;
					for (int i = 0; i < num; i++)
					{
						XmlNode xmlNodeTask = xmlNodeTasks.ChildNodes[i];
						Task task = new Task(this);
						returnValue &= task.LoadSettings(ref xmlNodeTask);
						TaskList.Add(task);
					}
				}
			}
			return returnValue;
		}
		public bool SaveSettings(string xmlFile)
		{
			// The temporary name joins the date and time parts without padding, adds a random
			// number below 1000 and ends in ".tmp".
			string tmpXMLFile = xmlFile + "." + DateTime.Today.Year + DateTime.Today.Month + DateTime.Today.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond + RandomStatic.Next(1000).ToString() + ".tmp";

			XmlDocument xmlDoc = new XmlDocument();
			XmlNode xmlNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "","");
			xmlDoc.AppendChild(xmlNode);

			XmlElement xmlNodeConfig = xmlDoc.CreateElement("", "Config", "");
			for (int i = 0; i < Parameters.Count; ++i)
			{
				Parameters[i].SaveSettings(ref xmlNodeConfig);
			}
			XmlElement xmlNodeTasks = xmlDoc.CreateElement("", "Tasks", "");
			for (int i = 0; i < TaskList.Count; ++i)
			{
				Task task=TaskList[i];
				XmlElement xmlNodeTask = xmlDoc.CreateElement("", "Task", "");
				task.SaveSettings(ref xmlNodeTask);
				xmlNodeTasks.AppendChild(xmlNodeTask);
			}
			xmlNodeConfig.AppendChild(xmlNodeTasks);
			xmlDoc.AppendChild(xmlNodeConfig);

			// The whole document is written to the temporary file first, so the existing file is
			// replaced only after a complete write; exceptions from Save are not caught here.
			xmlDoc.Save(tmpXMLFile);

			try
			{
				if (File.Exists(xmlFile)) File.Delete(xmlFile);
				File.Move(tmpXMLFile, xmlFile);
			}
			catch
			{
				return false;
			}
			return true;
		}
		public void ExecuteAllTasks_StartAll()
		{
			ExecuteAllTasks_FindAndStart(false);
		}
		public void ExecuteAllTasks_StartScheduled()
		{
			ExecuteAllTasks_FindAndStart(true);
		}
		/// <summary>
		/// A task is planned only if Active is not "0", it did not start in the last 60 seconds,
		/// and its schedule matches timeReference within a 29-second span. For example, a last
		/// start at 10:00:30 and a reference of 10:01:10 gives 40 s, so the task is rejected. Both
		/// of the later rejections set Active to "-1".
		/// </summary>
		public bool ExecuteAllTasks_TestTask_IsPlanned(Task t, DateTime timeReference)
		{
			if (t["Active"].Value == "0") return false;

			DateTime lastStart=DateTime.MinValue;
			// An empty or unparsable LastStart leaves MinValue, which skips the 60-second check.
			DateTime.TryParse(t["LastStart"].Value, out lastStart);
			if (lastStart != DateTime.MinValue)
			{
				if ((timeReference - lastStart).TotalSeconds < 60)
				{
					t["Active"].Value = "-1";
					return false;
				}
			}


			Parameter_Schedule schedule = (Parameter_Schedule)t["Schedule"];
			if (!schedule.TestDate(timeReference, new TimeSpan(0, 0, 29)))
			{
				t["Active"].Value = "-1";
				return false;
			}
			return true;
		}
		/// <summary>
		/// A task counts as running only when its signal file exists and was written within the
		/// last two minutes; a file last written three minutes ago counts as stale.
		/// </summary>
		public bool ExecuteAllTasks_TestTask_IsReallyRunning(Task t)
		{
			FileInfo runningFile = new FileInfo(t.RunningFileSignal);
			if (runningFile.Exists)
			{
				if (runningFile.LastWriteTime > DateTime.Now.AddMinutes(-2))
				{
					return true;
				}
			}
			return false;
		}
		void ExecuteAllTasks_FindAndStart(bool onlyScheduled)
		{
			
			for (int i = TaskList.Count - 1; i >= 0; i--)
			{
				Task task = TaskList[i];
				if (task["Active"].Value != "0")
				{
					if (onlyScheduled && !ExecuteAllTasks_TestTask_IsPlanned(task, DateTime.Now)) continue;


					bool isRunning = ExecuteAllTasks_TestTask_IsReallyRunning(task);
					if (!isRunning)
					{
						task["Active"].Value = "-2";
						task.Execute();
					}
					else
					{	//esegue solo delle notifiche di log
						// A clone stands in for the running task so that only its log actions run,
						// along with an added warning entry; the original task is not touched.
						Task task2 = (Task)task.Clone();
						task2.Parent = this;
						ClonedTaskList.Add(task2);
						Log log = new Log();
						log.Level = ELogLevel_Level.Warning;
						log.Detail = ELogLevel_Detail.Summary;
						log.Description = "Impossibile avviare il task perchè già in esecuzione";
						task2.LogList.Add(log);

						for (int ii = task2.ActionList.Count - 1; ii >= 0; ii--)
						{ //assicura che rimangono solo le azioni di log
							string lowerAction = task2.ActionList[ii].GetActionType().ToLower();
							// Keeps actions whose type starts with "log" but drops any whose type
							// contains "clear"; going backwards keeps the indexes valid while
							// removing.
							if (lowerAction.StartsWith("log") == false || lowerAction.Contains("clear"))
							{
								task2.ActionList.RemoveAt(ii);
							}
						}
						if (task2.ActionList.Count > 0) task2.Execute();
					}
				}
			}
		}
		/// <summary>
		/// Setting i to -1 restarts the scan after each 100 ms sleep, so each loop ends only after
		/// a full pass finds nothing in progress. Clones are checked only after all original tasks
		/// have finished.
		/// </summary>
		public void ExecuteAllTasks_WaitForCompletion()
		{
			for (int i = 0; i < TaskList.Count; ++i)
			{
				Task task = TaskList[i];
				if (task.ExecuteInProgress())
				{
					Thread.Sleep(100);
					i = -1;
				}
			}
			for (int i = 0; i < ClonedTaskList.Count; ++i)
			{
				Task task = ClonedTaskList[i];
				if (task.ExecuteInProgress())
				{
					Thread.Sleep(100);
					i = -1;
				}
			}
		}
		public Task FindTask_ByDescription(string description)
		{
			string desc = description.ToLower();
			for (int i = 0; i < TaskList.Count; i++)
			{
				if (TaskList[i]["Description"].Value.ToLower()==desc) return TaskList[i];
			}
			return null;
		}
		/// <summary>
		/// True if the set's own parameters or any task changed; setting it pushes the same flag
		/// down to every task.
		/// </summary>
		public override bool ValuesChanged
		{
			get
			{
				if (base.ValuesChanged) return true;
				for (int i = 0; i < TaskList.Count; i++)
				{
					if (TaskList[i].ValuesChanged) return true;
				}
				return false;
			}
			set
			{
				for (int i = 0; i < TaskList.Count; i++) TaskList[i].ValuesChanged = value;
				base.ValuesChanged = value;
			}
		}

		private static System.Timers.Timer cpuUsageTimer=null;
		private static float m_CPUUsage_Total = 100;
		private static float m_CPUUsage_Process = 100;
		public static float CPUUsage_Total
		{
			get
			{
				// The first read of either property creates a one-second timer and takes a sample
				// at once; until a sample succeeds, both values stay at their initial 100.
				if (cpuUsageTimer == null)
				{
					cpuUsageTimer = new System.Timers.Timer(1000);
					cpuUsageTimer.Elapsed += new System.Timers.ElapsedEventHandler(cpuUsageTimer_Elapsed);
					cpuUsageTimer.Enabled = true;
					cpuUsageTimer.Start();
					GC.KeepAlive(cpuUsageTimer);
					cpuUsageTimer_Elapsed(null, null);
				}
				return m_CPUUsage_Total;
			}
		}
		public static float CPUUsage_ThisProcess
		{
			get
			{
				if (cpuUsageTimer == null)
				{
					cpuUsageTimer = new System.Timers.Timer(1000);
					cpuUsageTimer.Elapsed += new System.Timers.ElapsedEventHandler(cpuUsageTimer_Elapsed);
					cpuUsageTimer.Enabled = true;
					cpuUsageTimer.Start();
					GC.KeepAlive(cpuUsageTimer);
					cpuUsageTimer_Elapsed(null, null);
				}
				return m_CPUUsage_Process;
			}
		}
		static PerformanceCounter PerformanceCPU = null;
		static PerformanceCounter PerformanceProcess = null;
		/// <summary>
		/// Counters are created lazily and primed with one NextValue call, because the first
		/// reading of a rate counter is 0. If creating a counter fails it stays null, NextValue
		/// then throws, the catch swallows it and the previous figures remain.
		/// </summary>
		static void cpuUsageTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (PerformanceCPU == null) {
				try
				{
					PerformanceCPU = new PerformanceCounter();
					PerformanceCPU.CategoryName = "Processor";
					PerformanceCPU.CounterName = "% Processor Time";
					PerformanceCPU.InstanceName = "_Total";
					PerformanceCPU.NextValue();
				}
				catch
				{
				}
			}
			if (PerformanceProcess == null)
			{
				try
				{
					PerformanceProcess = new PerformanceCounter();
					PerformanceProcess.CategoryName = "Process";
					PerformanceProcess.CounterName = "% Processor Time";
					PerformanceProcess.InstanceName = Process.GetCurrentProcess().ProcessName;
					PerformanceProcess.NextValue();
				}
				catch
				{
				}
			}

			try
			{
				m_CPUUsage_Total = PerformanceCPU.NextValue();
				// Per-process processor time is summed over all cores, so it is divided by the
				// core count; for example, 150 on 4 cores gives 37.5.
				m_CPUUsage_Process = PerformanceProcess.NextValue() / Environment.ProcessorCount;
			}
			catch { }
		}
		/// <summary>
		/// Returns whether the stored activation code verifies; codiceStabile is passed by ref and
		/// may be changed by the check. When the code is valid, a LastUpdate in the future is
		/// reset, a web update is looked for at most once a day, and the license, possibly replaced
		/// by the update, is written back together with the code.
		/// </summary>
		public bool LicenseIsValid()
		{
			Parameter_License param = (Parameter_License)this[PARAM_LICENSE];
			string sCodiceAttivazione = param.Value_License;
			string codiceStabile = param.Value_FastHDDReference;

            Parameter_License.CLicenza licenza = new Parameter_License.CLicenza(sCodiceAttivazione);
			bool returnValue = licenza.VerificaLicenza(ref codiceStabile);

			if (returnValue)
			{
				if (param.Value_LastUpdate > DateTime.Now) param.Value_LastUpdate = DateTime.MinValue;
				if (param.Value_LastUpdate < DateTime.Now.AddDays(-1))
				{
					param.Value_LastUpdate = DateTime.Now;
					Parameter_License.CLicenza newLicenza;
					if (licenza.CercaAggiornamentoWeb(out newLicenza))
					{
						if (newLicenza != null) licenza = newLicenza;
					}
				}
				param.Value_License = licenza.ToXML();
				param.Value_FastHDDReference = codiceStabile;

			}
			return returnValue;
		}
	}
}
