using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using SecureBackupLibrary;

// Tests share the process's current folder (the programs read settings.xml from it): one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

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

        /// <summary>The repository's folder (stubs/ and the built programs are found from it).</summary>
        public static string RepoRoot()
        {
            string d = Path.GetDirectoryName(typeof(TestSupport).Assembly.Location);
            while (!Directory.Exists(Path.Combine(d, "stubs"))) d = Path.GetDirectoryName(d.TrimEnd(Path.DirectorySeparatorChar));
            return d;
        }

        public static int FreePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Starts the update and licence server stub on a free port, serving the zips of a folder.</summary>
        public static System.Diagnostics.Process StartServerStub(string zipFolder, out int port)
        {
            port = FreePort();
            var psi = new System.Diagnostics.ProcessStartInfo("/usr/bin/python3", "\"" + Path.Combine(RepoRoot(), "stubs", "update_server.py") + "\" " + port + " \"" + zipFolder + "\"");
            psi.UseShellExecute = false;
            var server = System.Diagnostics.Process.Start(psi);
            for (int i = 0; i < 50; i++)
            {
                try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) break; }
                catch { Thread.Sleep(100); }
            }
            return server;
        }

        /// <summary>Debian's aiosmtpd on a free loopback port; what it receives is collected.</summary>
        public static System.Diagnostics.Process StartSmtpServer(out int port, out System.Text.StringBuilder received)
        {
            port = FreePort();
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            var smtp = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port)
            { UseShellExecute = false, RedirectStandardOutput = true });
            smtp.OutputDataReceived += (s, e) => { lock (text) text.AppendLine(e.Data); };
            smtp.BeginOutputReadLine();
            Thread.Sleep(1500);
            received = text;
            return smtp;
        }

        /// <summary>A process of the test's own, found by a name that no other process has.</summary>
        public static System.Diagnostics.Process StartOwnProcess(string name, int seconds)
        {
            string exe = Path.Combine(NewFolder(), name);
            File.Copy("/bin/sleep", exe);
            System.Diagnostics.Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            return System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe, seconds.ToString()) { UseShellExecute = false });
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static object Field(object target, string field, object value = null)
        {
            FieldInfo info = target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (value != null) info.SetValue(target, value);
            return info.GetValue(target);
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
        public static void RunChain(Task task, bool wait = true)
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
            if (!wait) return;
            DateTime limit = DateTime.Now.AddSeconds(120);
            while (task.ExecuteInProgress() && DateTime.Now < limit) Thread.Sleep(20);
        }
    }
}
