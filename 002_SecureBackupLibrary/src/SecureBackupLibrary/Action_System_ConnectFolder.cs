/*
 * Maps a network share to a drive letter with NET USE, built from the task's Unit, Path, User,
 * Password and Persistent parameters. Execute runs the command and waits for its output. It then
 * judges success by whether the drive letter reports a size through DriveInfo, not by the command
 * output. Both the output and that result are written as a detail log and a summary log.
 */
namespace SecureBackupLibrary
{
    using System;
    using Dalnevia;
    using Dalnevia.Net.Mail;
    using Dalnevia.Shell;
    using System.Management;
    using System.IO;
    using System.ComponentModel;

    /// <summary>
    /// Si connette ad una risorsa di rete
    /// </summary>
    public class Action_System_ConnectFolder : Action__Base
    {
        public const string ACTION_TYPE = "SystemConnectFolder";
        public const string ACTION_DESCRIPTION = "Sistema: connetti cartella di rete";

        public const string PARAM_UNIT = "Unit";
        public const string PARAM_PATH = "Path";
        public const string PARAM_USER = "User";
        public const string PARAM_PASSWORD = "Password";
        public const string PARAM_PERSISTENT = "Persistent";

        #region Construction

        /// <summary>
        /// Registers the parameters that Execute and ToString read back through the PARAM_ names.
        /// </summary>
        public Action_System_ConnectFolder(Task parent)
            : base(parent)
        {
            /* comandi NET USE */

            //NET USE [PercorsoUnivoco] [/USER:[MACHINEORDOMAIN\]UserName [Password | *]] [/HOME] [/PERSISTENT:{YES | NO}] [/SAVECRED]
            //NET USE {DeviceName [Password | *] | *} ShareName [Password | *] [/USER:[MACHINEORDOMAIN\]UserName] [/SMARTCARD] [/SAVECRED]
            //NET USE {DeviceName [/USER:[MACHINEORDOMAIN\]UserName [Password | *]] [/HOME] | *} [/PERSISTENT:{YES | NO}]
            //2003: [/NONE]

            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_UNIT, "Nuova lettera unità", "", true, ""));
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_PATH, "Percorso di rete", "", true, Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_USER, "Utente (opzionale)", "", true, ""));
            Parameters.Add(new Parameter_Password(this, EParameterType.Password, PARAM_PASSWORD, "Password (opzionale)", "", true, Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter(this, EParameterType.Boolean, PARAM_PERSISTENT, "Persistente", "0", true, ""));
        }
        #endregion
        

        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }

        public override string GetActionType()
        {
            return ACTION_TYPE;
        }

        /// <summary>
        /// Racchiude un argomento tra virgolette, eliminando quelle interne
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Inner double quotes are removed, not escaped, before the value is wrapped. For
            // example, ab"c becomes "abc".
            return "\"" + value.Replace("\"", "") + "\"";
        }


        public override void Execute(object sender, DoWorkEventArgs e)
        {
            try
            {
                Log oneLog = null;
                bool UnionOK = false;

                // The colon and surrounding spaces are removed and only the first character is
                // kept, so " z: " becomes "z".
                string sUnit = this[PARAM_UNIT].Value.Replace(":", "").Trim();
                if (sUnit.Length > 0) sUnit = sUnit.Substring(0, 1);
                string sPath = this[PARAM_PATH].Value;
                string sUser = this[PARAM_USER].Value;
                string sPassword = this[PARAM_PASSWORD].Value;
                string sPersistent = this[PARAM_PERSISTENT].Value;

                string sCommand = @"NET USE";
                sCommand += @" " + QuoteArgument(sUnit + @":");
                // One trailing backslash is dropped, so \\server\share\ becomes \\server\share.
                if (sPath.EndsWith("\\")) sPath = sPath.Substring(0, sPath.Length - 1);
                sCommand += @" " + QuoteArgument(sPath);
                // The password goes after the share as a positional argument, and /USER follows
                // it, as in the NET USE syntax listed in the constructor.
                if (sPassword != "") sCommand += @" " + QuoteArgument(sPassword);
                if (sUser != "") sCommand += @" /USER:" + QuoteArgument(sUser);
                // Any value other than "0" asks for a persistent mapping.
                if (sPersistent != "0") sCommand += @" /PERSISTENT:YES";
                else sCommand += @" /PERSISTENT:NO";

                String sResult = CommandLine.Execute(sCommand, CommandLine.ExecuteMode.WaitAndReturnResults);

                //rilevo, se possibile, lo spazio libero del disco appena associato
                try
                {
                    // Reading the drive proves the mapping worked. If the letter cannot be read,
                    // or it reports a total size of 0, control goes to the catch, UnionOK stays
                    // false and both logs are Critical.
                    System.IO.DriveInfo oDrive = new System.IO.DriveInfo(sUnit);
                    Int64 iSize = oDrive.AvailableFreeSpace;
                    Int64 iTotalSize = oDrive.TotalSize;
                    double iPercentFree = 0;
                    if (iTotalSize != 0)
                        iPercentFree = (100d * iSize) / iTotalSize;
                    else
                        throw new Exception("TotalSpace = 0");

                    sResult = sResult + "Spazio libero su " + sUnit + @": " + StringSupport.ConvertBytesToReadableSize(iSize) + @" " + iPercentFree.ToString() + @"%";
                    UnionOK = true;
                }
                catch (Exception ex)
                {
                    sResult += ex.ToString();
                }

                oneLog = new Log();
                oneLog.Detail = ELogLevel_Detail.Detail;
                if (UnionOK) oneLog.Level = ELogLevel_Level.Normal;                else oneLog.Level = ELogLevel_Level.Critical;
                oneLog.Description = sResult;
                AddLog(oneLog);

                oneLog = new Log();
                oneLog.Detail = ELogLevel_Detail.Summary;
                if (UnionOK)
                {
                    oneLog.Level = ELogLevel_Level.Normal;
                    oneLog.Description = "Tentativo di connessione di '" + sUnit + @":' eseguito.";
                }
                else
                {
                    oneLog.Level = ELogLevel_Level.Critical;
                    oneLog.Description = "Tentativo di connessione di '" + sUnit + @":' NON eseguito.";
                }
                AddLog(oneLog);



                // The result is true even when the drive check failed; it is false only when an
                // exception escapes the steps above.
                e.Result = true;
            }
            catch (Exception exGen)
            {
                Log oneLog = new Log();
                oneLog.Description = ToString() + " - Errore interno:" + exGen.ToString();
                oneLog.Level = ELogLevel_Level.Critical;
                oneLog.Detail = ELogLevel_Detail.Summary;
                AddLog(oneLog);

                e.Result = false;
            }
            catch
            {
                Log oneLog = new Log();
                oneLog.Description = ToString() + " - Errore grave sconosciuto";
                oneLog.Level = ELogLevel_Level.Critical;
                oneLog.Detail = ELogLevel_Detail.Summary;
                AddLog(oneLog); 
                
                e.Result = false;
            }
        }



        public override string ToString()
        {
            // Normalizes the unit the same way as Execute, so the description shows the same
            // letter that is mapped.
            string sPath = this[PARAM_PATH].Value;
            string sUnit = this[PARAM_UNIT].Value.Replace(":", "").Trim();
            if (sUnit.Length > 0) sUnit = sUnit.Substring(0, 1);
            
            return ("Sistema: connetti cartella di rete ['" + sPath + "' -> '" + sUnit + @":']");
        }

    }
}
