/*
 * Main reads the command-line switches in order and acts on the first run switch it finds.
 * --run-inconditional starts every task, --run-all or -r starts the scheduled ones, and --run
 * followed by a description executes one matching task. Each of these loads settings.xml, saves it
 * after the tasks start and again once they finish, and skips the GUI. An --updater- switch only
 * shows a message about an update result. The GUI opens when no run switch has cleared rungui.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SecureBackup
{
    static class Program
    {
        /// <summary>
        /// The digits after this prefix are parsed as a resultValues member; for example
        /// "--updater-2" gives 2, which is NienteDaAggiornare.
        /// </summary>
        private const string updatercommand = "--updater-";

        /// <summary>
        /// Members carry the implicit values 0 to 3 in declaration order, and the updater switch
        /// relies on this numbering.
        /// </summary>
        private enum resultValues
        {
            FallimentoNelDownload,
            FallimentoNellAggiornamento,
            NienteDaAggiornare,
            AggiornamentoEseguito
        }

        /// <summary>A failed run from the command line: recorded in lastrun.txt, as a GUI crash is, and in the exit code.</summary>
        private static void Failed(Exception ex)
        {
            File.WriteAllText("lastrun.txt", ex.ToString());
            Environment.ExitCode = 1;
        }

        /// <summary>The main entry-point for the application.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only the three run switches clear this flag, so after an --updater- message the GUI
            // still opens.
            bool rungui = true;

            if (args != null)
            {
                string argomenti = String.Join("", args);

                // Every start overwrites lastrun.txt with the arguments joined without separators,
                // so "--run" "Daily" is recorded as "--runDaily". The relative path resolves
                // against the working directory.
                File.WriteAllText("lastrun.txt", argomenti);

                for (int i = 0; i < args.Length; i++)
                {

                    if (args[i] == "--run-inconditional")
                    {
                        // The flag is cleared before the settings file is checked, so a missing
                        // settings.xml ends the run silently, with no tasks and no GUI.
                        rungui = false;
                        try
                        {
                            if (File.Exists(@"settings.xml"))
                            {
                                SecureBackupLibrary.TaskSet backup = new SecureBackupLibrary.TaskSet();
                                backup.LoadSettings(@"settings.xml");

                                // Settings are written once after the tasks start and again after
                                // they finish, so the state the TaskSet holds at each stage is
                                // persisted.
                                backup.ExecuteAllTasks_StartAll();
                                backup.SaveSettings(@"settings.xml");

                                backup.ExecuteAllTasks_WaitForCompletion();
                                backup.SaveSettings(@"settings.xml");
                            }
                        }
                        catch (Exception ex)
                        {
                            Failed(ex);
                        }
                        // Leaving the loop here means any switches after this one are never
                        // examined.
                        break;
                    }
                    else if (args[i] == "--run-all" || args[i] == "-r")
                    {
                        rungui = false;
                        try
                        {
                            if (File.Exists(@"settings.xml"))
                            {
                                SecureBackupLibrary.TaskSet backup = new SecureBackupLibrary.TaskSet();
                                backup.LoadSettings(@"settings.xml");

                                backup.ExecuteAllTasks_StartScheduled();
                                backup.SaveSettings(@"settings.xml");

                                backup.ExecuteAllTasks_WaitForCompletion();
                                backup.SaveSettings(@"settings.xml");
                            }
                        }
                        catch (Exception ex)
                        {
                            Failed(ex);
                        }
                        break;
                    }
                    else if (args[i] == "--run")
                    {
                        // A trailing --run with no description leaves rungui set, so the GUI opens
                        // instead.
                        if (i + 1 < args.Length)
                        {
                            rungui = false;
                            try
                            {
                                if (File.Exists(@"settings.xml"))
                                {
                                    SecureBackupLibrary.TaskSet backup = new SecureBackupLibrary.TaskSet();
                                    backup.LoadSettings(@"settings.xml");

                                    // Quotes are removed, and the result must then equal the
                                    // Description value exactly.
                                    string desc = args[i + 1].Replace("\"", "");

                                    for (int j = 0; j < backup.TaskList.Count; j++)
                                    {
                                        // Only the first matching task runs. A task counts as
                                        // active whenever its Active value is anything other than
                                        // "0".
                                        if ((backup.TaskList[j]["Description"].Value == desc) && (backup.TaskList[j]["Active"].Value != "0"))
                                        {
                                            backup.TaskList[j].Execute();
                                            backup.SaveSettings(@"settings.xml");
                                            break;
                                        }
                                    }

                                    // This wait runs even when no task matched, and the settings
                                    // are then saved unchanged.
                                    backup.ExecuteAllTasks_WaitForCompletion();
                                    backup.SaveSettings(@"settings.xml");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while running the named task is recorded, then moves
                                // on to the next argument instead of stopping, so later switches
                                // are still examined.
                                Failed(ex);
                                continue;
                            }
                            // On success the description argument is never examined as a switch,
                            // because the loop ends here.
                            break;
                        }
                    }
                    else if (args[i].StartsWith(updatercommand))
                    {
                        try
                        {
                            // A non-numeric suffix makes int.Parse throw, and the empty catch
                            // below ignores it. A number outside 0 to 3, such as "--updater-7",
                            // reaches the default case and shows nothing.
                            resultValues rv = (resultValues)int.Parse(args[i].Substring(updatercommand.Length));

                            switch (rv)
                            {
                                case resultValues.FallimentoNelDownload:
                                    MessageBox.Show("Errore durante la fase di download degli aggiornamenti", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    break;
                                case resultValues.FallimentoNellAggiornamento:
                                    MessageBox.Show("Errore durante la fase di installazione degli aggiornamenti", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    break;
                                case resultValues.NienteDaAggiornare:
                                    MessageBox.Show("Il programma è già aggiornato all'ultima versione disponbile", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    break;
                                case resultValues.AggiornamentoEseguito:
                                    MessageBox.Show("Il programma è stato aggiornato all'ultima versione disponbile", "Avviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            if (rungui)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try
                {
                    Application.Run(new MainForm());
                }
                catch (Exception ex)
                {
                    // A GUI crash overwrites the recorded arguments with the exception text, but
                    // unlike Failed it leaves the exit code unchanged.
                    File.WriteAllText("lastrun.txt", ex.ToString());
                }
            }
        }
    }
}
