/*
 * Tests the library without any window: a settings file holding every action type, how unknown
 * action types are dropped, the licence checks and a task run without a licence. Files go to fresh
 * folders from TestSupport.NewFolder. The licence-date checks run under the it-IT culture, which
 * is restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using SecureBackupLibrary;
using Xunit;

namespace SecureBackup.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void SettingsWithEveryActionTypeLoadBackWithTheirControllers()
        {
            string dir = TestSupport.NewFolder();
            string file = Path.Combine(dir, "settings.xml");
            // The list holds one instance of each action type; the tests below create new actions
            // from these instances' runtime types.
            Action__Base.CreateFullActionTypesList();
            Assert.Equal(22, Action__Base.FullActionTypesList.Count);

            TaskSet set = new TaskSet();
            Task first = TestSupport.NewTask(set, "Primo");
            Task second = TestSupport.NewTask(set, "Secondo");
            for (int i = 0; i < Action__Base.FullActionTypesList.Count; i++)
            {
                // Even indexes go to the first task and odd ones to the second, so with 22 types
                // each task holds 11 actions.
                Task owner = i % 2 == 0 ? first : second;
                // Each type is built through its constructor taking the owning task, so the
                // action's Parent is set at creation.
                Action__Base a = (Action__Base)Activator.CreateInstance(Action__Base.FullActionTypesList[i].GetType(), owner);
                owner.ActionList.Add(a);
            }
            // Gives one action a value of its own, to check that action parameters survive the
            // round trip.
            first.ActionList[0]["LastResult"].Value = "fatto";
            Assert.True(set.SaveSettings(file));

            TaskSet loaded = new TaskSet();
            Assert.True(loaded.LoadSettings(file));
            Assert.Equal(new[] { "Primo", "Secondo" }, loaded.TaskList.Select(t => t["Description"].Value));
            var types = loaded.TaskList.SelectMany(t => t.ActionList).Select(a => a.GetActionType()).ToList();
            // The types are compared sorted, because spreading them over two tasks changes their
            // order.
            Assert.Equal(Action__Base.FullActionTypesList.Select(a => a.GetActionType()).OrderBy(s => s), types.OrderBy(s => s));
            Assert.Equal("fatto", loaded.TaskList[0].ActionList[0]["LastResult"].Value);

            // Tasks, their actions and the set itself. Every visible parameter on any of them must
            // have a Windows Forms controller that reports the same parameter type.
            var objects = loaded.TaskList.Cast<ObjectWithParameters>().Concat(loaded.TaskList.SelectMany(t => t.ActionList)).Concat(new[] { loaded });
            foreach (Parameter p in objects.SelectMany(o => o.Parameters).Where(p => p.Visible))
            {
                IParameterController controller = Parameter.CreateSpecificWindowsFormController(p.Type);
                Assert.True(controller != null, p.Key + " (" + p.Type + ") has no controller");
                Assert.Equal(p.Type, controller.GetParameterType());
            }
        }

        [Fact]
        public void UnknownActionTypeIsDroppedAndReported()
        {
            string dir = TestSupport.NewFolder();
            string file = Path.Combine(dir, "settings.xml");
            // One action of an unknown type and one annotation.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><Config><Tasks><Task Description=\"T\"><Actions>" +
                "<Action Type=\"Nessuno\" /><Action Type=\"Annotation\" /></Actions></Task></Tasks></Config>");
            TaskSet set = new TaskSet();
            // Loading reports failure but keeps the known action, so the task still holds exactly
            // the annotation.
            Assert.False(set.LoadSettings(file));
            Assert.Equal("Annotation", set.TaskList[0].ActionList.Single().GetActionType());
            // A missing file also makes loading return false.
            Assert.False(new TaskSet().LoadSettings(Path.Combine(dir, "missing.xml")));
        }

        /// <summary>
        /// Builds a licence text holding a disk code and an expiry date at midnight, sets the
        /// reference field and a fresh last-update time, and returns the set's verdict.
        /// </summary>
        static bool Valid(string codiceHDD, DateTime scadenza, string reference)
        {
            TaskSet set = new TaskSet();
            Parameter_License param = (Parameter_License)set[TaskSet.PARAM_LICENSE];
            param.Value_License = "<RagioneSociale>Cliente</RagioneSociale><CodiceHD>" + codiceHDD + "</CodiceHD><DataScadenza><Y>" + scadenza.Year +
                "</Y><M>" + scadenza.Month + "</M><D>" + scadenza.Day + "</D><H>0</H><N>0</N><S>0</S></DataScadenza>";
            param.Value_FastHDDReference = reference;
            param.Value_LastUpdate = DateTime.Now;
            return set.LicenseIsValid();
        }

        [Fact]
        public void LicenceCheckRefusesExpiredForeignAndUnreadableCodes()
        {
            // Licence dates are read as dd/MM/yyyy, as on the Italian systems the program is made for.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The original culture is restored in finally, so later code on this thread is not
            // affected.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            try { CheckLicences(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        static void CheckLicences()
        {
            // Parsing the expiry tags of a licence 30 days ahead must give exactly that date.
            Assert.Equal(DateTime.Today.AddDays(30), new Parameter_License.CLicenza("<DataScadenza><Y>" + DateTime.Today.AddDays(30).Year + "</Y><M>" +
                DateTime.Today.AddDays(30).Month + "</M><D>" + DateTime.Today.AddDays(30).Day + "</D><H>0</H><N>0</N><S>0</S></DataScadenza>").DataScadenza);
            // Expired since yesterday.
            Assert.False(Valid("ABC123", DateTime.Today.AddDays(-1), ""));
            // A code that is not this machine's is refused even though it has not expired.
            Assert.False(Valid("ABC123", DateTime.Today.AddDays(30), ""));
            Assert.False(Valid("ABC123_BS", DateTime.Today.AddDays(30), "BIOS"));
            // Where no hardware serial can be read, an empty code must not match it.
            Assert.False(Valid("", DateTime.Today.AddDays(30), ""));
            Assert.False(Valid("", DateTime.Today.AddDays(30), "BIOS"));
            Assert.False(Valid("", DateTime.Today.AddDays(30), "CPU"));
            Assert.False(Valid("ERROR", DateTime.Today.AddDays(30), "/"));
        }

        [Fact]
        public void LicenceCheckRefusesAMissingLicenceAndTheTaskDoesNotRun()
        {
            // The task below is built directly on a new set whose licence is empty.
            string dir = TestSupport.NewFolder();
            TaskSet set = new TaskSet();
            Task task = TestSupport.NewTask(set, "Rifiutato");
            task.ActionList.Add(TestSupport.NewAction<Action_Log_WriteToFile>(task));
            Assert.False(set.LicenseIsValid());
            task.Execute();
            // Execute returns with no run in progress, so the refusal happens before anything
            // starts. The empty log shows that no action ran.
            Assert.False(task.ExecuteInProgress());
            Assert.Equal("Licenza non valida!", task["LastResult"].Value);
            Assert.Empty(task.LogList);
        }
    }
}
