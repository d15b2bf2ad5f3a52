/*
 * Runs external work for the installer. Execute starts a hidden child process, captures its
 * standard error and output, waits for it to exit and logs both. ExecutePowerShell runs script
 * text in-process through the PowerShell SDK and reports whether any error was signalled. Optional
 * callbacks bracket each process run.
 */
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Automation;
using System.Text;

namespace AlsaNex.Shared.Services
{
    public class HostCmdExecuter : IHostCmdExecuter
    {
        private readonly ILog _log;
        public HostCmdExecuter(ILog log)
        {
            _log = log;
        }

        public void Execute(string cmd, string args, string workingDir)
        {
            // Overload without progress callbacks.
            Execute(cmd, args, workingDir, null, null);
        }

        public void Execute(string cmd, string args, string workingDir, Action beforeCallback, Action afterCallback)
        {
            // The before callback runs ahead of process start, so it fires even if starting
            // throws; the after callback is skipped when anything throws.
            beforeCallback?.Invoke();
            var sbErrors = new StringBuilder();
            var sbOutput = new StringBuilder();
            var cmdProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden, //prevent DOS window popup
                    FileName = cmd,
                    WorkingDirectory = workingDir,
                    Arguments = args,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                }
            };

            // Lines arrive on background threads, and the final event carries null Data, which
            // AppendLine turns into an empty line.
            cmdProcess.OutputDataReceived += new DataReceivedEventHandler((s, output) =>
            {
                sbOutput.AppendLine(output.Data);
            });

            cmdProcess.ErrorDataReceived += new DataReceivedEventHandler((s, output) =>
            {
                sbErrors.AppendLine(output.Data);
            });

            cmdProcess.Start();
            cmdProcess.BeginOutputReadLine();
            cmdProcess.BeginErrorReadLine();
            // The parameterless WaitForExit also waits for the asynchronous readers to finish, so
            // both builders are complete when logged. There is no timeout, so the call returns
            // only when the child exits.
            cmdProcess.WaitForExit();
            cmdProcess.Close();

            // Errors and output go into one log entry, errors first.
            _log.Write(sbErrors + Environment.NewLine + sbOutput);
            afterCallback?.Invoke();
        }

        /// <summary>
        /// Returns false when an error record is written, when a verbose or warning message starts
        /// with [error] in any letter case, or when setup or invocation throws; otherwise it
        /// returns true.
        /// </summary>
        public bool ExecutePowerShell(string script, Dictionary<string, string> parameters)
        {
            bool errorsFound = false;
            try
            {
                using var powershell = PowerShell.Create();
                powershell.AddScript(script);
                foreach (var parameter in parameters)
                {
                    powershell.AddParameter(parameter.Key, parameter.Value);
                }

                // The handlers run during Invoke. errorsFound is captured by the closures and read
                // after Invoke returns.
                powershell.Streams.Verbose.DataAdded += (sender, args) =>
                {
                    // args.Index points at the record just added to the collection that raised the
                    // event.
                    var output = ((PSDataCollection<VerboseRecord>)sender)[args.Index];
                    if (output != null)
                    {
                        _log.Write("PowerShell output: " + output.Message);
                        if (output.Message.ToLower().StartsWith("[error]"))
                        {
                            errorsFound = true;
                        }
                    }
                };

                powershell.Streams.Warning.DataAdded += (sender, args) =>
                {
                    var output = ((PSDataCollection<WarningRecord>)sender)[args.Index];
                    if (output != null)
                    {
                        _log.Write("PowerShell output: " + output.Message);
                        if (output.Message.ToLower().StartsWith("[error]"))
                        {
                            errorsFound = true;
                        }
                    }
                };

                powershell.Streams.Error.DataAdded += (sender, args) =>
                {
                    var output = ((PSDataCollection<ErrorRecord>)sender)[args.Index];
                    if (output != null)
                    {
                        _log.Write("PowerShell error: " + output.Exception.Message);
                        errorsFound = true;
                    }
                };
                // Pipeline output objects are discarded, and only the stream handlers decide the
                // result.
                powershell.Invoke();

                return !errorsFound;
            }
            catch (Exception ex)
            {
                _log.Write("Error when executing PowerShell: " + ex.Message);
                return false;
            }
        }

    }
}
