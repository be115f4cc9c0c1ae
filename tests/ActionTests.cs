/*
 * Runs each kind of action through a real task chain. Each test checks the action's LastResult
 * text, the task's summary and log, and the files, mail, HTTP and process effects the action
 * leaves. Every test gets a fresh folder and a task from a set that uses file manager "1". Add
 * appends configured actions in call order, and Run executes the whole chain and returns one
 * action's result. Actions left unrun by a jump or an abort keep an empty LastResult, which the
 * tests use to see what was skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using SecureBackupLibrary;
using Xunit;

namespace SecureBackup.Tests
{
    /// <summary>
    /// Every action type, set up as the GUI sets it, run by a task's chain behind the licence with
    /// the ".NET" file manager.
    /// </summary>
    public class ActionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test has its own folder, set and
        /// task.
        /// </summary>
        readonly string dir = TestSupport.NewFolder();
        readonly TaskSet set = new TaskSet();
        readonly Task task;

        public ActionTests()
        {
            // Written before NewTask, so the task is created from a set that already holds the
            // file manager choice.
            set[TaskSet.PARAM_FILE_MANAGER].Value = "1";
            task = TestSupport.NewTask(set, "Azioni");
        }

        /// <summary>
        /// Three files, one of them in a subfolder. b.log is dated ten days back so that an age
        /// filter can tell it from the two new ones. Calling this again rewrites the same tree.
        /// </summary>
        string Src()
        {
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "aaa");
            File.WriteAllText(Path.Combine(src, "b.log"), "bbb");
            File.WriteAllText(Path.Combine(src, "sub", "c.txt"), "ccc");
            File.SetLastWriteTime(Path.Combine(src, "b.log"), DateTime.Now.AddDays(-10));
            return src;
        }

        /// <summary>
        /// keyValues alternate parameter name and value, for example "Path", src.
        /// </summary>
        T Add<T>(params string[] keyValues) where T : Action__Base
        {
            T action = TestSupport.NewAction<T>(task, keyValues);
            task.ActionList.Add(action);
            return action;
        }

        /// <summary>
        /// Every call runs the entire chain, not just the given action; with no action given, the
        /// last action's result is returned.
        /// </summary>
        string Run(Action__Base action = null)
        {
            TestSupport.RunChain(task);
            return (action ?? task.ActionList.Last())["LastResult"].Value;
        }

        static string[] Names(string folder)
        {
            // Paths are made relative to folder, dropping its separator too, and then sorted, so
            // sub/c.txt shows with the platform's separator.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void AnnotationLogsAndTheSummaryCountsLevels()
        {
            Add<Action_Annotation>("Text", "nota");
            Add<Action_Test_RemoteDisk>("Drive", "Z:\\");
            // The annotation is normal and the remote-disk check on Z:\ is critical, which gives
            // the summary one of each.
            string result = Run(task.ActionList[0]);
            Assert.Contains("Annotation", result);
            Assert.Equal("Risultati: 1 Critico - 1 Normale", task["LastResult"].Value);
            Assert.NotEqual("", task["LastRun"].Value);
        }

        [Fact]
        public void LogClearEmptiesTheTaskLog()
        {
            Add<Action_Annotation>();
            Add<Action_Log_Clear>();
            Assert.Contains("Log cancellati", Run());
            // The annotation's entry, logged before the clear, must be gone from the task log.
            Assert.DoesNotContain(task.LogList.Cast<Log>(), l => l.Description == "Annotation");
        }

        [Fact]
        public void LogToFileWritesTheLogAndAppendsOrOverwrites()
        {
            Add<Action_Annotation>();
            Add<Action_Log_WriteToFile>("DestinationPath", Path.Combine(dir, "logs"), "DestinationFile", "task.log", "Overwrite", "0", "Level", "0.0");
            Assert.Contains("Log salvato correttamente", Run());
            string first = File.ReadAllText(Path.Combine(dir, "logs", "task.log"));
            Assert.Contains("Annotation", first);
            // With Overwrite 0, a second run appends, so the file grows.
            Run();
            Assert.True(File.ReadAllText(Path.Combine(dir, "logs", "task.log")).Length > first.Length);
            task.ActionList[1]["Overwrite"].Value = "1";
            Run();
            // With Overwrite 1, the file is rewritten with one run's log; 200 characters of slack
            // allow one run's text to differ a little from another's.
            Assert.True(File.ReadAllText(Path.Combine(dir, "logs", "task.log")).Length <= first.Length + 200);
        }

        [Fact]
        public void LogMailDeliversWithPlaceholdersAndAttachment()
        {
            int port;
            StringBuilder received;
            File.WriteAllText(Path.Combine(dir, "allegato.txt"), "contenuto allegato");
            // A local SMTP server that gathers the text it receives in received on another thread,
            // hence the lock below.
            Process smtp = TestSupport.StartSmtpServer(out port, out received);
            try
            {
                Add<Action_Test_FileCounter>("Path", Src());
                Action_Log_SendMail mail = Add<Action_Log_SendMail>("From", "backup@example.com", "To", "admin@example.com",
                    "Subject", "Contati [FILE_COUNTER_1] [MAX_LOG_LEVEL]", "Message", "Primo: [ACTION_RESULT_1] è",
                    "Attachment", Path.Combine(dir, "allegato.txt"));
                Parameter_SMTP server = (Parameter_SMTP)mail["SMTP"];
                server.Value_Server = "127.0.0.1";
                server.Value_Port = port;
                // [FILE_COUNTER_1] becomes 3, the files the first action counted, and
                // [MAX_LOG_LEVEL] is Normale here.
                Assert.Contains("EMail inviata correttamente", Run());
                // Gives the server time to take in the whole message after the client's send
                // returns.
                Thread.Sleep(1000);
                string text;
                lock (received) text = received.ToString();
                Assert.Contains("Subject: Contati 3 Normale", text);
                Assert.Contains("allegato.txt", text);
                Assert.Contains("admin@example.com", text);
                // Accented letters travel in a transfer encoding that carries them.
                Assert.Contains("=C3=A8", text);
            }
            finally { smtp.Kill(); }
        }

        [Fact]
        public void LogMailWithoutServerIsCritical()
        {
            Action_Log_SendMail mail = Add<Action_Log_SendMail>("From", "backup@example.com", "To", "admin@example.com");
            ((Parameter_SMTP)mail["SMTP"]).Value_Server = "127.0.0.1";
            ((Parameter_SMTP)mail["SMTP"]).Value_Port = TestSupport.FreePort();
            // The port is free with no server on it, so the send fails and the action is critical.
            Assert.Contains("EMail NON inviata", Run());
            Assert.StartsWith("Risultati: 1 Critico", task["LastResult"].Value);
        }

        [Fact]
        public void FileCopyCopiesWithMaskAgeAndRecursionFilters()
        {
            string src = Src();
            string dst = Path.Combine(dir, "dst");
            Action_FileCopy copy = Add<Action_FileCopy>("SourcePath", src, "DestinationPath", dst);
            // A recursive copy with no filters takes all 3 files.
            Assert.Contains("Files copiati:3 (su:3)", Run());
            Assert.Equal(new[] { "a.txt", "b.log", "sub/c.txt" }, Names(dst));

            // The destination is emptied between runs, so each listing shows only one run's
            // copies.
            Directory.Delete(dst, true);
            // Non-recursive with *.txt: sub/c.txt is out of reach and b.log is filtered out, which
            // leaves a.txt.
            copy["Recursive"].Value = "0";
            copy["FilterFilenameInclude"].Value = "*.txt";
            Run();
            Assert.Equal(new[] { "a.txt" }, Names(dst));

            Directory.Delete(dst, true);
            copy["Recursive"].Value = "1";
            copy["FilterFilenameInclude"].Value = "";
            copy["FilterFilenameExclude"].Value = "*.txt";
            Run();
            Assert.Equal(new[] { "b.log" }, Names(dst));

            Directory.Delete(dst, true);
            copy["FilterFilenameExclude"].Value = "";
            // The minimum-age filter passes only b.log, which is ten days old, and [YEAR] in the
            // destination becomes the current year's folder.
            copy["FilterMinAge"].Value = "0|5d";
            copy["DestinationPath"].Value = Path.Combine(dst, "[YEAR]");
            Run();
            Assert.Equal(new[] { DateTime.Now.Year + "/b.log" }, Names(dst));
        }

        [Fact]
        public void FileCopyWithoutDestinationFolderFails()
        {
            // With CreateDestination 0 the missing folder is not made, so the copy is critical and
            // the folder still doesn't exist.
            Add<Action_FileCopy>("SourcePath", Src(), "DestinationPath", Path.Combine(dir, "manca"), "CreateDestination", "0");
            Run();
            Assert.StartsWith("Risultati: 1 Critico", task["LastResult"].Value);
            Assert.False(Directory.Exists(Path.Combine(dir, "manca")));
        }

        [Fact]
        public void FileMoveMovesTheFiles()
        {
            string src = Src();
            string dst = Path.Combine(dir, "dst");
            Add<Action_FileMove>("SourcePath", src, "DestinationPath", dst);
            Assert.Contains("Files spostati:3 (su:3)", Run());
            Assert.Equal(new[] { "a.txt", "b.log", "sub/c.txt" }, Names(dst));
            // Names lists files only, so an empty sub folder left behind does not fail this check.
            Assert.Empty(Names(src));
        }

        [Fact]
        public void FileDeleteDeletesTheFilteredFiles()
        {
            string src = Src();
            // *.txt reaches into sub too: a.txt and sub/c.txt, 2 files.
            Add<Action_FileDelete>("Path", src, "FilterFilenameInclude", "*.txt");
            Assert.Contains("Eliminati 2 files", Run());
            Assert.Equal(new[] { "b.log" }, Names(src));
        }

        [Fact]
        public void FileDeleteSyncDeletesWhatTheReferenceLacks()
        {
            string src = Src();
            string reference = Path.Combine(dir, "ref");
            Directory.CreateDirectory(reference);
            File.WriteAllText(Path.Combine(reference, "a.txt"), "aaa");
            // The reference holds only a.txt, so b.log and sub/c.txt, 2 files, are deleted from
            // src.
            Add<Action_FileDeleteSync>("Path", src, "PathReference", reference);
            Assert.Contains("File eliminati:2", Run());
            Assert.Equal(new[] { "a.txt" }, Names(src));
        }

        [Fact]
        public void FileCompressZipsPlainWithPasswordAndSplit()
        {
            string src = Src();
            string zipDir = Path.Combine(dir, "zip");
            Action_FileCompress zip = Add<Action_FileCompress>("SourcePath", src, "DestinationPath", zipDir, "DestinationFile", "backup.zip");
            Assert.Contains("Compressi 3 files", Run());
            using (ZipFile z = new ZipFile(Path.Combine(zipDir, "backup.zip")))
                Assert.Equal(3, z.Cast<ZipEntry>().Count(en => en.IsFile));

            File.Delete(Path.Combine(zipDir, "backup.zip"));
            // The same archive with a password: the entries are encrypted and test clean only with
            // the password set.
            zip["CompressionPassword"].Value = "segreta";
            Run();
            using (ZipFile z = new ZipFile(Path.Combine(zipDir, "backup.zip")))
            {
                ZipEntry entry = z.Cast<ZipEntry>().First(en => en.IsFile);
                Assert.True(entry.IsCrypted);
                z.Password = "segreta";
                Assert.True(z.TestArchive(true));
            }

            foreach (string f in Directory.GetFiles(zipDir)) File.Delete(f);
            zip["CompressionPassword"].Value = "";
            // Seeded random bytes don't compress, so two 5000-byte files far exceed the 1 KB split
            // size and force at least two volumes named backup.0*.zip.
            byte[] noise = new byte[5000];
            new Random(1).NextBytes(noise);
            File.WriteAllBytes(Path.Combine(src, "grande.bin"), noise);
            // Reversing the bytes gives a second file with different content that is just as hard
            // to compress.
            File.WriteAllBytes(Path.Combine(src, "grande2.bin"), Enumerable.Reverse(noise).ToArray());
            ((Parameter_Size)zip["SplitSize"]).Value = "1 KB";
            Run();
            // The file list goes in the failure message, so a failed count shows what was written.
            Assert.True(Directory.GetFiles(zipDir, "backup.0*.zip").Length >= 2, string.Join(",", Directory.GetFiles(zipDir)));
        }

        [Fact]
        public void FileCounterCountsAndJumpsOnTheCheck()
        {
            // 3 files is less than 5, so the check holds: the next action, the annotation, is
            // skipped, while the log clear still runs.
            Add<Action_Test_FileCounter>("Path", Src(), "CheckMode", "lessthan", "Number", "5", "LogLevel", "1", "JumpNActions", "1");
            Add<Action_Annotation>();
            Add<Action_Log_Clear>();
            Run();
            Assert.Contains("Presenti 3 files", task.ActionList[0]["LastResult"].Value);
            Assert.Contains("Salto le prossime 1 azioni", task.ActionList[0]["LastResult"].Value);
            Assert.Equal("", task.ActionList[1]["LastResult"].Value);
            Assert.Contains("Log cancellati", task.ActionList[2]["LastResult"].Value);
        }

        [Fact]
        public void InfoFileTellsWhetherTheFileExists()
        {
            string src = Src();
            Add<Action_Test_File>("File", Path.Combine(src, "a.txt"));
            // manca.txt is absent, so notexists holds and the annotation after it is skipped.
            Add<Action_Test_File>("File", Path.Combine(src, "manca.txt"), "CheckMode", "notexists", "LogLevel", "2", "JumpNActions", "1");
            Add<Action_Annotation>();
            Run();
            Assert.Contains("esiste", task.ActionList[0]["LastResult"].Value);
            Assert.Contains("Salto le prossime 1 azioni", task.ActionList[1]["LastResult"].Value);
            Assert.Equal("", task.ActionList[2]["LastResult"].Value);
        }

        [Fact]
        public void DiskInfoReadsTheFreeSpaceOfRoot()
        {
            // The root's free space is above 0 GB, so the check holds and the jump is logged.
            Add<Action_Test_Disk>("Drive", "/", "CheckMode", "greaterthan", "FreeSpaceWarning", "0", "FreeSpaceWarningUM", "gb", "LogLevel", "1", "JumpNActions", "1");
            Assert.Contains("Spazio libero su disco /", Run());
            Assert.Contains("Salto le prossime 1 azioni", task.ActionList[0]["LastResult"].Value);
        }

        [Fact]
        public void InfoHttpFindsKeysAndClosesItsConnections()
        {
            int port = TestSupport.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Serves one fixed page per request. GetContext throws once Stop is called, and the
            // empty catch absorbs that; IsBackground keeps the thread from holding the process
            // open.
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("<html>Backup OK</html>");
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
            try
            {
                // Three requests to one host, bounded below 30 seconds: a call left waiting on an
                // unclosed earlier connection would show as a stall.
                for (int i = 0; i < 3; i++)
                    Add<Action_Test_HTTP>("Url", "http://127.0.0.1:" + port + "/stato", "CheckMode", "keys_ok", "Keys", "[backup ok]", "LogLevel", "1", "JumpNActions", "0");
                // The minus sign negates a key, as the keys' description says.
                Add<Action_Test_HTTP>("Url", "http://127.0.0.1:" + port + "/stato", "CheckMode", "keys_ok", "Keys", "-[errore]", "LogLevel", "1", "JumpNActions", "0");
                Stopwatch watch = Stopwatch.StartNew();
                Run();
                Assert.True(watch.Elapsed.TotalSeconds < 30);
                foreach (Action__Base a in task.ActionList) Assert.DoesNotContain("Critico", a["LastResult"].Value);
                // The third summary entry of the log must name the key found, compared in lower
                // case because the page writes it as Backup OK.
                Assert.Contains("backup ok", task.LogList.Cast<Log>().Where(l => l.Detail == ELogLevel_Detail.Summary).ElementAt(2).Description.ToLower());
                Assert.StartsWith("Chiavi verificate", task.LogList.Cast<Log>().Last(l => l.Detail == ELogLevel_Detail.Summary).Description);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void InfoPingReachesLoopback()
        {
            Add<Action_Test_Ping>("RemotePC", "127.0.0.1");
            Assert.Contains("Ping 127.0.0.1:", Run());
        }

        [Fact]
        public void InfoCheckProcessFindsAProcessByName()
        {
            Process sleeper = TestSupport.StartOwnProcess("sbcheckproc", 30);
            try
            {
                // The process exists, so the first check skips the annotation right after it.
                Add<Action_Test_CheckProcess>("ProcessName", "sbcheckproc", "CheckMode", "exist", "LogLevel", "1", "JumpNActions", "1");
                Add<Action_Annotation>();
                // The owner check reads the process token through advapi32 (Windows): here no owner
                // is read, so no user matches and nothing is skipped.
                Add<Action_Test_CheckProcess>("ProcessName", "sbcheckproc", "CheckMode", "exist_usr_is", "UserName", Environment.UserName, "LogLevel", "1", "JumpNActions", "1");
                Add<Action_Annotation>();
                Run();
                Assert.Contains("Salto le prossime 1 azioni", task.ActionList[0]["LastResult"].Value);
                Assert.Equal("", task.ActionList[1]["LastResult"].Value);
                Assert.DoesNotContain("Salto", task.ActionList[2]["LastResult"].Value);
                Assert.NotEqual("", task.ActionList[3]["LastResult"].Value);
            }
            finally { sleeper.Kill(); }
        }

        [Fact]
        public void RemoteDiskInfoReachesKernel32()
        {
            Add<Action_Test_RemoteDisk>("Drive", "\\\\server\\share");
            Assert.Contains("GetDiskFreeSpaceEx", Run());
        }

        [Fact]
        public void TestTaskLogStateJumpsOnTheMatchingState()
        {
            // The unreachable share makes the log critical. The level-2 state check matches that
            // and skips the annotation; the level-0 check does not, so the log clear runs.
            Add<Action_Test_RemoteDisk>("Drive", "\\\\server\\share");
            Add<Action_Test_TaskLogState>("LogLevel", "2", "JumpNActions", "1");
            Add<Action_Annotation>();
            Add<Action_Test_TaskLogState>("LogLevel", "0", "JumpNActions", "1");
            Add<Action_Log_Clear>();
            Run();
            Assert.Contains("Stato rilevato: Critico - Salto le prossime 1 azioni", task.ActionList[1]["LastResult"].Value);
            Assert.Equal("", task.ActionList[2]["LastResult"].Value);
            Assert.DoesNotContain("Salto", task.ActionList[3]["LastResult"].Value);
            Assert.Contains("Log cancellati", task.ActionList[4]["LastResult"].Value);
        }

        [Fact]
        public void ExecuteCommandRunsThroughTheCommandInterpreterAndLogsItsOutput()
        {
            string marker = Path.Combine(dir, "fatto.txt");
            // && works only through a command interpreter. The marker file proves the first
            // command ran, and the logged uscita proves the output is captured.
            Add<Action_System_ExecuteCommand>("Command", "echo eseguito > " + marker + " && echo uscita", "Wait", "1");
            Assert.Contains("eseguito", Run());
            Assert.True(File.Exists(marker));
            Assert.Contains(task.LogList.Cast<Log>(), l => l.Description.Contains("uscita"));
        }

        [Fact]
        public void KillProcessEndsAProcessOfOurOwn()
        {
            Process sleeper = TestSupport.StartOwnProcess("sbkillproc", 60);
            Add<Action_System_KillProcess>("ProcessName", "sbkillproc");
            // Exactly one process by that name is killed, and it must exit within 5 seconds.
            Assert.Contains("uccisi:1", Run());
            Assert.True(sleeper.WaitForExit(5000));
        }

        [Fact]
        public void ConnectAndDisconnectFolderGoThroughNetUse()
        {
            // No share is reachable, so the test checks only that the unit appears in the result
            // and that the NET command is logged.
            Add<Action_System_ConnectFolder>("Unit", "X:", "Path", "\\\\server\\share");
            Add<Action_System_DisconnectFolder>("Unit", "X:");
            Run();
            Assert.Contains("X:", task.ActionList[1]["LastResult"].Value);
            Assert.Contains(task.LogList.Cast<Log>(), l => l.Description.Contains("NET"));
        }

        [Fact]
        public void AbortRunsOnlyTheLogActionsLeft()
        {
            Add<Action_Annotation>();
            Add<Action_System_ExecuteCommand>("Command", "sleep 2", "Wait", "1");
            Add<Action_Annotation>();
            Add<Action_Log_Clear>();
            Add<Action_Log_WriteToFile>("DestinationPath", dir, "DestinationFile", "abort.log");
            // The abort comes 700 ms in, while sleep 2 is still running. The annotation and log
            // clear after it stay unrun, and only the write to file still executes.
            new Thread(() => { Thread.Sleep(700); task.ExecuteAbort(); }).Start();
            Run();
            Assert.Equal("", task.ActionList[2]["LastResult"].Value);
            Assert.Equal("", task.ActionList[3]["LastResult"].Value);
            Assert.Contains("Log salvato correttamente", task.ActionList[4]["LastResult"].Value);
        }

        /// <summary>An action whose work throws out of Execute.</summary>
        class FailingAction : Action_Annotation
        {
            public FailingAction(Task parent) : base(parent) { }
            /// <summary>
            /// The thrown message becomes the action's critical result, and the chain goes on with
            /// the next action.
            /// </summary>
            public override void Execute(object sender, System.ComponentModel.DoWorkEventArgs e) { throw new IOException("disco assente"); }
        }

        [Fact]
        public void AnExceptionOutOfAnActionIsItsCriticalResult()
        {
            Add<FailingAction>();
            Add<Action_Annotation>();
            Assert.Contains("disco assente", Run(task.ActionList[0]));
            Assert.StartsWith("Risultati: 1 Critico", task["LastResult"].Value);
            Assert.Contains("Annotation", task.ActionList[1]["LastResult"].Value);
        }
    }
}
