/*
 * Checks a web endpoint for newer versions of the backup service and its GUI, downloads and
 * extracts the update archive, then stops the service and GUI processes, copies the extracted
 * files over the installed ones and restarts the service. Main calls TryToDownload and calls
 * TryToUpdate only when it returns true. The two steps share only the "update" folder beside the
 * assembly, which the first fills and the second copies from. Every message goes both to the
 * console and to the static sbLog buffer, which Main writes to update.log at the end. The outcome
 * becomes the process exit code and, when started with from_gui, is passed to a relaunched GUI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Cache;
using System.Threading;

namespace SecureBackupUpdater {
	class Program {
		/// <summary>
		/// Holds the full console output so Main can save it to update.log; both log helpers below
		/// append to it in step with the console.
		/// </summary>
		static StringBuilder sbLog = new StringBuilder();

		/// <summary>
		/// The numeric values are used as the process exit code and as the N in the --updater-N
		/// argument passed to the GUI, so renumbering them changes both.
		/// </summary>
		private enum resultValues {
			FallimentoNelDownload = 0,
			FallimentoNellAggiornamento = 1,
			NienteDaAggiornare = 2,
			AggiornamentoEseguito = 3
		}

		#region log
		private static void AddLog_Write(string text) {
			Console.Write(text);
			sbLog.Append(text);
		}
		private static void AddLog_WriteLine(string text) {
			Console.WriteLine(text);
			sbLog.AppendLine(text);
		}
		#endregion


		private static bool TryToDownload_NewVersionAvailable(string currentVersion, ref string fileToDownload) {
			bool newVersionFound = false;
			try {
				AddLog_Write("Getting online version: ");

				HttpWebRequest wr = (HttpWebRequest)HttpWebRequest.Create("http://www.dalnevia.example/backend/fileversion.aspx?file=securebackup");
				wr.UserAgent = "Dalnevia Secure Backup Updater";
				string fileDetail;
				using (WebResponse objResponse = wr.GetResponse())
				using (Stream str = objResponse.GetResponseStream())
				using (StreamReader sr = new StreamReader(str)) {
					fileDetail = sr.ReadToEnd();
				}

				if (fileDetail != "" && fileDetail.ToLower().Contains("securebackup:")) {
					string[] arrVersion = currentVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
					int[] arrVersionInt = new int[arrVersion.Length];
					for (int i = 0; i < arrVersion.Length; i++) {
						int.TryParse(arrVersion[i], out arrVersionInt[i]);
					}

					AddLog_WriteLine(fileDetail);
					string[] arrNuovi = fileDetail.ToLower().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < arrNuovi.Length; i++) {
						if (arrNuovi[i].Contains(":")) {
							string newVersion = arrNuovi[i].Substring(arrNuovi[i].IndexOf(":") + 1);

							string[] newVersionArr = newVersion.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
							int[] newVersionInt = new int[newVersionArr.Length];
							for (int n = 0; n < newVersionArr.Length; n++) {
								int.TryParse(newVersionArr[n], out newVersionInt[n]);
							}

							for (int n = 0; n < newVersionInt.Length && n < arrVersionInt.Length; n++) {
								if (newVersionInt[n] < arrVersionInt[n]) break;
								if (newVersionInt[n] > arrVersionInt[n]) {
									fileToDownload = "http://www.dalnevia.example/files/Secure_Backup_v" + newVersion + ".zip";
									newVersionFound = true;
									break;
								}
							}
						}
						if (newVersionFound) break;
					}
				}
			}
			catch (Exception ex) {
				// una richiesta fallita è un errore di download, non "già aggiornato"
				AddLog_WriteLine(ex.Message);
				// The exception travels up through TryToDownload to Main, which maps it to
				// FallimentoNelDownload (0).
				throw;
			}
			return newVersionFound;
		}

		#region Function: try to download new version, if returns true, it has to update
		/// <summary>
		/// Returns true only when a newer archive was downloaded, or was already present, and was
		/// extracted into the update folder. It returns false when nothing is newer or a required
		/// file is missing, and throws on network or extraction errors. The service executable is
		/// checked first. The GUI executable is checked only if the service is current, and it is
		/// compared against the same server list.
		/// </summary>
		public static bool TryToDownload() {

			//Read current SecureBackupService version
			FileInfo myFile = new FileInfo("SecureBackupService.exe");
			// Both executables are looked up relative to the current working directory, while the
			// update folder and 7z.exe are located beside this assembly.
			if (myFile.Exists == false) {
				AddLog_WriteLine("SecureBackupService.exe don't exists");
				return false;
			}
			FileVersionInfo myVersion = FileVersionInfo.GetVersionInfo(myFile.FullName);
			AddLog_WriteLine("Current SecureBackupService.exe version: " + myVersion.FileVersion);

			//Read Online SecureBackupService version
			string fileToDownload = "";
			bool newVersionFound = TryToDownload_NewVersionAvailable(myVersion.FileVersion, ref fileToDownload);

			//Newer version of SecureBackupService not found
			//Read online SecureBackup version

			if (newVersionFound == false) {
				AddLog_WriteLine("SecureBackupService is already updated");
				AddLog_WriteLine("");
				myFile = new FileInfo("SecureBackup.exe");
				if (myFile.Exists == false) {
					AddLog_WriteLine("SecureBackup.exe don't exists");
					return false;
				}
				myVersion = FileVersionInfo.GetVersionInfo(myFile.FullName);
				AddLog_WriteLine("Current SecureBackup.exe version: " + myVersion.FileVersion);

				fileToDownload = "";
				newVersionFound = TryToDownload_NewVersionAvailable(myVersion.FileVersion, ref fileToDownload);

				if (newVersionFound == false) {
					AddLog_WriteLine("SecureBackup is already updated");
					return false;
				}
			}


			//New version found :-)
			//Prepare updater folder
			DirectoryInfo diPath = new FileInfo(typeof(Program).Assembly.Location).Directory;
			DirectoryInfo diUpdater = new DirectoryInfo(Path.Combine(diPath.FullName, "update"));


			if (diUpdater.Exists == false) diUpdater.Create();
			else {
				// Extracted files left over from an earlier run are removed so the copy step
				// installs only this archive's contents; archives are kept, which lets the
				// existence check below reuse a previous download.
				FileInfo[] fiUpdater = diUpdater.GetFiles();
				for (int f = 0; f < fiUpdater.Length; f++) {
					if (fiUpdater[f].Extension != ".zip") fiUpdater[f].Delete(); //hygiene
				}
			}

			//Downloading if needed
			FileInfo tobeDownload = new FileInfo(Path.Combine(diUpdater.FullName, Path.GetFileName(fileToDownload)));
			// The local name comes from the URL, e.g. Secure_Backup_v1.3.0.0.zip, so an archive
			// already fetched for that version is not downloaded again.
			if (tobeDownload.Exists) {
				AddLog_WriteLine("ZIP file already downloaded");
			}
			else {
				AddLog_WriteLine("New version available: starting download...");
				WebClient wbcDownload = new WebClient();
				wbcDownload.Headers.Add("Cache-Control", "no-cache");
				wbcDownload.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
				// The appended query value and the no-cache settings keep caches from serving an
				// old copy; DownloadFile throws on failure, which reaches Main as a download
				// failure.
				wbcDownload.DownloadFile(fileToDownload + "?" + DateTime.Now.Millisecond, tobeDownload.FullName);

				AddLog_WriteLine("Verifying downloaded file...");
				Thread.Sleep(2000);

				//Verify downloaded file
				if (File.Exists(tobeDownload.FullName) == false) { 
					AddLog_WriteLine("Unable to download the new version"); 
					AddLog_WriteLine(" " + fileToDownload); AddLog_WriteLine(" -> " + tobeDownload.FullName); 
					return false; 
				}
			}

			//Unzip Update
			AddLog_WriteLine("Unzipping...");
			FileInfo file7zip = new FileInfo(Path.Combine(diPath.FullName, "7z.exe"));

			if (file7zip.Exists == false) {
				AddLog_WriteLine("Unable to find " + file7zip.FullName);
				return false;
			}

			//Decompress
			string exePar = "e \"" + tobeDownload.FullName + "\" -o\"" + tobeDownload.DirectoryName + "\" -y";
			ProcessStartInfo psiDecompress = new ProcessStartInfo(file7zip.FullName, exePar);
			psiDecompress.WorkingDirectory = file7zip.DirectoryName;
			Process p = Process.Start(psiDecompress);
			p.WaitForExit();
			bool unzipped = p.ExitCode == 0;

			// On success the extracted files are only listed here; XML files are skipped either
			// way and are deleted later by TryToUpdate instead of being installed.
			FileInfo[] fiFinale = diUpdater.GetFiles();
			for (int x = 0; x < fiFinale.Length; x++) {
				if (fiFinale[x].Extension.ToLower() == ".zip") continue;
				else if (fiFinale[x].Extension.ToLower() == ".xml") continue;
				// file estratti in parte: il servizio non deve copiarli
				if (!unzipped) { fiFinale[x].Delete(); continue; }
				AddLog_WriteLine("unzipped: " + fiFinale[x].Name);
			}
			if (!unzipped) {
				AddLog_WriteLine("Unable to unzip " + tobeDownload.FullName);
				// Throwing instead of returning false makes Main report FallimentoNelDownload
				// rather than NienteDaAggiornare.
				throw new Exception("7z exit code " + p.ExitCode);
			}
			AddLog_WriteLine("End of Download section");
			AddLog_WriteLine("");

			return true;
		}
		#endregion

		#region Function: stop program and/or service, update files and restart
		/// <summary>
		/// Returns true only if every extracted file was copied. If an error occurs before the copy
		/// step, it returns false and does not restart the service here; this happens, for example,
		/// when the service is missing or does not stop within 30 seconds. Main's final check then
		/// starts the service.
		/// </summary>
		public static bool TryToUpdate() {
			try {

				//Stop Service
				AddLog_Write("Stopping SecureBackupService...");
				ServiceController ctrl = new ServiceController();
				ctrl.MachineName = ".";
				ctrl.ServiceName = "SecureBackupService";

				// Stop is requested for every state that is running or may become running. Errors
				// from Stop are ignored because WaitForStatus below decides whether the service
				// actually stopped.
				switch (ctrl.Status) {
					case ServiceControllerStatus.Paused:
					case ServiceControllerStatus.PausePending:
					case ServiceControllerStatus.ContinuePending:
					case ServiceControllerStatus.Running:
					case ServiceControllerStatus.StartPending:
						try {
							AddLog_Write(" stopping...");
							ctrl.Stop();
						}
						catch { }
						break;
					case ServiceControllerStatus.Stopped:
						break;
				}
				ctrl.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
				AddLog_WriteLine(" stopped...");


				//Kill SecureBackup if not killed
				AddLog_Write("Stopping SecureBackup... ");
				try {
					// GUI processes get two passes: a close request with short waits, then a fresh
					// list whose survivors are killed. The current process is skipped so the
					// updater never ends itself.
					Process[] prcSecureBackupGUI = Process.GetProcessesByName("SecureBackup");
					foreach (Process proc in prcSecureBackupGUI) {
						if (proc.Id == Process.GetCurrentProcess().Id) { //no care about me...
							AddLog_WriteLine("My ID:" + proc.Id + " continue");
							continue;
						}
						try {
							AddLog_Write(" ID:" + proc.Id + " CloseMainWindow()... ");
							proc.CloseMainWindow(); proc.WaitForExit(2000);
							AddLog_Write(" Close()... ");
							proc.Close(); proc.WaitForExit(2000);
						}
						catch (Exception ex) { AddLog_Write(ex.Message); }
					}
					AddLog_WriteLine("");

					prcSecureBackupGUI = Process.GetProcessesByName("SecureBackup");
					foreach (Process proc in prcSecureBackupGUI) {
						if (proc.Id == Process.GetCurrentProcess().Id) { //no care about me...
							AddLog_WriteLine("My ID:" + proc.Id + " continue");
							continue;
						}
						try {
							AddLog_WriteLine(" ID:" + proc.Id + "  Kill()... ");
							proc.Kill(); proc.WaitForExit(4000);
						}
						catch (Exception ex) { AddLog_Write(ex.Message); }
					}
				}
				catch { }


				//Setup files
				bool copied = true;
				try {
					AddLog_WriteLine("");
					AddLog_WriteLine("Setup");
					DirectoryInfo diPath = new FileInfo(typeof(Program).Assembly.Location).Directory;
					DirectoryInfo diUpdater = new DirectoryInfo(Path.Combine(diPath.FullName, "update"));
					// Archives stay in place and XML files are deleted. Every other file
					// overwrites its namesake beside the assembly and is then removed. A failed
					// copy is logged, makes the result false and leaves that file in the update
					// folder while the loop continues.
					FileInfo[] fiUpdater = diUpdater.GetFiles();
					for (int i = 0; i < fiUpdater.Length; i++) {
						if (fiUpdater[i].Extension.ToLower() == ".zip") continue;
						else if (fiUpdater[i].Extension.ToLower() == ".xml") {
							try {
								fiUpdater[i].Delete();
							}
							catch { }
						}
						else {
							try {
								AddLog_WriteLine("Copying " + fiUpdater[i].Name);
								string destPath = Path.Combine(diPath.FullName, fiUpdater[i].Name);
								fiUpdater[i].CopyTo(destPath, true);
								fiUpdater[i].Delete();
							}
							catch (Exception ex) { AddLog_WriteLine(ex.Message); copied = false; }
						}
					}
				}
				catch { copied = false; }


				//RINFRESCO SERVIZIO
				try {
					AddLog_WriteLine("Stert/Restart SecureBackupService");
					// The service is started regardless of copy success, and a start error is
					// ignored because Main checks the service again before exiting.
					ctrl.Start();
				}
				catch { }
				return copied;
			}
			catch { return false; }
		}
		#endregion

		static int Main(string[] args) {
			AddLog_WriteLine("Dalnevia SecureBackup Updater - Copyright " + DateTime.Today.Year);
			AddLog_WriteLine("");
			AddLog_WriteLine("This program use some 7-Zip program parts");
			AddLog_WriteLine("7-Zip is licensed under the GNU LGPL license"); 
			AddLog_WriteLine("The source code of 7-Zip can be found on http://www.7-zip.org");
			AddLog_WriteLine("");

			#region wait
			// Waits five seconds before any work and prints the remaining seconds after each
			// one-second sleep, truncated toward zero.
			DateTime waitTo = DateTime.Now.AddSeconds(5);
			AddLog_WriteLine("Waiting " + (int)(waitTo - DateTime.Now).TotalSeconds + " sec");
			while (DateTime.Now < waitTo) {
				Thread.Sleep(1000);
				AddLog_Write((int)(waitTo - DateTime.Now).TotalSeconds + " ");
			}
			AddLog_WriteLine("Go!");
			AddLog_WriteLine("");
			#endregion

			// Any exception from either step is reported as FallimentoNelDownload (0). TryToUpdate
			// catches its own errors, so in practice that code comes from TryToDownload.
			resultValues risultatoFinale = resultValues.NienteDaAggiornare;
			try {
				if (TryToDownload()) {
					if (TryToUpdate()) risultatoFinale = resultValues.AggiornamentoEseguito;
					else risultatoFinale = resultValues.FallimentoNellAggiornamento;
				}
				else risultatoFinale = resultValues.NienteDaAggiornare;
			}
			catch { risultatoFinale = resultValues.FallimentoNelDownload; }

			try {
				if (args.Length > 0) {
					if (args[0] == "from_gui") {
						AddLog_WriteLine("");
						AddLog_WriteLine("Program called from GUI");
						DirectoryInfo diPath = new FileInfo(typeof(Program).Assembly.Location).Directory;
						FileInfo fiSecureBackupGUI = new FileInfo(Path.Combine(diPath.FullName, "SecureBackup.exe"));
						if (fiSecureBackupGUI.Exists) {
							// The GUI receives the numeric result, e.g. --updater-3 after a
							// completed update or --updater-2 when nothing was newer; launch
							// errors are swallowed.
							AddLog_WriteLine("Re-launch GUI (SecureBackup.exe --updater-" + (int)risultatoFinale + ")");
							ProcessStartInfo psiLaunch = new ProcessStartInfo(fiSecureBackupGUI.FullName, "--updater-" + (int)risultatoFinale);
							psiLaunch.WorkingDirectory = fiSecureBackupGUI.DirectoryName;
							Process.Start(psiLaunch);
						}
					}
				}
			}
			catch { }

			AddLog_Write("Ensure SecureBackupService running...");
			ServiceController ctrl = new ServiceController();
			ctrl.MachineName = ".";
			ctrl.ServiceName = "SecureBackupService";

			// Any state other than Running or StartPending triggers a Start, so a service left
			// stopped by a failed update gets another start attempt. A start error is only logged.
			switch (ctrl.Status) {
				case ServiceControllerStatus.Running:
				case ServiceControllerStatus.StartPending:
					try {
						AddLog_Write(" already running...");
					}
					catch { }
					break;
				default:
					try {
						AddLog_Write(" -> Start! ...");
						ctrl.Start();
					}
					catch (Exception ex) { AddLog_WriteLine(ex.Message); }
					break;
			}

			// update.log is written to the current working directory, replacing any earlier log.
			// Write errors are ignored so the result code is still returned.
			try { File.WriteAllText("update.log", sbLog.ToString()); }
			catch { }
			return (int)risultatoFinale;
		}
	}
}
