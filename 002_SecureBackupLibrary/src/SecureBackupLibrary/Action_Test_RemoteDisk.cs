/*
 * Checks free space on one drive against a threshold and logs the result. The constructor
 * registers six parameters with their defaults. Execute reads them, asks the Win32 disk API for
 * the drive's byte totals and compares either the free percentage or the free bytes with the
 * threshold. If the check matches, the summary log uses the configured level and reports how many
 * following actions to skip. Otherwise the level stays Normal and the skip count is zeroed.
 * ToString builds a one-line description from the same parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SecureBackupLibrary
{
    public class Action_Test_RemoteDisk : Action__Base
    {
        #region membri
        public const string ACTION_TYPE = "RemoteDiskInfo";
        public const string ACTION_DESCRIPTION = "Test: spazio libero su un disco remoto";

        public const string PARAM_DRIVE = "Drive";
        public const string PARAM_CHECKMODE = "CheckMode";
        public const string PARAM_CHECKMODE__Value_LessThan = "lessthan";
        public const string PARAM_CHECKMODE__Value_GreaterThan = "greaterthan";
        public const string PARAM_FREE_SPACE_WARNING = "FreeSpaceWarning";
        public const string PARAM_FREE_SPACE_WARNING_UM = "FreeSpaceWarningUM";
        public const string PARAM_FREE_SPACE_WARNING_UM__Value_Percent = "percent";
        public const string PARAM_FREE_SPACE_WARNING_UM__Value_GB = "gb";
        public const string PARAM_LOGLEVEL = "LogLevel";
        
        /// <summary>
        /// The value is a count of following actions to skip when the check matches; Execute and
        /// ToString treat an empty or non-numeric value as 0.
        /// </summary>
        public const string PARAM_JUMPNEXTACTIONS = "JumpNActions";

        public const string RESULT_FOR_JUMP = "Salto le prossime";
        public const string RESULT_FOR_JUMP_END = "azioni";
        #endregion

        /// <summary>
        /// Registers the parameters in display order. The defaults are a threshold of 20, unit
        /// percent, check mode lessthan, log level Critical and an empty skip count. The optional
        /// attribute strings are pipe-separated entries built from the Parameter constants, and
        /// each enum entry pairs a stored value with its label.
        /// </summary>
        public Action_Test_RemoteDisk(Task parent) : 
            base(parent)
        {
            Parameters.Add(new Parameter(this, EParameterType.Path, PARAM_DRIVE, "Drive da controllare", "",
                true, Parameter.OPTIONAL_PARAM__WIDTH + ":300"));
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_FREE_SPACE_WARNING, "Soglia", "20",
                true, Parameter.OPTIONAL_PARAM__WIDTH + ":80"));
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_FREE_SPACE_WARNING_UM, "", PARAM_FREE_SPACE_WARNING_UM__Value_Percent,
                true, Parameter.OPTIONAL_PARAM__WIDTH + ":60|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_FREE_SPACE_WARNING_UM__Value_Percent + ":%|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_FREE_SPACE_WARNING_UM__Value_GB + ":GB|" + Parameter.OPTIONAL_PARAM__BREAKFLOW));
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_CHECKMODE, "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", PARAM_CHECKMODE__Value_LessThan,
                true, Parameter.OPTIONAL_PARAM__WIDTH + ":300|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_LessThan + ":Se lo spazio libero è minore della soglia:|" +  Parameter.OPTIONAL_PARAM__ENUM + ":" + PARAM_CHECKMODE__Value_GreaterThan + ":Se lo spazio libero è maggiore della soglia:"));
            Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Genera log", ((int)ELogLevel_Level.Critical).ToString(),
                true, Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Normal + ":" + Log.ToString(ELogLevel_Level.Normal) + "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Warning + ":" + Log.ToString(ELogLevel_Level.Warning) + "|" + Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Critical + ":" + Log.ToString(ELogLevel_Level.Critical)));
            Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_JUMPNEXTACTIONS, "Salta le prossime", "",
                true, Parameter.OPTIONAL_PARAM__WIDTH + ":100|" + Parameter.OPTIONAL_PARAM__MIN + ":0|" +  Parameter.OPTIONAL_PARAM__UNIT + ":azioni"));
        }

        #region funzioni overridden
        public override string GetActionDescription()
        {
            return ACTION_DESCRIPTION;
        }
        public override string GetActionType()
        {
            return ACTION_TYPE;
        }
        #endregion

        /// <summary>
        /// Each failure, including a bad threshold, a failed disk query or a zero-size disk, ends
        /// in the catch blocks. There a Critical summary log is added and e.Result is set to false.
        /// </summary>
        public override void Execute(object sender, DoWorkEventArgs e)
        {
            Log log;
            try
            {
                DateTime chrono = DateTime.Now;

                string drive = this[PARAM_DRIVE].Value;
                // int.Parse throws on an empty or non-numeric threshold, which sends the action to
                // the catch block; the value is later compared as bytes or as a percentage
                // depending on the unit.
                ulong freeSpaceWarning = (ulong)int.Parse(this[PARAM_FREE_SPACE_WARNING].Value);

                string slogLevel = this[PARAM_LOGLEVEL].Value;
                int iLogLevel = 0;
                // On a failed parse TryParse leaves iLogLevel at 0, and that value is cast to
                // ELogLevel_Level when the check matches.
                int.TryParse(slogLevel, out iLogLevel);

                string sjump = this[PARAM_JUMPNEXTACTIONS].Value;
                int jump = 0;
                int.TryParse(sjump, out jump);

                ulong totalFreeBytesAvailable = 0;
                ulong totalNumberOfBytes = 0;
                ulong totalNumberOfFreeBytes = 0;
                // GetDiskFreeSpaceEx fills three totals: free bytes available to the caller, total
                // bytes and total free bytes. Only the last two are used below.
                bool pi = Dalnevia.NativeWin32.Kernel32.GetDiskFreeSpaceEx(drive, out totalFreeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
                if (pi == false)
                    throw new System.ComponentModel.Win32Exception(Dalnevia.NativeWin32.Kernel32.GetLastError() + " - error in GetDiskFreeSpaceEx()");

                //calculates freeperc
                double freePerc = 0;
                // This guards the division. For example, 50 GB free on a 500 GB disk gives
                // freePerc = 100 * 0.1 = 10.
                if (totalNumberOfBytes != 0)
                    freePerc = 100 * ((double)totalNumberOfFreeBytes / totalNumberOfBytes);
                else
                    throw new System.Exception("TotalSpace = 0");

                log = new Log();
                log.Detail = ELogLevel_Detail.Detail;
                log.Level = ELogLevel_Level.Normal;
                // The elapsed time covers only parameter parsing and the disk query, because
                // chrono is taken at the start of the try block.
                log.Description = "Tempo di esecuzione: " + (DateTime.Now - chrono).TotalMilliseconds + "ms";
                AddLog(log);

                ELogLevel_Level logLevel = ELogLevel_Level.Normal;
                // A matching check raises logLevel to the configured level and keeps jump. A
                // non-matching check leaves Normal and forces jump to 0, so no skip is reported.
                // Unknown unit or mode values fall to the percent and lessthan branches.
                switch (this[PARAM_FREE_SPACE_WARNING_UM].Value)
                {
                    case PARAM_FREE_SPACE_WARNING_UM__Value_GB:
                        //convert gb in bytes
                        freeSpaceWarning = freeSpaceWarning * 1024 * 1024 * 1024;

                        switch (this[PARAM_CHECKMODE].Value)
                        {
                            case PARAM_CHECKMODE__Value_GreaterThan:
                                if (totalNumberOfFreeBytes > freeSpaceWarning)
                                    logLevel = (ELogLevel_Level)iLogLevel;
                                else
                                    jump = 0;
                                break;
                            case PARAM_CHECKMODE__Value_LessThan:
                            default:
                                if (totalNumberOfFreeBytes < freeSpaceWarning)
                                    logLevel = (ELogLevel_Level)iLogLevel;
                                else
                                    jump = 0;
                                break;
                        }
                        break;
                    case PARAM_FREE_SPACE_WARNING_UM__Value_Percent:
                    default:
                        switch (this[PARAM_CHECKMODE].Value)
                        {
                            case PARAM_CHECKMODE__Value_LessThan:
                            default:
                                // Percent example: freePerc 10 against a threshold of 20 matches,
                                // so the log takes the configured level. freePerc 35 does not
                                // match, so jump becomes 0.
                                if (freePerc < freeSpaceWarning)
                                    logLevel = (ELogLevel_Level)iLogLevel;
                                else
                                    jump = 0;
                                break;
                            case PARAM_CHECKMODE__Value_GreaterThan:
                                if (freePerc > freeSpaceWarning)
                                    logLevel = (ELogLevel_Level)iLogLevel;
                                else
                                    jump = 0;
                                break;
                        }
                        break;
                }

                log = new Log();
                log.Level = logLevel;
                log.Detail = ELogLevel_Detail.Summary;
                // The percentage is rounded only for display; the comparison above used the
                // unrounded value.
                log.Description = "Spazio libero su disco " + drive + " " + Dalnevia.StringSupport.ConvertBytesToReadableSize((long)totalNumberOfFreeBytes) + " su " + Dalnevia.StringSupport.ConvertBytesToReadableSize((long)totalNumberOfBytes) + " (" + Math.Round(freePerc) + "%)";
                // jump can be positive here only when the check matched, since each non-matching
                // branch resets it to 0.
                if (jump > 0)
                {
                    log.Description += " - Salto le prossime " + jump + " azioni";
                }
                AddLog(log);

                // The result is true whenever the check itself ran, whether or not the threshold
                // was crossed; the outcome is carried by the log level and text.
                e.Result = true;
            }
            catch (Exception ex)
            {
                log = new Log();
                log.Description = ToString() + " - Errore interno:" + ex.ToString();
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);

                e.Result = false;
            }
            catch
            {
                log = new Log();
                log.Description = ToString() + " - Errore grave sconosciuto";
                log.Level = ELogLevel_Level.Critical;
                log.Detail = ELogLevel_Detail.Summary;
                AddLog(log);

                e.Result = false;
            }
        }
        /// <summary>
        /// Produces text such as ACTION_DESCRIPTION ['D:' &lt; 20% --&gt; followed by the log level
        /// name and a closing bracket. It uses the same fallbacks as Execute, where unknown modes
        /// show as &lt; and unknown units as %. The skip count appears only when it is positive.
        /// </summary>
        public override String ToString()
        {
            string s = ACTION_DESCRIPTION + " ['" + this[PARAM_DRIVE].Value + "' ";
            switch (this[PARAM_CHECKMODE].Value)
            {
                case PARAM_CHECKMODE__Value_GreaterThan:
                    s += "> ";
                    break;
                case PARAM_CHECKMODE__Value_LessThan:
                default:
                    s += "< ";
                    break;
            }
            s += this[PARAM_FREE_SPACE_WARNING].Value;
            switch (this[PARAM_FREE_SPACE_WARNING_UM].Value)
            {
                case PARAM_FREE_SPACE_WARNING_UM__Value_GB:
                    s += " GB";
                    break;
                case PARAM_FREE_SPACE_WARNING_UM__Value_Percent:
                default:
                    s += "%";
                    break;
            }
            string slogLevel = this[PARAM_LOGLEVEL].Value;
            int iLogLevel = 0;
            int.TryParse(slogLevel, out iLogLevel);
            s += " --> " + Log.ToString((ELogLevel_Level)iLogLevel);

            string sjump = this[PARAM_JUMPNEXTACTIONS].Value;
            int jump = 0;
            int.TryParse(sjump, out jump);
            if (jump > 0)
            {
                s += ", salta " + jump + " azioni";
            }
            s += "]";
            return s;
        }
    }
}
