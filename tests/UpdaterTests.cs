/*
 * Runs the updater as its own mono process in a fresh folder, with http_proxy pointing its web
 * requests at a local server process that answers with the zips written into the releases folder.
 * Other tests call private updater and licence methods in-process by reflection, routing them to
 * the same server through WebRequest.DefaultWebProxy. Each test instance starts its own server in
 * the constructor, and Dispose kills it and clears the default proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using SecureBackupLibrary;
using Xunit;

namespace SecureBackup.Tests
{
    /// <summary>The updater against the update server stub, and the licence server stand-in.</summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own releases folder: Release writes zips into it and the
        /// server serves them from it.
        /// </summary>
        readonly string releases = TestSupport.NewFolder();
        readonly Process server;
        readonly int port;

        public UpdaterTests()
        {
            // StartServerStub retries a connection up to 50 times, 100 ms apart, so the server is
            // normally listening before a test begins.
            server = TestSupport.StartServerStub(releases, out port);
        }

        public void Dispose()
        {
            server.Kill();
            // Cleared so that a proxy set by one test does not carry over to the next.
            WebRequest.DefaultWebProxy = null;
        }

        void Release(string version)
        {
            // The name Secure_Backup_v<version>.zip is also the file name the first test expects
            // to find under update/.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(releases, "Secure_Backup_v" + version + ".zip"))))
            {
                // This single entry's text lets a test check which release was extracted.
                zip.PutNextEntry(new ZipEntry("leggimi.txt"));
                byte[] text = System.Text.Encoding.ASCII.GetBytes("versione " + version);
                zip.Write(text, 0, text.Length);
            }
        }

        string RunUpdater(out string folder)
        {
            folder = TestSupport.NewFolder();
            string bin = Path.Combine(TestSupport.RepoRoot(), "bin");
            // The updater runs beside the built programs, in a folder where it can create update/.
            foreach (string name in new[] { "SecureBackupUpdater.exe", "SecureBackupService.exe", "SecureBackup.exe", "7z.exe" })
                File.Copy(Path.Combine(bin, name), Path.Combine(folder, name));
            ProcessStartInfo psi = new ProcessStartInfo("mono", "SecureBackupUpdater.exe");
            psi.WorkingDirectory = folder;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // Routes the updater's HTTP requests to the local server, while no_proxy keeps direct
            // loopback connections off the proxy.
            psi.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            psi.EnvironmentVariables["no_proxy"] = "127.0.0.1,localhost";
            Process updater = Process.Start(psi);
            // Standard output is read to the end before waiting, so a full pipe cannot stall the
            // child.
            string output = updater.StandardOutput.ReadToEnd();
            updater.WaitForExit(60000);
            return output;
        }

        [Fact]
        public void ANewerVersionIsDownloadedIntoUpdateAndExtracted()
        {
            Release("9.0.0");
            string folder;
            string output = RunUpdater(out folder);
            Assert.Contains("securebackup:9.0.0", output);
            Assert.Contains("New version available", output);
            Assert.True(File.Exists(Path.Combine(folder, "update", "Secure_Backup_v9.0.0.zip")), output);
            Assert.Equal("versione 9.0.0", File.ReadAllText(Path.Combine(folder, "update", "leggimi.txt")));
        }

        [Fact]
        public void AnArchiveThatDoesNotExtractStopsBeforeTheInstall()
        {
            // A release name with a newer version but plain-text content, so the download succeeds
            // and the extraction fails; only the zip may remain in update/.
            File.WriteAllText(Path.Combine(releases, "Secure_Backup_v9.0.0.zip"), "non è uno zip");
            string folder;
            string output = RunUpdater(out folder);
            Assert.Contains("Unable to unzip", output);
            Assert.DoesNotContain("Stopping SecureBackupService", output);
            Assert.Equal(new[] { "Secure_Backup_v9.0.0.zip" }, Directory.GetFiles(Path.Combine(folder, "update")).Select(Path.GetFileName));
        }

        [Fact]
        public void TheSameVersionLeavesNothingToUpdate()
        {
            // The release has exactly the version of the built SecureBackup.exe, so there is
            // nothing newer and update/ is never created.
            Release(FileVersionInfo.GetVersionInfo(Path.Combine(TestSupport.RepoRoot(), "bin", "SecureBackup.exe")).FileVersion);
            string folder;
            string output = RunUpdater(out folder);
            Assert.Contains("SecureBackup is already updated", output);
            Assert.False(Directory.Exists(Path.Combine(folder, "update")));
        }

        static bool NewVersion(string current, out string file)
        {
            MethodInfo check = typeof(SecureBackupUpdater.Program).GetMethod("TryToDownload_NewVersionAvailable", BindingFlags.NonPublic | BindingFlags.Static);
            // Invoke writes the out parameter back into args[1].
            object[] args = { current, "" };
            bool found = (bool)check.Invoke(null, args);
            file = (string)args[1];
            return found;
        }

        [Fact]
        public void VersionsCompareComponentByComponent()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            Release("1.2.10");
            string file;
            // 1.2.10 against 1.2.9: the third components compare as numbers, 10 > 9, so it is
            // newer, although the plain string order would rank it lower.
            Assert.True(NewVersion("1.2.9", out file));
            Assert.Equal("http://www.dalnevia.example/files/Secure_Backup_v1.2.10.zip", file);
            // Against 1.3.0 the second component 2 < 3 decides, so the release is older; an equal
            // version also gives false and leaves file as "".
            Assert.False(NewVersion("1.3.0", out file));
            Assert.False(NewVersion("1.2.10", out file));
            Assert.Equal("", file);
        }

        [Fact]
        public void TheLicenceServerRefusesEveryRequest()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            ParameterController_License controller = new ParameterController_License();
            MethodInfo request = typeof(ParameterController_License).GetMethod("RequestLicense", BindingFlags.NonPublic | BindingFlags.Instance);
            Parameter_License.CLicenza wanted = new Parameter_License.CLicenza();
            wanted.RagioneSociale = "Cliente";
            wanted.CodiceHDD = "1234";
            // The third slot is the out parameter, which stays null when the request fails.
            object[] args = { "http://www.licensing.example/services/licenze.aspx", wanted, null };
            Assert.Equal("Procedura interrotta per errori", request.Invoke(controller, args));
            Assert.Null(args[2]);
            // Adding an activation code still gets the same refusal.
            wanted.CodiceAttivazione = "ATT-1";
            Assert.Equal("Procedura interrotta per errori", request.Invoke(controller, args));

            Parameter_License.CLicenza newer;
            Assert.False(wanted.CercaAggiornamentoWeb(out newer));
        }
    }
}
