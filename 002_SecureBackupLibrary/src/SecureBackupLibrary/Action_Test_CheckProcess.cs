/*
 * Checks whether a process with a configured name is running, optionally compares the account that
 * owns it with a configured user name, and writes one summary log entry. The constructor registers
 * the five parameters. Execute reads them and scans the running processes for the first match. For
 * the user modes, it resolves the owner through GetProcessUsernameByPID_byWin32, which opens the
 * process and calls DumpUserInfo and then ProcessTokenToSid. When the chosen condition holds, the
 * entry takes the configured level and keeps the jump count. When it fails, the level is Normal
 * and the jump count drops to zero.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.Windows.Forms;

using Dalnevia.NativeWin32;

namespace SecureBackupLibrary
{
	public class Action_Test_CheckProcess : Action__Base
	{
		public const string ACTION_TYPE = "InfoCheckProcess";
		public const string ACTION_DESCRIPTION = "Test: verifica presenza processo";

		public const string PARAM_PROCESS_NAME = "ProcessName";
		public const string PARAM_CHECKMODE = "CheckMode";
		public const string PARAM_USERNAME = "UserName";
		public const string PARAM_LOGLEVEL = "LogLevel";
		public const string PARAM_JUMPNEXTACTIONS = "JumpNActions";

		public const string CHECKMODE_EXIST = "exist";
		public const string CHECKMODE_EXIST_USERIS = "exist_usr_is";
		public const string CHECKMODE_EXIST_USERNOTIS = "exist_usr_not";
		public const string CHECKMODE_NOTEXIST = "notexist";

		public const string RESULT_FOR_JUMP = "Salto le prossime";
		/// <summary>
		/// Also serves as the unit label shown next to the jump-count field.
		/// </summary>
		public const string RESULT_FOR_JUMP_END = "azioni";

		public Action_Test_CheckProcess(Task parent)
			: base(parent)
		{
			Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_PROCESS_NAME, "Nome del processo (es: 'service1.exe' o 'service1')", "", true, Parameter.OPTIONAL_PARAM__BREAKFLOW));
			// Optional attributes are "|"-separated "key:value" pairs, and each enum entry is
			// written as ENUM:storedValue:label, so the stored values are the CHECKMODE_* strings.
			Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_CHECKMODE, "Controllo risultato (altrimenti: log 'Normale' e salta 0 azioni)", "", true,
				Parameter.OPTIONAL_PARAM__WIDTH + ":300|" +
				Parameter.OPTIONAL_PARAM__ENUM + ":" + CHECKMODE_EXIST + ":Se il processo esiste|" +
				Parameter.OPTIONAL_PARAM__ENUM + ":" + CHECKMODE_EXIST_USERIS + ":Se il processo esiste e l'utente esecutore è...|" +
				Parameter.OPTIONAL_PARAM__ENUM + ":" + CHECKMODE_EXIST_USERNOTIS + ":Se il processo esiste e l'utente esecutore non è ...|" +
				Parameter.OPTIONAL_PARAM__ENUM + ":" + CHECKMODE_NOTEXIST + ":Se il processo non esiste"));

			Parameters.Add(new Parameter(this, EParameterType.Text, PARAM_USERNAME, "Nome utente", "", true,
				Parameter.OPTIONAL_PARAM__WIDTH + ":300|"));

			// The stored value is the enum's integer, which Execute and ToString parse back with
			// int.TryParse and cast to ELogLevel_Level.
			Parameters.Add(new Parameter(this, EParameterType.Enum, PARAM_LOGLEVEL, "Genera log", "", true,
				Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Normal + ":" + Log.ToString(ELogLevel_Level.Normal) + "|" +
				Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Warning + ":" + Log.ToString(ELogLevel_Level.Warning) + "|" +
				Parameter.OPTIONAL_PARAM__ENUM + ":" + (int)ELogLevel_Level.Critical + ":" + Log.ToString(ELogLevel_Level.Critical)
				));

			Parameters.Add(new Parameter(this, EParameterType.Numeric, PARAM_JUMPNEXTACTIONS, "Salta le prossime", "", true,
				Parameter.OPTIONAL_PARAM__WIDTH + ":100|" +
				Parameter.OPTIONAL_PARAM__MIN + ":0|" +
				Parameter.OPTIONAL_PARAM__UNIT + ":" + RESULT_FOR_JUMP_END));
				
			// Keeps the user-name field visible only for the two user-comparison modes whenever
			// the mode control changes.
			this[PARAM_CHECKMODE].ControllerValueChanged += new ParameterEventHandler(PARAM_CHECKMODE_ControllerValueChanged);
		}
		public override string GetActionDescription()
		{
			return ACTION_DESCRIPTION;
		}
		public override string GetActionType()
		{
			return ACTION_TYPE;
		}
		/// <summary>
		/// e.Result is true whenever the check runs to the end, whether or not the condition held;
		/// it is false only when an exception reaches the outer handlers.
		/// </summary>
		public override void Execute(object sender, DoWorkEventArgs e)
		{
			Log log;
			try
			{
				DateTime dtStart = DateTime.Now;
				string processname = this[PARAM_PROCESS_NAME].Value;
				string checkmode =  this[PARAM_CHECKMODE].Value;
				string username = this[PARAM_USERNAME].Value;
				string loglevel = this[PARAM_LOGLEVEL].Value;
				int iLogLevel = 0;
				// TryParse leaves 0 when the text is empty or not a number, so an unset level or
				// jump count becomes 0.
				int.TryParse(loglevel, out iLogLevel);
				string jumpnextactions = this[PARAM_JUMPNEXTACTIONS].Value;
				int iJumpNextActions = 0;
				int.TryParse(jumpnextactions, out iJumpNextActions);
				
				
				Process matchingProcess = null;
				try
				{
					// The first matching process wins, and any others with the same name are
					// ignored.
					Process[] ProcessArray = Process.GetProcesses();
					if (ProcessArray != null)
					{
						for (int i = 0; i < ProcessArray.Length; i++)
						{
							// Id 0 is skipped before any name is read.
							if (ProcessArray[i].Id == 0) continue;//system idle process

							// ProcessName has no extension, so "service1" matches here, while
							// "service1.exe" only matches through MainModule below. The ==
							// comparison is case-sensitive. Reading MainModule can throw for
							// processes this account may not inspect; the empty catch makes such
							// processes count as non-matching instead of ending the scan.
							try { if (ProcessArray[i].ProcessName == processname) {matchingProcess = ProcessArray[i]; break;} } catch { }
							if (matchingProcess == null)
							{
								try	{ if (ProcessArray[i].MainModule.ModuleName == processname)	{ matchingProcess = ProcessArray[i]; break;	} } catch {	}
							}
						}
					}
				}
				catch (Exception ex)
				{
					log = new Log();
					log.Detail = ELogLevel_Detail.Detail;
					log.Level = ELogLevel_Level.Warning;
					log.Description = "Errore generale: " + processname + " " + ex.ToString();
					AddLog(log);
				}
				string logextra = "";
				ELogLevel_Level ell = ELogLevel_Level.Normal;
				// Example: mode "exist", the process is found, the level is Warning and the jump
				// count is 2, giving a Warning entry ending in " - Salto le prossime 2 azioni". If
				// the process is missing, the entry is Normal with no jump text. Any other mode
				// value matches no case, so the level stays Normal and the jump count is kept as
				// read.
				switch (checkmode)
				{
					case CHECKMODE_EXIST :
						if (matchingProcess != null)
							ell = (ELogLevel_Level)iLogLevel;
						else
							iJumpNextActions = 0;
						break;

					case CHECKMODE_EXIST_USERIS :
					case CHECKMODE_EXIST_USERNOTIS :
						if (matchingProcess != null)
						{
							string tmpUsername = "";
							// An empty return means the PID could not be opened. A non-empty
							// return can still leave tmpUsername empty when the account lookup
							// failed, and in that case the comparisons below run against "".
							if (GetProcessUsernameByPID_byWin32(matchingProcess.Id, out tmpUsername) != "")
							{
								logextra = " (usr:" + tmpUsername + ") ";
								switch (checkmode)
								{
									case CHECKMODE_EXIST_USERIS:
										if (tmpUsername.Trim().ToLower() == username.Trim().ToLower())
											ell = (ELogLevel_Level)iLogLevel;
										else
											iJumpNextActions = 0;
										break;
									case CHECKMODE_EXIST_USERNOTIS:
										if (tmpUsername.Trim().ToLower() != username.Trim().ToLower())
											ell = (ELogLevel_Level)iLogLevel;
										else
											iJumpNextActions = 0;
										break;
								}
							}
							else
								iJumpNextActions = 0;
						}
						else
							iJumpNextActions = 0;
						break;

					case CHECKMODE_NOTEXIST :
						if (matchingProcess == null)
							ell = (ELogLevel_Level)iLogLevel;
						else
							iJumpNextActions = 0;
						break;
				}
				log = new Log();
				log.Level = ell;
				log.Detail = ELogLevel_Detail.Summary;
				if (matchingProcess != null)
					log.Description = "Processo '" + processname + "': presente" + logextra;
				else
					log.Description = "Processo '" + processname + "': non trovato";
				// Within Execute, the jump count only surfaces in this log text.
				if (iJumpNextActions > 0)
					log.Description = log.Description + " - Salto le prossime " + iJumpNextActions + " azioni";
				AddLog(log);					
				

				//end return
				e.Result = true;
				
			}
			catch (Exception ex)
			{
				log = new Log();
				log.Description = this.ToString() + " - Errore interno:" + ex.ToString();
				log.Level = ELogLevel_Level.Critical;
				log.Detail = ELogLevel_Detail.Summary;
				AddLog(log);
				e.Result = false;
			}
			catch
			{
				log = new Log();
				log.Description = this.ToString() + " - Errore grave sconosciuto";
				log.Level = ELogLevel_Level.Critical;
				log.Detail = ELogLevel_Detail.Summary;
				AddLog(log);
				e.Result = false;
			}

		}

		/// <summary>
		/// Builds the one-line summary of the configured check. An unknown mode adds no condition
		/// text, and a jump count of 0 is omitted.
		/// </summary>
		public override string ToString()
		{
			string processname = this[PARAM_PROCESS_NAME].Value;
			string checkmode = this[PARAM_CHECKMODE].Value;
			string username = this[PARAM_USERNAME].Value;
			string jumpnextactions = this[PARAM_JUMPNEXTACTIONS].Value;
			int iJumpNextActions = 0;
			int.TryParse(jumpnextactions, out iJumpNextActions);
			string strLog = "'" + processname + "'";
			switch (checkmode)
			{
				case CHECKMODE_EXIST:
					strLog = strLog + " esistente";
					break;
				case CHECKMODE_EXIST_USERIS:
					strLog = strLog + " esistente, utente=" + username;
					break;
				case CHECKMODE_EXIST_USERNOTIS:
					strLog = strLog + " esistente, utente<>" + username;
					break;
				case CHECKMODE_NOTEXIST:
					strLog = strLog + " non esistente";
					break;
			}
			string loglevel = this[PARAM_LOGLEVEL].Value;
			int iLogLevel = 0;
			int.TryParse(loglevel, out iLogLevel);
			strLog = strLog + " --> " + Log.ToString((ELogLevel_Level)iLogLevel);
			if (iJumpNextActions > 0)
				strLog = strLog + ", salta " + iJumpNextActions + " azioni";
			return "Test: verifica presenza processo [" + strLog + "]";
		}

		#region Controller visibility
		public override void SetValuesToControllers()
		{
			base.SetValuesToControllers();
			//....following things put here, not in CTor, because they need controls resolved after the form is rendered
			PARAM_CHECKMODE_ControllerValueChanged(null, null);
		}
		private void PARAM_CHECKMODE_ControllerValueChanged(object sender, ParameterEventArgs e)
		{
			// Controllers exist only once the editor form is built, so the handler does nothing
			// before that.
			if (this[PARAM_CHECKMODE].Controller == null) return;
			if (this[PARAM_USERNAME].Controller == null) return;
			// It reads the control's current value, not the saved parameter value, so the field
			// follows unsaved edits.
			string value = this[PARAM_CHECKMODE].Controller.GetValue();
			((UserControl)this[PARAM_USERNAME].Controller).Visible = (value == CHECKMODE_EXIST_USERIS || value == CHECKMODE_EXIST_USERNOTIS);

		}
		#endregion //Controller visibility

		/// <summary>
		/// Despite its name, pToken is a process handle. The returned SID is a copy that the caller
		/// frees with Marshal.FreeHGlobal.
		/// </summary>
		public static bool DumpUserInfo(IntPtr pToken, out IntPtr SID)
		{
			// TOKEN_QUERY is the standard access right needed to read token information.
			int TOKEN_QUERY = 0x00000008;
			IntPtr TokenHandle = IntPtr.Zero;
			bool TokenResult = false;
			SID = IntPtr.Zero;
			try
			{
				// If the token cannot be opened, the method returns false and SID stays
				// IntPtr.Zero.
				TokenResult = AdvApi32.OpenProcessToken(pToken, TOKEN_QUERY, ref TokenHandle);
				if (TokenResult)
				{
					TokenResult = ProcessTokenToSid(TokenHandle, out SID);
					Kernel32.CloseHandle(TokenHandle);
				}
				return TokenResult;
			}
			catch (Exception)
			{
				return false;
			}
		}
		private static bool ProcessTokenToSid(IntPtr token, out IntPtr SID)
		{
			AdvApi32.TOKEN_USER tokUser;
			// This is a fixed 256-byte buffer with no retry: if TOKEN_USER plus its SID needs
			// more, GetTokenInformation fails and the method returns false.
			int bufLength = 256;
			IntPtr tokInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufLength);
			bool Result = false;
			SID = IntPtr.Zero;
			try
			{
				Result = AdvApi32.GetTokenInformation(token, AdvApi32.TOKEN_INFORMATION_CLASS.TokenUser, tokInfo, bufLength, ref bufLength);
				if (Result)
				{
					tokUser = (AdvApi32.TOKEN_USER)System.Runtime.InteropServices.Marshal.PtrToStructure(tokInfo, typeof(AdvApi32.TOKEN_USER));
					// The SID lies in tokInfo, freed below: it is copied out first.
					SecurityIdentifier sid = new SecurityIdentifier(tokUser.User.Sid);
					byte[] sidBytes = new byte[sid.BinaryLength];
					sid.GetBinaryForm(sidBytes, 0);
					// A separate HGlobal copy is returned so that the SID outlives tokInfo.
					SID = System.Runtime.InteropServices.Marshal.AllocHGlobal(sidBytes.Length);
					System.Runtime.InteropServices.Marshal.Copy(sidBytes, 0, SID, sidBytes.Length);
				}
				return Result;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				// The buffer is freed on every path, after SID has been copied out of it.
				System.Runtime.InteropServices.Marshal.FreeHGlobal(tokInfo);
			}
		}

		//-----
		public static string GetProcessUsernameByPID_byWin32(int PID, out string UserName)
		{
			string SID = "";//not used here
			return GetProcessUsernameByPID_byWin32(PID, out UserName, out SID);
		}
		/// <summary>
		/// Returns the process name as the success signal and "" when the process cannot be found
		/// or opened. UserName is filled only when the SID translates to an account name; otherwise
		/// it stays "" while the name is still returned.
		/// </summary>
		public static string GetProcessUsernameByPID_byWin32(int PID, out string UserName, out string SID)
		{
			IntPtr SIDi = IntPtr.Zero;
			SID = String.Empty;
			UserName = "";
			try
			{
				// GetProcessById throws for an unknown PID, and reading Handle can throw when
				// access is denied. Both cases land in the outer catch and return "".
				using (Process myProcess = Process.GetProcessById(PID))
				{
					if (DumpUserInfo(myProcess.Handle, out SIDi))
					{
						AdvApi32.ConvertSidToStringSid(SIDi, ref SID);
						// This frees the copy made in ProcessTokenToSid, after its string form has
						// been taken.
						System.Runtime.InteropServices.Marshal.FreeHGlobal(SIDi);
						try
						{
							// Translate throws for SIDs with no mapped account, and the empty
							// catch keeps UserName at "".
							string sUserName = (new SecurityIdentifier(SID)).Translate(typeof(NTAccount)).ToString();
							UserName = sUserName;
						}
						catch
						{
						}
					}
					return myProcess.ProcessName;
				}
			}
			catch
			{
				return "";//PROCESS NOT FOUND
			}
		}
		//------
		public static string GetProcessUsernameByPID_byWMI(int PID, out string UserName)
		{
			String workingDir = "";
			UserName = "";
			String[] OwnerInfo;
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessID=" + PID))
			using (ManagementObjectCollection processes = searcher.Get())
			foreach (ManagementObject mo in processes)
			{
				OwnerInfo = new String[2];
				mo.InvokeMethod("GetOwner", OwnerInfo);
				UserName = OwnerInfo[0];
				if (UserName != "")
				{
					if (mo["ExecutablePath"] != null)
						workingDir = mo["ExecutablePath"].ToString();
					break;
				}
			}
			return workingDir;
		}

	}
}
