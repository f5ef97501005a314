/*
 * Launches the PowerShell language server and waits for it to report where to connect.
 * StartServerProcess creates a numbered log directory and a session details path inside the
 * session temp directory. It then builds the command that runs the start script with host details,
 * referenced assemblies and an optional generated module of external variables, and starts
 * powershell with it. Finally it polls for the session details JSON the server writes, and returns
 * the process with the reported pipe name when the status is started. A process that exits, any
 * other status, or no readable file within the polling window each throw.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Veldevik.Syntax.Parsers.Lsp.PowerShell
{
    internal static class PowerShellServerProcessStarter
    {
        /// <summary>
        /// Windows PowerShell on Windows; PowerShell 7 (pwsh) elsewhere.
        /// </summary>
        public static readonly string PowerShellCommand = Veldevik.Common.Consts.IsWindows ? "powershell" : "pwsh";

        public static Result StartServerProcess(
            string mainScriptFileName,
            string sessionTempDirectory,
            int sessionId,
            string[] referencedAssemblies,
            IReadOnlyList<ExternalVariable> externalVariables)
        {
            string sessionLogDirectory = CreateSessionLogDirectory(sessionTempDirectory, sessionId);
            string sessionDetailsFilePath = GetSessionDetailsFilePath(sessionTempDirectory, sessionId);

            var commandLineArguments =
                GetScriptCommandLineArguments(
                    mainScriptFileName,
                    Path.GetDirectoryName(Path.GetDirectoryName(mainScriptFileName)),
                    sessionDetailsFilePath,
                    sessionLogDirectory,
                    referencedAssemblies,
                    externalVariables);

            var process = StartPowerShellProcess(commandLineArguments);

            try
            {
                var sessionDetails = WaitForSessionDetails(
                    sessionDetailsFilePath,
                    process);

                return new Result(process, GetServerPipeName(sessionDetails));
            }
            catch
            {
                try { process.Kill(); } catch (System.Exception) { }
                process.Dispose();
                throw;
            }
        }

        private static string GetServerPipeName(JObject sessionDetails)
        {
            var status = sessionDetails["status"]!.Value<string>();
            if (status != "started")
                throw new System.Exception(
                    "PowerShell language server has failed to initialize. Session status: " + status);

            return sessionDetails["languageServicePipeName"]!.Value<string>();
        }

        private static JObject WaitForSessionDetails(string sessionDetailsFilePath, Process serverProcess)
        {
            // Ten attempts with a 500 ms pause between them allow about five seconds before giving
            // up.
            int waitCount = 10;
            while (waitCount-- > 0)
            {
                // An early exit is reported with the process's standard error text, which is why
                // stderr is redirected.
                if (serverProcess.HasExited)
                    throw new System.Exception("PowerShell language server process quit unexpectedly. " +
                                               serverProcess.StandardError.ReadToEnd());

                try
                {
                    // FileShare.None makes the open fail while another handle still has the file
                    // open, and a half-written file fails to parse; both exceptions are swallowed
                    // so the loop tries again.
                    using var file = new FileStream(
                        sessionDetailsFilePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.None);
                    using var reader = new StreamReader(file);

                    return JObject.Parse(reader.ReadToEnd());
                }
                catch (System.Exception)
                {
                }

                Thread.Sleep(500);
            }

            throw new System.Exception("PowerShell language server has failed to initialize.");
        }

        public class Result
        {
            public Result(Process process, string pipeName)
            {
                Process = process;
                PipeName = pipeName;
            }

            public Process Process { get; }

            public string PipeName { get; }
        }

        private static Process StartPowerShellProcess(string scriptCommandLineArguments)
        {
            // -NoProfile keeps profile scripts out of the server session, and the execution policy
            // is lifted for this process only; the whole script command is wrapped in one pair of
            // double quotes.
            var arguments = new[]
            {
                "-NoProfile",
                "-ExecutionPolicy",
                "Unrestricted",
                "-Command \"" + scriptCommandLineArguments + "\""
            };

            var startInfo = new ProcessStartInfo
            {
                FileName = PowerShellCommand,
                Arguments = string.Join(" ", arguments),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };

            var process = new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true
            };

            process.Start();
            return process;
        }

        /// <summary>
        /// Backtick is PowerShell's escape character, so C:\My Dir becomes C:\My` Dir and stays one
        /// argument.
        /// </summary>
        private static string EscapeSpacesForPowerShell(string v)
            => v.Replace(" ", "` ");

        /// <summary>
        /// The command sits inside the double quotes of -Command, so values that need quoting are
        /// wrapped in backslash-escaped quotes to survive command-line parsing, and spaces in paths
        /// are backtick-escaped. When assemblies are given, they are loaded first with Add-Type,
        /// each single-quoted with its quotes doubled: C:\a.dll and C:\b's.dll give Add-Type -Path
        /// 'C:\a.dll','C:\b''s.dll'; followed by the script call.
        /// </summary>
        private static string GetScriptCommandLineArguments(
            string scriptFile,
            string bundleDirectory,
            string sessionDetailsFile,
            string sessionLogDirectory,
            string[] referencedAssemblies,
            IReadOnlyList<ExternalVariable> externalVariables)
            => (referencedAssemblies.Any() ? $"Add-Type -Path {string.Join(",", referencedAssemblies.Select(x => $"'{x.Replace("'", "''")}'").ToArray())}; " : string.Empty) +
                                     $"\"{EscapeSpacesForPowerShell(scriptFile)}\" " +
                                     "-HostName \\\"VeldeVik PowerShell Parser Host\\\" " +
                                     "-HostProfileId \"Veldevik.Syntax.Parsers.Lsp.PowerShell\" " +
                                     $"-HostVersion \"{GetHostVersion()}\" " +
                                     $"-BundledModulesPath \\\"{EscapeSpacesForPowerShell(bundleDirectory)}\\\" " +
                                     "-LogLevel \"Verbose\" " +
                                     $"-LogPath \"{EscapeSpacesForPowerShell(sessionLogDirectory)}\" " +
                                     $"-SessionDetailsPath \"{EscapeSpacesForPowerShell(sessionDetailsFile)}\" " +
                                     "-FeatureFlags @() " +
                                     $"-AdditionalModules {GetAdditinalModules(externalVariables)}";

        private static string GetAdditinalModules(IReadOnlyList<ExternalVariable> externalVariables)
        {
            // Null or empty input passes an empty array; otherwise a module file is generated, and
            // its path is passed in escaped quotes.
            if (externalVariables == null || externalVariables.Count == 0)
                return $"@()";
            return $"\\\"{ExternalVariablesGeneratedModuleService.GetGeneratedCodeFile(externalVariables)}\\\"";
        }

        private static string GetSessionDetailsFilePath(string root, int sessionId)
        {
            string fileName = $"SessionLog_{sessionId}.json";

            return Path.Combine(root, fileName);
        }

        private static string GetHostVersion()
            => typeof(PowerShellServerManager).Assembly.GetName().Version!.ToString();

        private static string CreateSessionLogDirectory(string root, int sessionId)
        {
            string directoryName = "SessionLog_" + sessionId;

            return Directory.CreateDirectory(Path.Combine(root, directoryName)).FullName;
        }
    }
}
