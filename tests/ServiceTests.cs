/*
 * Drives the service class the way mono-service would: OnStart, the timer's callbacks and OnStop.
 * Reflection points its startup path and config file at a folder of the test's own. Event log
 * entries land in a folder under it, through MONO_EVENTLOG_TYPE, and EventLogText reads them back.
 * Fire calls the per-minute work with a chosen time, so a test decides when settings are checked
 * again. StartLongRun puts a task that is already running into the service's running list, to test
 * how an overlapping run is handled.
 */
using System;
using System.IO;
using System.Linq;
using Dalnevia.Collections.Generic;
using SecureBackupLibrary;
using Xunit;

namespace SecureBackup.Tests
{
    /// <summary>
    /// The service class as mono-service drives it (OnStart, the timer's work, OnStop), on a folder
    /// of the test's own.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        readonly string dir = TestSupport.NewFolder();
        readonly string eventLog;
        readonly SecureBackupService.Program service;

        public ServiceTests()
        {
            eventLog = Path.Combine(dir, "eventlog");
            // Set before the service is built, so Mono's event log writes every entry from then on
            // into this folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);
            service = new SecureBackupService.Program();
            // The service's folder is its own; here the test's folder stands in for it.
            TestSupport.Field(service, "STARTUP_PATH", dir + Path.DirectorySeparatorChar);
            // The settings file the service loads and watches.
            TestSupport.Field(service, "CONFIG_FULL_FILENAME", Path.Combine(dir, "settings.xml"));
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // Stopping the service is the same step mono-service takes before ending the process.
            TestSupport.Call(service, "OnStop");
            // mono-service ends the process after OnStop; here the service's timer is stopped with it.
            System.Threading.Timer timer = (System.Threading.Timer)TestSupport.Field(service, "timer");
            if (timer != null) timer.Dispose();
        }

        /// <summary>
        /// abortOld and logLevel are written as the task's parameter strings. unscheduledFirst puts
        /// a task that is never due ahead of the every-minute one.
        /// </summary>
        void WriteSettings(string abortOld = "0", string logLevel = "", bool unscheduledFirst = false)
        {
            TaskSet set = new TaskSet();
            // A task whose schedule was left empty matches no minute.
            if (unscheduledFirst) TestSupport.NewTask(set, "Mai")[Task.PARAM_SCHEDULE].Value = "";
            Task task = TestSupport.NewTask(set, "Ogni minuto");
            task[Task.PARAM_SCHEDULE].Value = "* * * * *";
            task[Task.PARAM_ABORT_OLD_RUNNING_TASK].Value = abortOld;
            task[Task.PARAM_LOGLEVEL].Value = logLevel;
            task.ActionList.Add(TestSupport.NewAction<Action_Annotation>(task));
            set.SaveSettings(Path.Combine(dir, "settings.xml"));
        }

        void Fire(DateTime now)
        {
            // Passing the time in lets a test step through minutes without waiting.
            TestSupport.Call(service, "timer_Fire", now);
        }

        string EventLogText()
        {
            // Mono's local event log stores entries under a folder per log. No folder yet means
            // nothing was logged, so "" is returned.
            string folder = Path.Combine(eventLog, "Application");
            return Directory.Exists(folder) ? string.Join("\n", Directory.GetFiles(folder).Select(File.ReadAllText)) : "";
        }

        [Fact]
        public void EachMinuteTheDueTaskStartsAndIsRefusedByTheLicence()
        {
            WriteSettings(unscheduledFirst: true);
            // The update folder holds a library, a version file and a release zip. After start-up
            // the library is expected in the service folder, and only the zip is expected to
            // remain.
            Directory.CreateDirectory(Path.Combine(dir, "update"));
            File.WriteAllText(Path.Combine(dir, "update", "nuovo.dll"), "nuovo");
            File.WriteAllText(Path.Combine(dir, "update", "versione.xml"), "<x/>");
            File.WriteAllText(Path.Combine(dir, "update", "Secure_Backup_v9.zip"), "zip");

            TestSupport.Call(service, "OnStart", new object[] { new string[0] });
            // One tick of the timer with a null state; this runs the due task.
            TestSupport.Call(service, "timer_TimerCallback", new object[] { null });

            // Each task's result is written to "task - <description>.info" in the service folder.
            string info = File.ReadAllText(Path.Combine(dir, "task - Ogni minuto.info"));
            Assert.Contains("Licenza non valida!", info);
            string log = EventLogText();
            Assert.Contains("Caricato nuovo file di configurazione", log);
            Assert.Contains("Avviato task 'Ogni minuto'", log);
            Assert.Contains("Terminato task 'Ogni minuto'", log);
            Assert.DoesNotContain("Avviato task 'Mai'", log);
            Assert.Equal("nuovo", File.ReadAllText(Path.Combine(dir, "nuovo.dll")));
            Assert.Equal(new[] { "Secure_Backup_v9.zip" }, Directory.GetFiles(Path.Combine(dir, "update")).Select(Path.GetFileName));
        }

        [Fact]
        public void UnchangedSettingsAreNotReloaded()
        {
            WriteSettings();
            DateTime now = DateTime.Now;
            // The first Fire loads the settings. A Fire one minute later, with the file unchanged,
            // must keep the same object.
            Fire(now);
            object loaded = TestSupport.Field(service, "taskSet");
            Fire(now.AddMinutes(1));
            Assert.Same(loaded, TestSupport.Field(service, "taskSet"));
            // A write time five minutes ahead counts as a change, so the next Fire loads a new
            // set.
            File.SetLastWriteTime(Path.Combine(dir, "settings.xml"), DateTime.Now.AddMinutes(5));
            Fire(now.AddMinutes(2));
            Assert.NotSame(loaded, TestSupport.Field(service, "taskSet"));
            // Nothing started by these Fires may still be running.
            Assert.Empty(((DynamicArray<Task>)TestSupport.Field(service, "runningTasks")).Cast<Task>().Where(t => t.ExecuteInProgress()));
        }

        Task StartLongRun()
        {
            TaskSet set = new TaskSet();
            Task running = TestSupport.NewTask(set, "Ogni minuto");
            // "sleep 3" keeps the run going for about three seconds, long enough for the Fire that
            // follows to find it still in progress.
            running.ActionList.Add(TestSupport.NewAction<Action_System_ExecuteCommand>(running, "Command", "sleep 3", "Wait", "1"));
            TestSupport.RunChain(running, false);
            ((DynamicArray<Task>)TestSupport.Field(service, "runningTasks")).Add(running);
            return running;
        }

        [Fact]
        public void ARunStillGoingIsWarnedAboutAtTheLevelChosen()
        {
            // Abort is off, and the log level is set to "1".
            WriteSettings("0", "1");
            Task running = StartLongRun();
            Fire(DateTime.Now);
            Assert.True(running.ExecuteInProgress());
            // The newest log entry of the old run must be the warning that it is still running.
            Log warning = running.LogList.Cast<Log>().Last();
            Assert.Contains("ancora in esecuzione", warning.Description);
            Assert.Equal(ELogLevel_Level.Warning, warning.Level);
            // With the old run kept, the new one must not have started, so no licence refusal may
            // be written to the info file.
            Assert.False(File.Exists(Path.Combine(dir, "task - Ogni minuto.info")) && File.ReadAllText(Path.Combine(dir, "task - Ogni minuto.info")).Contains("Licenza"));
        }

        [Fact]
        public void ARunStillGoingIsAbortedWhenChosen()
        {
            // With abort on, the old run is stopped before the due task starts again.
            WriteSettings("1");
            Task running = StartLongRun();
            Fire(DateTime.Now);
            Assert.False(running.ExecuteInProgress());
            Assert.True(running.Aborted, string.Join("\n", running.LogList.Cast<Log>().Select(l => l.Description)) + EventLogText());
            Assert.Contains("Task vecchio abortito", EventLogText());
            // The new run is the first task of the set the service loaded, refused for lack of a
            // licence.
            Task started = ((TaskSet)TestSupport.Field(service, "taskSet")).TaskList[0];
            Assert.Equal("Licenza non valida!", started["LastResult"].Value);
        }
    }
}
