using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using SecureBackupLibrary;

namespace SecureBackup.Tests
{
    /// <summary>
    /// Shared helpers: a working folder of the test's own, and the task's run chain started
    /// behind the licence check (what Task.Execute does once the licence is valid).
    /// </summary>
    public static class TestSupport
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sbtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Task NewTask(TaskSet set, string description, params Action__Base[] actions)
        {
            Task task = new Task(set);
            task[Task.PARAM_DESCRIPTION].Value = description;
            foreach (Action__Base a in actions) { a.Parent = task; task.ActionList.Add(a); }
            set.TaskList.Add(task);
            return task;
        }

        public static T NewAction<T>(Task task, params string[] keyValues) where T : Action__Base
        {
            T action = (T)Activator.CreateInstance(typeof(T), task);
            for (int i = 0; i + 1 < keyValues.Length; i += 2) action[keyValues[i]].Value = keyValues[i + 1];
            return action;
        }

        /// <summary>Runs the task's actions through Execute_Next, as Task.Execute does after the licence.</summary>
        public static void RunChain(Task task)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            BackgroundWorker bw = (BackgroundWorker)typeof(Task).GetField("bw", flags).GetValue(task);
            MethodInfo next = typeof(Task).GetMethod("Execute_Next", flags);
            bw.RunWorkerCompleted += (RunWorkerCompletedEventHandler)Delegate.CreateDelegate(typeof(RunWorkerCompletedEventHandler), task, next);
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            task.Aborted = false;
            task.LogList.Clear();
            next.Invoke(task, new object[] { null, null });
            DateTime limit = DateTime.Now.AddSeconds(120);
            while (task.ExecuteInProgress() && DateTime.Now < limit) Thread.Sleep(20);
        }
    }
}
