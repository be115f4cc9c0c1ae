/*
 * Drives the program's main window through its private event handlers, which TestSupport reaches
 * by reflection, and then checks the settings file each step leaves behind. Each test gets a fresh
 * folder, made current in the constructor. WriteSettings seeds that folder with two tasks, and
 * Open shows a new form and handles its pending messages before any assertion runs. Handlers may
 * show modal message boxes, so Answer starts a timer that closes each box with a chosen result and
 * counts them. The last test calls the program's own Main by reflection to check the three
 * command-line run modes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SecureBackupLibrary;
using Xunit;

namespace SecureBackup.Tests
{
    /// <summary>
    /// The main window and the command line as the program joins them, under Xvfb, in a folder of
    /// the test's own holding settings.xml.
    /// </summary>
    public class GuiTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with its own empty
        /// folder.
        /// </summary>
        readonly string dir = TestSupport.NewFolder();
        /// <summary>
        /// Set by Open, which replaces it on each call. Dispose only disposes it if a test has not
        /// already closed or disposed it.
        /// </summary>
        MainForm form;

        public GuiTests()
        {
            // LastResult and the lastrun.txt check use relative paths, so they resolve here. The
            // tests that open the form after WriteSettings also expect it to find settings.xml in
            // this folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            // The watcher is stopped first, so no tick goes looking for boxes while the form is
            // being torn down.
            if (boxWatcher != null) boxWatcher.Dispose();
            if (form != null && !form.IsDisposed) form.Dispose();
        }

        /// <summary>
        /// Grid rows follow task order, each task row followed by its actions: 0 "Backup
        /// documenti", 1 disk test, 2 annotation, 3 "Pulizia", 4 file delete, and 5 send-mail when
        /// mail is true. That gives five visible rows without mail. "Backup documenti" is due every
        /// minute; "Pulizia" is due only at midnight on 1 January.
        /// </summary>
        void WriteSettings(bool mail = false)
        {
            TaskSet set = new TaskSet();
            // The settings test later expects this "1" to show in the file-manager controller.
            set[TaskSet.PARAM_FILE_MANAGER].Value = "1";
            Task first = TestSupport.NewTask(set, "Backup documenti");
            first[Task.PARAM_SCHEDULE].Value = "* * * * *";
            first.ActionList.Add(TestSupport.NewAction<Action_Test_Disk>(first, "Drive", "/"));
            first.ActionList.Add(TestSupport.NewAction<Action_Annotation>(first));
            Task second = TestSupport.NewTask(set, "Pulizia");
            second[Task.PARAM_SCHEDULE].Value = "0 0 1 1 *";
            second.ActionList.Add(TestSupport.NewAction<Action_FileDelete>(second));
            if (mail) second.ActionList.Add(TestSupport.NewAction<Action_Log_SendMail>(second));
            set.SaveSettings(Path.Combine(dir, "settings.xml"));
            // Saving writes each task's .info file, which marks a run going for 2 minutes: these
            // settings were saved earlier.
            foreach (string info in Directory.GetFiles(dir, "*.info")) File.SetLastWriteTime(info, DateTime.Now.AddMinutes(-5));
        }

        /// <summary>
        /// DoEvents handles the messages queued by showing the window, so the form is fully set up
        /// before a test reads it.
        /// </summary>
        void Open()
        {
            form = new MainForm();
            form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// The handler is called by name with a null sender and empty event args, so it must take
        /// the (object, EventArgs) signature. Pumping messages afterwards lets any follow-up work
        /// posted by the handler run.
        /// </summary>
        void Click(string handler)
        {
            TestSupport.Call(form, handler, null, EventArgs.Empty);
            Application.DoEvents();
        }

        /// <summary>
        /// Read on every tick, so a later Answer call changes the reply given by the same watcher.
        /// </summary>
        DialogResult answer;
        /// <summary>
        /// Reset by each Answer call, so assertions count only the boxes since the last call.
        /// </summary>
        int boxes;
        Timer boxWatcher;

        /// <summary>From now on answers every message box, as the user's click would, and counts them.</summary>
        void Answer(DialogResult result)
        {
            answer = result;
            boxes = 0;
            // Only one timer is made per test; later calls just change the answer and reset the
            // count.
            if (boxWatcher != null) return;
            // A Windows Forms timer ticks on the UI thread. A modal box keeps pumping messages, so
            // ticks still arrive while a handler waits inside the box.
            boxWatcher = new Timer { Interval = 100 };
            boxWatcher.Tick += (o, e) =>
            {
                // Once a box's DialogResult is set, it no longer matches the None filter, so each
                // box is counted once even if it is still open on the next tick.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox") && f.DialogResult == DialogResult.None);
                if (box == null) return;
                boxes++;
                // Setting DialogResult on a modal form closes it and returns that value to the
                // caller, just as a button click would.
                box.DialogResult = answer;
            };
            boxWatcher.Start();
        }

        /// <summary>
        /// Read from the form on every access, so after a second Open it refers to the new form's
        /// grid.
        /// </summary>
        DataGridView Table { get { return (DataGridView)TestSupport.Field(form, "tblObjects"); } }
        TaskSet Set { get { return (TaskSet)TestSupport.Field(form, "currentTaskSet"); } }

        /// <summary>
        /// Moves the grid's current cell and selection, then calls the form's selection handler
        /// directly, so the form's current task or action follows the chosen row.
        /// </summary>
        void Select(int row)
        {
            Table.CurrentCell = Table.Rows[row].Cells["colName"];
            Table.Rows[row].Selected = true;
            TestSupport.Call(form, "tblObjects_SelectionChanged", null, EventArgs.Empty);
            Application.DoEvents();
        }

        /// <summary>
        /// Rows hidden by a collapsed task are left out, so the count shows how many tasks are
        /// expanded.
        /// </summary>
        string[] VisibleNames()
        {
            return Table.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => Convert.ToString(r.Cells["colName"].Value)).ToArray();
        }

        [Fact]
        public void StartShowsTasksAndActionsAndCloseSavesTheLayout()
        {
            WriteSettings();
            Open();
            // Two task rows plus three action rows makes five.
            Assert.Equal(5, VisibleNames().Length);
            Assert.Equal("Pulizia", Convert.ToString(Set.TaskList[1]["Description"].Value));

            // A click on the icon collapses the task: its actions are hidden.
            Select(0);
            // Clicking the icon cell of row 0 collapses "Backup documenti": its two action rows
            // are hidden, so 5 − 2 = 3 rows stay visible.
            TestSupport.Call(form, "tblObjects_CellContentClick", null, new DataGridViewCellEventArgs(Table.Columns["colIcon"].Index, 0));
            Assert.Equal(3, VisibleNames().Length);

            form.WindowState = FormWindowState.Normal;
            form.Width = 700;
            // Closing the window writes the layout. The checks below expect the window state, the
            // width inside the size value, the collapsed flag and the column widths to be in the
            // file.
            form.Close();
            TaskSet saved = new TaskSet();
            saved.LoadSettings(Path.Combine(dir, "settings.xml"));
            Assert.Equal("normal", saved[TaskSet.PARAM_FORM_WINDOWSTATE].Value);
            Assert.Contains("700", saved[TaskSet.PARAM_FORM_SIZE].Value);
            Assert.Equal("1", saved.TaskList[0]["Collapsed"].Value);
            Assert.NotEqual("", saved[TaskSet.PARAM_COLUMNS_WIDTH].Value);

            // A new window reads that layout back, so it opens at width 700 with the first task
            // still collapsed.
            Open();
            Assert.Equal(700, form.Width);
            Assert.Equal(3, VisibleNames().Length);
        }

        [Fact]
        public void GeneralSettingsShowAgentLicenceFileManagerAndTempPath()
        {
            WriteSettings();
            Open();
            // The settings view fills flowLayoutPanel with the set's own parameter controllers;
            // the checks below look for the licence, service and temp-path controllers among them.
            Click("btnSettings_Click");
            Control panel = (Control)TestSupport.Field(form, "flowLayoutPanel");
            Assert.Contains(panel.Controls.Cast<Control>(), c => c is ParameterController_License && c.Visible);
            Assert.Contains(panel.Controls.Cast<Control>(), c => c is ParameterController_Service && c.Visible);
            Assert.Equal("1", Set[TaskSet.PARAM_FILE_MANAGER].Controller.GetValue());
            Assert.Contains(panel.Controls.Cast<Control>(), c => c == Set[TaskSet.PARAM_TEMP_PATH].Controller);
            // The CPU timer's handler is called directly instead of waiting for the timer to fire.
            Click("tmrCPU_Tick");
            Assert.StartsWith("CPU:", ((ToolStripItem)TestSupport.Field(form, "lblCPUUsage_Total")).Text);

            // An account whose password holds the separator keeps it.
            Control agent = (Control)Set[TaskSet.PARAM_SERVICE].Controller;
            ((RadioButton)agent.Controls.Find("optAccount", true)[0]).Checked = true;
            agent.Controls.Find("txtUtente", true)[0].Text = "backup";
            agent.Controls.Find("txtPassword", true)[0].Text = "pa|ss";
            // Saving writes the service account from the controller's fields. Reloading a new
            // TaskSet from the file then shows whether the separator inside the password survives
            // the round trip.
            Click("btnSave_Click");
            TaskSet saved = new TaskSet();
            saved.LoadSettings(Path.Combine(dir, "settings.xml"));
            Assert.Equal("backup", ((Parameter_Service)saved[TaskSet.PARAM_SERVICE]).Value_User);
            Assert.Equal("pa|ss", ((Parameter_Service)saved[TaskSet.PARAM_SERVICE]).Value_Password);
        }

        [Fact]
        public void AboutShowsWhatTheAssemblyStates()
        {
            string text = new AboutBox().Controls.Find("lblInfo", true)[0].Text;
            Assert.Contains("Copyright © Dalnevia", text);
            Assert.Contains("Sistema di backup dati Dalnevia", text);
        }

        [Fact]
        public void TheNewVersionLabelShowsOnlyANewerVersion()
        {
            // The stub serves whatever zip files are put in this folder. Their names carry the
            // release versions the window compares against its own.
            string releases = TestSupport.NewFolder();
            int port;
            System.Diagnostics.Process server = TestSupport.StartServerStub(releases, out port);
            try
            {
                // Pointing the default proxy at the stub sends requests made through WebRequest to
                // it, so the window's version check reads the folder above.
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:" + port);
                // The running program's version (here the test runner's) against the served zips.
                string[] current = Application.ProductVersion.Split('+')[0].Split('.');
                // For 1.4.2 this writes Secure_Backup_v1.3.99.zip, which is older than the running
                // version, so the label must stay hidden.
                File.WriteAllText(Path.Combine(releases, "Secure_Backup_v" + current[0] + "." + (int.Parse(current[1]) - 1) + ".99.zip"), "");
                Open();
                ToolStripItem label = (ToolStripItem)TestSupport.Field(form, "lblNewVersion");
                Assert.False(label.Visible);
                // The first window is disposed before Open replaces it; Dispose at the end handles
                // the second one.
                form.Dispose();

                // For 1.4.2 this adds v2.0.0, newer by major number, so the second window shows
                // the label naming that version.
                File.WriteAllText(Path.Combine(releases, "Secure_Backup_v" + (int.Parse(current[0]) + 1) + ".0.0.zip"), "");
                Open();
                label = (ToolStripItem)TestSupport.Field(form, "lblNewVersion");
                Assert.True(label.Visible);
                Assert.StartsWith("Disponibile la versione " + (int.Parse(current[0]) + 1) + ".0.0!", label.Text);
            }
            finally
            {
                // The stub is stopped and the proxy cleared even on failure, so later requests are
                // not sent to a closed port.
                server.Kill();
                System.Net.WebRequest.DefaultWebProxy = null;
            }
        }

        [Fact]
        public void WithoutSettingsItStartsEmptyAndShowsTheFirstNewTask()
        {
            // The fresh folder has no settings.xml, so the grid starts with no rows and the agent
            // label shows its unknown state.
            Open();
            Assert.Empty(VisibleNames());
            Assert.Equal("Stato agente sconosciuto", ((ToolStripItem)TestSupport.Field(form, "lblAgent")).Text);
            // Any box would be answered, so the count proves that creating the first task shows
            // none.
            Answer(DialogResult.OK);
            Click("btnTask_New_Click");
            Assert.Equal(0, boxes);
            Assert.Same(Set.TaskList[0], TestSupport.Field(form, "currentTask"));
        }

        [Fact]
        public void TasksAndActionsAreAddedCopiedMovedRemovedAndSaved()
        {
            WriteSettings();
            Open();
            // A new task is added to the two from the file, making three.
            Click("btnTask_New_Click");
            Assert.Equal(3, Set.TaskList.Count);

            // The first action of the second task moves up into the first task, and back.
            Select(Array.IndexOf(VisibleNames(), "Pulizia") + 1);
            // Moving a task's first action up places it last in the task above: the first task
            // goes from 2 to 3 actions, its Parent changes, and "Pulizia" is left empty.
            Click("btnAction_Up_Click");
            Assert.Equal(3, Set.TaskList[0].ActionList.Count);
            Assert.Same(Set.TaskList[0], Set.TaskList[0].ActionList[2].Parent);
            Assert.Empty(Set.TaskList[1].ActionList);
            // Row 3 is now that moved action (after the task row and its two original actions).
            // Moving it down returns it to "Pulizia" as the only action, with Parent set back.
            Select(3);
            Click("btnAction_Down_Click");
            Assert.Single(Set.TaskList[1].ActionList);
            Assert.Same(Set.TaskList[1], Set.TaskList[1].ActionList[0].Parent);

            // Row 1 is the first task's first action. Copying it adds a third action to the same
            // task, since the move back left two.
            Select(1);
            Click("btnAction_Copy_Click");
            Assert.Equal(3, Set.TaskList[0].ActionList.Count);
            // The copy of task 0 is expected right after the original, at index 1, with a prefixed
            // description and all three actions.
            Select(0);
            Click("btnTask_Copy_Click");
            Assert.Equal(4, Set.TaskList.Count);
            Assert.Equal("Copia di Backup documenti", Set.TaskList[1]["Description"].Value);
            Assert.Equal(3, Set.TaskList[1].ActionList.Count);

            // Saving and reloading must keep both the task count and each task's action count.
            Click("btnSave_Click");
            TaskSet saved = new TaskSet();
            saved.LoadSettings(Path.Combine(dir, "settings.xml"));
            Assert.Equal(Set.TaskList.Count, saved.TaskList.Count);
            Assert.Equal(Set.TaskList.Cast<Task>().Select(t => t.ActionList.Count), saved.TaskList.Cast<Task>().Select(t => t.ActionList.Count));
        }

        [Fact]
        public void MovingAnActionUpTwiceMovesTheSameAction()
        {
            WriteSettings();
            Open();
            // "Pulizia"'s first action, shown at row 4 (rows 0–2 are the first task and its
            // actions, row 3 is "Pulizia").
            Action__Base moved = Set.TaskList[1].ActionList[0];
            Select(4);
            // The first move makes it the last action of the first task; the second swaps it above
            // the annotation, to index 1. Both clicks act on the same action only if the selection
            // follows it after each move.
            Click("btnAction_Up_Click");
            Click("btnAction_Up_Click");
            Assert.Same(moved, Set.TaskList[0].ActionList[1]);
            Assert.Same(moved, Table.CurrentRow.Cells["colObj"].Value);
            Assert.Single(Table.SelectedRows);
        }

        [Fact]
        public void ExitAsksOnceAndKeepsTheCollapsedStateAfterATaskWasRemoved()
        {
            WriteSettings();
            Open();
            // The copy of the first task moves "Pulizia" down; removing it leaves a hidden row behind.
            Select(0);
            // The copy comes right after the first task, so the rows become: 0–2 first task, 3–5
            // copy, 6–7 "Pulizia". Row 3 is then the copy.
            Click("btnTask_Copy_Click");
            Select(3);
            // OK answers any confirmation asked by removing the task.
            Answer(DialogResult.OK);
            Click("btnTask_Remove_Click");
            Select(3);
            // After the removal, row 3 holds "Pulizia", and this click collapses it.
            TestSupport.Call(form, "tblObjects_CellContentClick", null, new DataGridViewCellEventArgs(Table.Columns["colIcon"].Index, 3));
            // Exit's single question is answered No. The test still expects the file to hold both
            // remaining tasks, with "Pulizia" collapsed.
            Answer(DialogResult.No);
            Click("btnExit_Click");
            Assert.Equal(1, boxes);
            Assert.True(form.IsDisposed);
            TaskSet saved = new TaskSet();
            saved.LoadSettings(Path.Combine(dir, "settings.xml"));
            Assert.Equal(new[] { "Backup documenti", "Pulizia" }, saved.TaskList.Cast<Task>().Select(t => t["Description"].Value));
            Assert.Equal("1", saved.TaskList[1]["Collapsed"].Value);
        }

        [Fact]
        public void AFailedSaveOnExitIsShownAndKeepsTheWindowOpen()
        {
            // A folder where settings.xml should be: the window starts empty and saving fails.
            Directory.CreateDirectory(Path.Combine(dir, "settings.xml", "x"));
            Open();
            // Yes answers every box. Exit asks once, the failed save shows a second box, so two
            // boxes are counted, the window stays open, and the set still counts as changed.
            Answer(DialogResult.Yes);
            Click("btnTask_New_Click");
            Click("btnExit_Click");
            Assert.Equal(2, boxes);
            Assert.False(form.IsDisposed);
            Assert.True(Set.ValuesChanged);
        }

        [Fact]
        public void AnEmptySpanningCellIsPainted()
        {
            // With no settings, the grid has no rows, so the added row is the only one.
            Open();
            DataGridView table = Table;
            table.Rows.Add();
            table.Rows[0].Cells["colName"].Tag = "colspan:3;";
            table.Rows[0].Cells["colName"].Value = null;
            // The test passes if drawing a spanning cell whose value is null does not throw.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(table.Width, table.Height))
                table.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, table.Width, table.Height));
        }

        [Fact]
        public void TheSmtpPortTypedIsSaved()
        {
            // With mail, row 5 is the send-mail action, the second action of "Pulizia".
            WriteSettings(true);
            Open();
            // Selecting the row shows the action's parameter controllers; the values are then
            // typed into the SMTP controller's own text boxes.
            Select(5);
            Control smtp = (Control)Set.TaskList[1].ActionList[1][Action_Log_SendMail.PARAM_MAIL_SMTP].Controller;
            smtp.Controls.Find("txtServer", true)[0].Text = "smtp.example";
            smtp.Controls.Find("txtPort", true)[0].Text = "2525";
            ((CheckBox)smtp.Controls.Find("chkAutenticazione", true)[0]).Checked = true;
            smtp.Controls.Find("txtPassword", true)[0].Text = "pa|ss";
            Click("btnSave_Click");
            TaskSet saved = new TaskSet();
            saved.LoadSettings(Path.Combine(dir, "settings.xml"));
            // Reading from the reloaded file checks what was saved, not what the live controller
            // holds. The port is expected back as a number and the password with its separator
            // intact.
            Parameter_SMTP server = (Parameter_SMTP)saved.TaskList[1].ActionList[1][Action_Log_SendMail.PARAM_MAIL_SMTP];
            Assert.Equal(2525, server.Value_Port);
            Assert.Equal("pa|ss", server.Value_Password);
            Assert.Equal("smtp.example", server.Value_Server);
        }

        [Fact]
        public void TheSmtpTestButtonSendsWithAnEmptyPassword()
        {
            int port;
            System.Text.StringBuilder received;
            // The server's port and the builder that collects what it receives come back through
            // the out parameters.
            System.Diagnostics.Process smtpServer = TestSupport.StartSmtpServer(out port, out received);
            try
            {
                WriteSettings(true);
                Open();
                Select(5);
                Action__Base mail = Set.TaskList[1].ActionList[1];
                mail["From"].Controller.SetValue("backup@example.com");
                mail["To"].Controller.SetValue("admin@example.com");
                Control smtp = (Control)mail[Action_Log_SendMail.PARAM_MAIL_SMTP].Controller;
                smtp.Controls.Find("txtServer", true)[0].Text = "127.0.0.1";
                smtp.Controls.Find("txtPort", true)[0].Text = port.ToString();
                ((CheckBox)smtp.Controls.Find("chkAutenticazione", true)[0]).Checked = true;
                // Authentication is on with a user but the password box is left empty, which is
                // the case under test.
                smtp.Controls.Find("txtUtente", true)[0].Text = "utente";
                Answer(DialogResult.OK);
                // The test button's handler belongs to the action, not the form, so it is called
                // on the action.
                TestSupport.Call(mail, "btnTest_Click", null, EventArgs.Empty);
                // Exactly one box, the outcome of the test send, is expected.
                Assert.Equal(1, boxes);
                // The server records what it received on its own thread, so the test waits before
                // reading. The lock guards the builder while that thread may still be writing.
                System.Threading.Thread.Sleep(1000);
                lock (received) Assert.Contains("Test parametri SMTP", received.ToString());
            }
            finally { smtpServer.Kill(); }
        }

        [Fact]
        public void EveryActionTypeIsOfferedAndCreatedForTheTask()
        {
            DialogActions dialog = new DialogActions();
            ListBox list = (ListBox)dialog.Controls.Find("lstActions", true)[0];
            // 22 action types, the same count the library's full list holds.
            Assert.Equal(22, list.Items.Count);
            Task task = new Task(new TaskSet());
            // With nothing selected in the list, no action is created.
            Assert.Null(dialog.GetNewActionOfSelectedType(task));
            // Items are the types' descriptions, so a type is picked through its description
            // constant.
            list.SelectedIndex = list.Items.IndexOf(Action_Log_Clear.ACTION_DESCRIPTION);
            Action__Base action = dialog.GetNewActionOfSelectedType(task);
            Assert.IsType<Action_Log_Clear>(action);
            Assert.Same(task, action.Parent);
        }

        [Fact]
        public void TheJumpBoxShowsBesideItsUnit()
        {
            WriteSettings();
            Open();
            // Row 1 is the disk-test action, the first action of the first task.
            Select(1);
            Control jump = (Control)Set.TaskList[0].ActionList[0]["JumpNActions"].Controller;
            NumericUpDown box = jump.Controls.Find("numValue", true).OfType<NumericUpDown>().Single();
            // A box narrower than this would hide its digits beside the unit label.
            Assert.True(box.Width > 20, "width " + box.Width);
            // A number beyond 32 bits, which the box allows, reads back the same.
            ((IParameterController)jump).SetValue("5000000000");
            Assert.Equal("5000000000", ((IParameterController)jump).GetValue());
        }

        [Fact]
        public void RunningTheSelectedTaskIsRefusedByTheLicence()
        {
            WriteSettings();
            Open();
            // Row 0 selects "Backup documenti" as the task to run.
            Select(0);
            Click("btnTask_Execute_Click");
            // The settings carry no licence, so the run stops with the refusal recorded in
            // LastResult.
            Assert.Equal("Licenza non valida!", Set.TaskList[0]["LastResult"].Value);
        }

        static void Main(params string[] args)
        {
            // Wrapping args in an object array passes it as Main's single string[] parameter,
            // instead of spreading it as the argument list.
            typeof(MainForm).Assembly.GetType("SecureBackup.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Reads the file again after each run, so it sees what the run wrote.
        /// </summary>
        static string LastResult(string task)
        {
            TaskSet saved = new TaskSet();
            saved.LoadSettings("settings.xml");
            return saved.FindTask_ByDescription(task)["LastResult"].Value;
        }

        [Fact]
        public void CommandLineRunsAllTheDueOrTheNamedTasks()
        {
            WriteSettings();
            // "--run-all" runs only the tasks due now: the every-minute task runs and is refused,
            // while "Pulizia" keeps its empty result. The arguments are also expected in
            // lastrun.txt.
            Main("--run-all");
            Assert.Equal("Licenza non valida!", LastResult("Backup documenti"));
            Assert.Equal("", LastResult("Pulizia"));
            Assert.Equal("--run-all", File.ReadAllText("lastrun.txt"));

            // Rewriting the settings clears the results of the previous run.
            WriteSettings();
            // "--run" runs only the task whose quoted name is given, even though "Pulizia" is not
            // due.
            Main("--run", "\"Pulizia\"");
            Assert.Equal("", LastResult("Backup documenti"));
            Assert.Equal("Licenza non valida!", LastResult("Pulizia"));

            WriteSettings();
            // "--run-inconditional" runs every task, whatever its schedule.
            Main("--run-inconditional");
            Assert.Equal("Licenza non valida!", LastResult("Backup documenti"));
            Assert.Equal("Licenza non valida!", LastResult("Pulizia"));
        }
    }
}
