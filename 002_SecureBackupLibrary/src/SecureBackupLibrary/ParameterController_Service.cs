/*
 * Edits a Service parameter and installs or removes the Windows service that runs the backup
 * agent. GetValue and SetValue convert between the radio buttons and text boxes and the serialized
 * value of a Parameter_Service; the user "LocalSystem" marks the local system account.
 * ControllerValueChanged fires when either text box or radio button changes. The Load handler
 * resolves the helper programs next to the executing assembly. The install and remove buttons
 * depend on those paths: they run instsrv.exe, plus ntrights.exe when rights checking is ticked,
 * through the shell helper and show the trimmed console output in a message box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Management;

namespace SecureBackupLibrary
{
    public partial class ParameterController_Service : UserControl, IParameterController
    {
        public const EParameterType ParameterType = EParameterType.Service;

        private const string NTRIGHTS_EXE = "ntrights.exe";
        private const string INSTSRV_EXE = "instsrv.exe";
        private const string SERVICE_NAME = "SecureBackupService";
        private const string SERVICE_EXE = "SecureBackupService.exe";

        /// <summary>
        /// These stay empty until the Load handler runs; before that the File.Exists checks in both
        /// button handlers fail on the empty paths, and the handlers return early.
        /// </summary>
        private string STARTUP_PATH = "";
        private string NTRIGHTS_EXE_FULL_PATH = "";
        private string INSTSRV_EXE_FULL_PATH = "";
        private string SERVICE_EXE_FULL_PATH = "";

        public ParameterController_Service()
        {
            InitializeComponent();
        }

        private void ParameterController_Service_Load(object sender, EventArgs e)
        {
            // CodeBase gives a file URI and LocalPath turns it into a path; the folder gets a
            // trailing separator so file names can be appended directly, e.g. C:\App\ +
            // instsrv.exe.
            STARTUP_PATH = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            if (!STARTUP_PATH.EndsWith("" + Path.DirectorySeparatorChar))
                STARTUP_PATH += Path.DirectorySeparatorChar;
            NTRIGHTS_EXE_FULL_PATH = STARTUP_PATH + NTRIGHTS_EXE;
            INSTSRV_EXE_FULL_PATH = STARTUP_PATH + INSTSRV_EXE;
            SERVICE_EXE_FULL_PATH = STARTUP_PATH + SERVICE_EXE;
        }

        #region IParameterController Members

        public string CheckValue()
        {
            return "";
        }

        public string GetValue()
        {
            // A throwaway parameter with no owner, used only for its Value serialization of user
            // and password.
            Parameter_Service param = new Parameter_Service(null, EParameterType.Service, "", "", "", false, "");
            if (optAccountSistemaLocale.Checked)
            {
                param.Value_User = "LocalSystem";
                param.Value_Password = "";
            }
            else
            {
                param.Value_User = txtUtente.Text;
                param.Value_Password = txtPassword.Text;
            }
            return param.Value;
        }

        public void SetValue(string value)
        {
            Parameter_Service param = new Parameter_Service(null, EParameterType.Service, "", "", "", false, "");
            param.Value = value;
            // "LocalSystem" selects the system account option and clears the text boxes; any other
            // user, including an empty one, selects the account option.
            if (param.Value_User == "LocalSystem")
            {
                optAccountSistemaLocale.Checked = true;
                txtUtente.Text = "";
                txtPassword.Text = "";
            }
            else
            {
                optAccountSistemaLocale.Checked = false;
                txtUtente.Text = param.Value_User;
                txtPassword.Text = param.Value_Password;
            }
            // Keeps the two radio buttons opposite; their changes go through
            // chkAutenticazione_CheckedChanged, which enables the text boxes and notifies
            // listeners.
            optAccount.Checked = !optAccountSistemaLocale.Checked;
        }

        public void SetDescription(string description)
        {
            groupBox.Text = description;
        }

        public void SetOptionalAttributes(string attributes)
        {
        }

        public EParameterType GetParameterType()
        {
            return EParameterType.Service;
        }

        public event EventHandler ControllerValueChanged;

        protected void OnControllerValueChanged(EventArgs e)
        {
            if (ControllerValueChanged != null)
                ControllerValueChanged(this, e);
        }

        private void ctr_Changed(object sender, EventArgs e)
        {
            this.OnControllerValueChanged(new EventArgs());
        }

        private void chkAutenticazione_CheckedChanged(object sender, EventArgs e)
        {
            OnControllerValueChanged(new EventArgs());
            // The credentials can be edited only while the account option is selected.
            txtUtente.Enabled = optAccount.Checked;
            txtPassword.Enabled = optAccount.Checked;
        }
        #endregion

        private static string QuoteArgument(string value)
        {
            // Strips embedded double quotes and wraps the rest so it stays one token on the
            // command line: ab"c becomes "abc" and null becomes "".
            return "\"" + (value ?? "").Replace("\"", "") + "\"";
        }

        private void btnDisinstalla_Click(object sender, EventArgs e)
        {
            if (!File.Exists(INSTSRV_EXE_FULL_PATH))
            {
                MessageBox.Show("Impossibile trovare il programma instsrv.exe", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string ret = "";

            try
            {
                string cmdLine;
                cmdLine = "instsrv.exe " + SERVICE_NAME + " REMOVE";

                ret = Dalnevia.Shell.CommandLine.Execute(cmdLine, Dalnevia.Shell.CommandLine.ExecuteMode.WaitAndReturnResults);
            }
            catch (Exception exc)
            {
                ret = "Errore: " + exc.Message;
            }

            // Cleanup example: with STARTUP_PATH C:\App\, dropping the last character gives
            // C:\App, so the output "C:\App>instsrv.exe SecureBackupService REMOVE\nThe service
            // was removed" loses the prompt path and '>'. The loop then cuts at each line break
            // while the rest still names the service, leaving "\nThe service was removed". Text
            // with no line break is shown unchanged.
            ret = ret.Replace(STARTUP_PATH.Substring(0, STARTUP_PATH.Length - 1), "");
            ret = ret.Replace(">", "");
            int i = 0;
            while (i >= 0)
            {
                i = ret.IndexOf("\n", i);
                if (i >= 0)
                {
                    ret = ret.Substring(i);
                    if (!ret.Contains(SERVICE_NAME))
                        break;
                    // the text now starts at the line break just cut: the next one is searched after it
                    i = 1;
                }
            }
            MessageBox.Show(ret, "Installazione agente", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnInstalla_Click(object sender, EventArgs e)
        {
            // Each program this handler may run is checked before anything is executed;
            // ntrights.exe matters only when rights checking is ticked.
            if (chkDiritti.Checked)
            {
                if (!File.Exists(NTRIGHTS_EXE_FULL_PATH))
                {
                    MessageBox.Show("Impossibile trovare il programma ntrights.exe", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            if (!File.Exists(INSTSRV_EXE_FULL_PATH))
            {
                MessageBox.Show("Impossibile trovare il programma instsrv.exe", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!File.Exists(SERVICE_EXE_FULL_PATH))
            {
                MessageBox.Show("Impossibile trovare il servizio SecureBackupService.exe", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string ret = "";
            string ret2 = "";

            try
            {
                string[] cmds;
                if (optAccountSistemaLocale.Checked)
                {
                    // Each command list starts with a cd into the program folder, so the relative
                    // instsrv.exe and ntrights names resolve there.
                    cmds = new string[] { "cd " + STARTUP_PATH,
                                          "instsrv.exe " + SERVICE_NAME + " \"" + SERVICE_EXE_FULL_PATH + "\"",
                                          null
                        };
                    ret = Dalnevia.Shell.CommandLine.Execute(cmds, Dalnevia.Shell.CommandLine.ExecuteMode.WaitAndReturnResults);

                }
                else
                {
                    if (chkDiritti.Checked)
                    {
                        // ntrights gets only the part after the first backslash:
                        // DOMINIO\NomeUtente and .\NomeUtente both become NomeUtente; a name
                        // ending in a backslash, such as NOMEPC\, is passed as is.
                        string username = txtUtente.Text;
                        if (username.Contains("\\") && !username.EndsWith("\\"))
                            username = username.Substring(username.IndexOf("\\") + 1);

                        // Grants the service logon right and removes the deny-service-logon right
                        // for that user; the output is kept in ret2 with a blank line after it and
                        // shown before the install output.
                        cmds = new string[] { "cd " + STARTUP_PATH,
                                              "ntrights +r SeServiceLogonRight -u " + QuoteArgument(username),
                                              "ntrights -r SeDenyServiceLogonRight -u " + QuoteArgument(username)
                        };
                        ret2 = Dalnevia.Shell.CommandLine.Execute(cmds, Dalnevia.Shell.CommandLine.ExecuteMode.WaitAndReturnResults) + "\n\n";
                    }

                    // The full user text, domain included, goes to -a; -p is added only when a
                    // password was typed.
                    cmds = new string[] { "cd " + STARTUP_PATH,
                             (txtPassword.Text != "") ?                  
                             "instsrv.exe " + SERVICE_NAME + " \"" + SERVICE_EXE_FULL_PATH + "\" -a " + QuoteArgument(txtUtente.Text) + " -p " + QuoteArgument(txtPassword.Text) :
                             "instsrv.exe " + SERVICE_NAME + " \"" + SERVICE_EXE_FULL_PATH + "\" -a " + QuoteArgument(txtUtente.Text),
                             null
                    };
                    ret = Dalnevia.Shell.CommandLine.Execute(cmds, Dalnevia.Shell.CommandLine.ExecuteMode.WaitAndReturnResults);
                }
            }
            catch (Exception exc)
            {
                ret = "Errore: " + exc.Message;
            }

            // Same trimming as the remove handler; only ret is trimmed, while ret2 is shown as
            // returned.
            ret = ret.Replace(STARTUP_PATH.Substring(0, STARTUP_PATH.Length - 1), "");
            ret = ret.Replace(">", "");
            int i = 0;
            while (i >= 0)
            {
                i = ret.IndexOf("\n", i);
                if (i >= 0)
                {
                    ret = ret.Substring(i);
                    if (!ret.Contains(SERVICE_NAME))
                        break;
                    i = 1;
                }
            }
            MessageBox.Show(ret2 + ret, "Installazione agente", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
