/*
 * Logs off, shuts down, reboots or powers off this computer or a named remote one through WMI. The
 * constructor declares the mode, a remote flag, the remote host and optional credentials. It also
 * wires the remote flag's controller so the host field is shown only when the flag is set. Execute
 * passes the parameters to Execute_WMI, which connects to CIMV2, lists each Win32_OperatingSystem
 * instance and invokes Win32Shutdown with flags chosen from the mode. Any error there is rethrown
 * carrying the text gathered so far, and Execute records it as critical with a false result.
 */
using System;
using System.ComponentModel;
using System.Management;

using Dalnevia.Shell;

namespace SecureBackupLibrary
{
  public class Action_System_Shutdown : Action__Base
  {
    public const string ACTION_TYPE = "SystemShutdown";
    public const string ACTION_DESCRIPTION = "Sistema: spegne / riavvia il computer";

    public const string PARAM_MODE = "Mode";
    public const string PARAM_ANOTHERPC = "AnotherPC";
    public const string PARAM_REMOTEPC = "RemotePC";
    public const string PARAM_USER = "USer";
    public const string PARAM_PASSWORD = "Password";

    public Action_System_Shutdown(Task parent)
      : base(parent)
    {
      // The stored mode is one of the enum keys, such as shutdown or forcedreboot; Execute_WMI and
      // ToString switch on those keys, and the default is empty.
      this.Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_MODE, "Tipo di azione", "", true, "class:Semplice|class:Avanzata|enum:logoff:Log Off|enum:shutdown:Shutdown|enum:reboot:Reboot|enum:poweroff:Power Off|enum:forcedlogoff:Forced Log Off|enum:forcedshutdown:Forced Shutdown|enum:forcedreboot:Forced Reboot|enum:forcedpoweroff:Forced Power Off"));
      // A value of 0 means this PC; any other value targets the remote host.
      this.Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_ANOTHERPC, "Altro PC in rete?", "0", true, ""));
      this.Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_REMOTEPC, "Nome o indirizzo PC remoto", "", true, ""));
      this.Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_USER, "Utente (abilitato a spegnere il PC)", "", true, "class:Avanzata|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
      this.Parameters.Add(new Parameter(this, EParameterType.Password, PARAM_PASSWORD, PARAM_PASSWORD, "", true, "class:Avanzata"));

      // Changing the flag's controller toggles the remote host field through the handler below.
      this[PARAM_ANOTHERPC].ControllerValueChanged += new ParameterEventHandler(Action_SystemShutdown_ControllerValueChanged);
    }

    public override string GetActionDescription()
    {
      return ACTION_DESCRIPTION;
    }

    public override string GetActionType()
    {
      return ACTION_TYPE;
    }

    public override void Execute(object sender, DoWorkEventArgs e)
    {
      Log log;

      try
      {
        DateTime startTime = System.DateTime.Now;

        string ret = "";

        string mode = this[PARAM_MODE].Value;

        string anotherPC = this[PARAM_ANOTHERPC].Value;
        string remotePC = this[PARAM_REMOTEPC].Value;

        string user = this[PARAM_USER].Value;
        string password = this[PARAM_PASSWORD].Value;

        // Only the WMI path runs here; the returned text carries the OS caption and version per
        // instance. A failed connection or shutdown throws, and is logged below as critical.
        ret += this.Execute_WMI(mode, anotherPC, remotePC, user, password);

        log = new Log();
        log.Level = ELogLevel_Level.Normal;
        log.Detail = ELogLevel_Detail.Detail;
        log.Description = ret;
        this.AddLog(log);

        log = new Log();
        log.Level = ELogLevel_Level.Normal;
        log.Detail = ELogLevel_Detail.Summary;
        log.Description = "Spegnimento/Riavvio:" + mode + " ";
        // The summary text goes into the last-result parameter as well as into the log.
        this[PARAM_LAST_RESULT].Value = log.ToString();
        this.AddLog(log);

        e.Result = true;
      }
      catch (Exception ex)
      {
        log = new Log();
        log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
        log.Level = ELogLevel_Level.Critical;
        log.Detail = ELogLevel_Detail.Summary;
        this.AddLog(log);

        e.Result = false;
      }
      catch
      {
        log = new Log();
        log.Description = this.ToString() + " - Errore grave sconosciuto";
        log.Level = ELogLevel_Level.Critical;
        log.Detail = ELogLevel_Detail.Summary;
        this.AddLog(log);

        e.Result = false;
      }
    }

    /// <summary>
    /// Builds a shutdown command line with a message and a 300-second delay. Only reboot gets its
    /// own switch; every other mode uses /s. A remote flag with a blank host runs nothing and
    /// returns an empty string.
    /// </summary>
    private string Execute_Shell(string type, string anotherPC, string remotePC, string user, string password)
    {
      string ret = "";

      try
      { 
        string parms = "";

        switch(type)
        {
          case "shutdown":
            parms += " /s";
            parms += " /c \"Chiusura PC richiesta da Dalnevia Secure Backup\"";
            break;
          case "reboot":
            parms += " /r";
            parms += " /c \"Riavvio PC richiesto da Dalnevia Secure Backup\"";
            break;
          default:
            parms += " /s";
            parms += " /c \"Chiusura PC richiesta da Dalnevia Secure Backup\"";
        
            break;
        }

        parms += " /t 300";

        if (anotherPC != "0")
        {
          if (remotePC.Trim() != "")
          {
            parms += " /m " + remotePC.Trim();
            ret = CommandLine.Execute("shutdown " + parms, CommandLine.ExecuteMode.WaitAndReturnResults);
          }
        }
        else
        {
          ret = CommandLine.Execute("shutdown " + parms, CommandLine.ExecuteMode.WaitAndReturnResults);
        }

      }
      catch
      {
        // Failures are not thrown; the marker text is appended to whatever was returned.
        ret += "Execute_Shell failed;" + Environment.NewLine;
      }

      return ret;
    }

    private string Execute_WMI(string type, string anotherPC, string remotePC, string user, string password)
    {
      string ret = "";

      ManagementScope oMs = null;
      ConnectionOptions oConn = null;
      ObjectQuery oQuery=null;
	    ManagementObjectSearcher oSearcher=null;

      try
      {
        // Impersonate together with EnablePrivileges lets the call run as the caller with its
        // privileges enabled, which Win32Shutdown needs for the shutdown privilege.
        oConn = new ConnectionOptions();
        oConn.Impersonation = ImpersonationLevel.Impersonate;
        oConn.EnablePrivileges = true;
        // A blank user or password leaves that credential unset, so the current account is used.
        if (user!="") oConn.Username = user;
        if (password!="") oConn.Password = password;

        // When AnotherPC is set and RemotePC is blank, oMs stays null, Connect throws, and the
        // exception message ends up in the exception thrown to Execute.
        if (anotherPC != "0")
        {
          if (remotePC.Trim() != "")
          {
            oMs = new ManagementScope("\\\\" + remotePC + "\\ROOT\\CIMV2", oConn);
          }
        }
        else
        {
          oMs = new ManagementScope("\\ROOT\\CIMV2", oConn);
        }


        oMs.Connect();

        oQuery  = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
				using (oSearcher = new ManagementObjectSearcher(oMs, oQuery))
				using (ManagementObjectCollection oResults = oSearcher.Get())
				foreach (ManagementObject oReturn   in oResults)
				{
					// Caption and version are appended before the shutdown is tried, so they
					// appear in the text of any later exception.
					ret+="Caption=" + oReturn.GetPropertyValue("Caption") + ";";
					ret+="Version=" + oReturn.GetPropertyValue("Version") + ";" + Environment.NewLine;

          try
          {
            ManagementBaseObject outParams;
            ManagementBaseObject inParams = oReturn.GetMethodParameters("Win32Shutdown");

            // Flags are passed as strings. The forced variants are the plain value plus 4, so
            // reboot 2 becomes forcedreboot 6 and poweroff 8 becomes 12.
            inParams["Reserved"] = "0";
            // An empty or unknown mode sets no Flags entry in inParams.
            switch(type)
            {
              case "logoff":
                inParams["Flags"] = "0";
                break;
              case "shutdown":
                inParams["Flags"] = "1";
                break;
              case "reboot":
                inParams["Flags"] = "2";
                break;
              case "poweroff":
                inParams["Flags"] = "8";
                break;
              case "forcedlogoff":
                inParams["Flags"] = "4";
                break;
              case "forcedshutdown":
                inParams["Flags"] = "5";
                break;
              case "forcedreboot":
                inParams["Flags"] = "6";
                break;
              case "forcedpoweroff":
                inParams["Flags"] = "12";
                break;
            }

            outParams = oReturn.InvokeMethod("Win32Shutdown", inParams, null);
            // A nonzero return value is the error code of a refused shutdown.
            if (Convert.ToInt32(outParams["ReturnValue"]) != 0) throw new Exception("codice " + outParams["ReturnValue"]);
          }
          catch (Exception ex)
          {
            // This wrap adds the failed-call label; the outer catch wraps again with the collected
            // text, so Execute logs both.
            throw new Exception("Win32Shutdown non riuscito: " + ex.Message, ex);
          }
				}
      }
      catch (Exception ex)
      {
        // The exception message is appended to the caption and version text, and the whole string
        // becomes the new exception's message.
        ret += ex.Message;
        throw new Exception(ret, ex);
      }

      return ret;
    }

    public override string ToString()
    {
      string mode = this[PARAM_MODE].Value;
      string anotherPC = this[PARAM_ANOTHERPC].Value;
      string remotePC = this[PARAM_REMOTEPC].Value;

      string ret = "";

      // Only reboot gets its own label; every other mode, including the forced and logoff ones,
      // displays as a shutdown.
      switch (mode)
      {
        case "shutdown":
          ret = "Spegnimento PC";
          break;
        case "reboot":
          ret = "Riavvio PC";
          break;
        default:
          ret = "Spegnimento PC";
          break;
      }

      if (anotherPC != "0")
        ret += " - " + remotePC;
      else
        ret += " - Questo PC";

      return ACTION_DESCRIPTION + " [" + ret + "]";
    }

    public override void SetValuesToControllers()
    {
      // The base call fills the controllers first. The handler then sets host visibility from the
      // loaded flag, taking null arguments because it reads only the controllers.
      base.SetValuesToControllers();

      Action_SystemShutdown_ControllerValueChanged(null, null);
    }

    private void Action_SystemShutdown_ControllerValueChanged(object sender, ParameterEventArgs e)
    {
      // Returns early until both controllers exist, for example before the editor is built.
      if (this[PARAM_ANOTHERPC].Controller == null) return;
      if (this[PARAM_REMOTEPC].Controller == null) return;

      string temp;
      // The host field is visible whenever the flag's controller value is anything other than 0;
      // the controller is cast to UserControl through object.
      temp = this[PARAM_ANOTHERPC].Controller.GetValue();
      ((System.Windows.Forms.UserControl)(object)this[PARAM_REMOTEPC].Controller).Visible = (temp != "0");
    }
  }
}
