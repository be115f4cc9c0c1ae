using System;
using System.Diagnostics;
using System.IO;

namespace Dalnevia.Shell
{
    public class CommandLine
    {
        /// <summary>
        /// Si hanno tre possibili modalità di esecuzione:
        /// 
        /// NoWait: non si aspetta il termine del comando
        /// 
        /// Wait: si aspetta il termine del comando e viene tornato una stringa vuota
        /// 
        /// WaitAndReturnResults: si aspetta il termine del comando e viene torato il risultato del comando
        /// </summary>
        public enum ExecuteMode
        {
            NoWait = 0,
            Wait = 1,
            WaitAndReturnResults = 2,
        }

        /// <summary>
        /// Permette di eseguire il comando indicato più eventuali parametri.
        /// </summary>
        /// <param name="strCommand">Comando da eseguire</param>
        /// <param name="executeMode">Modalità di esecuzione</param>
        public static string Execute(string strCommand, ExecuteMode executeMode)
        {
            string res = "";

            string[] commands = new string[1];
            commands[0] = strCommand;

            res = Execute(commands, executeMode);

            return res;
        }

        public static string Execute(string[] strCommands, ExecuteMode executeMode)
        {
            string res = "";


            Process proc = new Process();
            // Output and error are redirected only when results are returned, so in other modes
            // the child writes to the inherited console.
            proc.StartInfo.RedirectStandardOutput = (executeMode == ExecuteMode.WaitAndReturnResults);

            proc.StartInfo.RedirectStandardInput = true;

            proc.StartInfo.RedirectStandardError = (executeMode == ExecuteMode.WaitAndReturnResults);
            proc.StartInfo.FileName = "cmd.exe";
            proc.StartInfo.UseShellExecute = false;
            proc.Start();

            StreamWriter stIn = proc.StandardInput;
            stIn.AutoFlush = true;

            for (int i = 0; i < strCommands.Length; i++)
            {
                stIn.Write(strCommands[i] + System.Environment.NewLine);
            }
            // Closing stdin sends end of input to cmd.exe, which then runs out of commands and
            // exits; without it, cmd would keep waiting for more input.
            stIn.Close();

            if (executeMode == ExecuteMode.WaitAndReturnResults)
            {
                StreamReader std_out = proc.StandardOutput;
                StreamReader std_err = proc.StandardError;
                // Stderr is drained asynchronously while stdout is read synchronously, so neither
                // pipe can fill up and block the child.
                System.Threading.Tasks.Task<string> errorReading = std_err.ReadToEndAsync();

                res = std_out.ReadToEnd().Trim();
                // The result is always stdout and stderr joined by a space, so with no stderr it
                // ends in a trailing space.
                res = res + " " + errorReading.Result.Trim();
            }
            else if (executeMode == ExecuteMode.Wait)
            {
                proc.WaitForExit();
            }

            proc.Close();

            return res;
        }

    }
}
