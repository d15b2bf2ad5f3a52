/*
 * Contract for running an external command in a working directory, optionally with callbacks
 * before and after it, and for running a PowerShell script with named parameters.
 */
using System.Collections.Generic;

namespace AlsaNex.Shared.Services.Interfaces
{
    public interface IHostCmdExecuter
    {
        void Execute(string cmd, string args, string workingDir);
        void Execute(string cmd, string args, string workingDir, System.Action beforeCallback, System.Action afterCallback);
        bool ExecutePowerShell(string script, Dictionary<string, string> parameters);
    }
}
