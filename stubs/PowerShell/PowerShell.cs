// Stand-in for PowerShell 5.1's System.Management.Automation, for runs off Windows: only the members
// that HostCmdExecuter calls. Invoke hands the script and its parameters on to pwsh (on PATH) and
// raises pwsh's verbose, warning and error records on the matching streams. It holds no runspace,
// so Dispose has nothing to release.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        // Runs the script with its parameters and prints each record of the three streams as one
        // line behind its stream's name.
        private const string Runner = @"
try {
    & $scriptFile @parameters 4>&1 3>&1 2>&1 | ForEach-Object {
        if ($_ -is [System.Management.Automation.VerboseRecord]) { 'Verbose:' + $_.Message }
        elseif ($_ -is [System.Management.Automation.WarningRecord]) { 'Warning:' + $_.Message }
        elseif ($_ -is [System.Management.Automation.ErrorRecord]) { 'Error:' + $_.Exception.Message }
    }
} catch { 'Error:' + $_.Exception.Message }
";
        private readonly List<KeyValuePair<string, object>> _parameters = new List<KeyValuePair<string, object>>();
        private string _script;

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            // A second AddScript replaces the first here, whereas the real AddScript adds another
            // command to the pipeline.
            _script = script;
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            _parameters.Add(new KeyValuePair<string, object>(parameterName, value));
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var scriptFile = Path.Combine(folder, "script.ps1");
                File.WriteAllText(scriptFile, _script);
                var runnerFile = Path.Combine(folder, "runner.ps1");
                // Each parameter value reaches the script as quoted text through Convert.ToString,
                // so a number or switch arrives as a string. The real AddParameter passes the
                // object itself.
                var parameters = string.Join("; ", _parameters.Select(p => Quote(p.Key) + " = " + Quote(Convert.ToString(p.Value))));
                File.WriteAllText(runnerFile, $"$scriptFile = {Quote(scriptFile)}{Environment.NewLine}$parameters = @{{ {parameters} }}{Runner}");

                var startInfo = new ProcessStartInfo("pwsh", $"-NoLogo -NoProfile -NonInteractive -File \"{runnerFile}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(startInfo))
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        var record = line.Split(new[] { ':' }, 2);
                        var message = record.Length > 1 ? record[1] : string.Empty;
                        switch (record[0])
                        {
                            case "Verbose": Streams.Verbose.Add(new VerboseRecord(message)); break;
                            case "Warning": Streams.Warning.Add(new WarningRecord(message)); break;
                            case "Error": Streams.Error.Add(new ErrorRecord(new Exception(message))); break;
                        }
                    }
                    process.WaitForExit();
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            // This always returns an empty collection: the script's pipeline output is dropped,
            // whereas the real Invoke returns it as PSObjects. Only the stream records carry
            // results here.
            return new Collection<PSObject>();
        }

        public void Dispose()
        {
        }

        private static string Quote(string text)
        {
            return "'" + (text ?? string.Empty).Replace("'", "''") + "'";
        }
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<VerboseRecord> Verbose { get; } = new PSDataCollection<VerboseRecord>();
        public PSDataCollection<WarningRecord> Warning { get; } = new PSDataCollection<WarningRecord>();
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
    }

    public class PSDataCollection<T>
    {
        private readonly List<T> _items = new List<T>();

        public event EventHandler<DataAddedEventArgs> DataAdded;

        public T this[int index] => _items[index];

        public void Add(T item)
        {
            _items.Add(item);
            DataAdded?.Invoke(this, new DataAddedEventArgs(_items.Count - 1));
        }
    }

    public sealed class DataAddedEventArgs : EventArgs
    {
        public DataAddedEventArgs(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    public abstract class InformationalRecord
    {
        protected InformationalRecord(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class VerboseRecord : InformationalRecord
    {
        public VerboseRecord(string message) : base(message) { }
    }

    public class WarningRecord : InformationalRecord
    {
        public WarningRecord(string message) : base(message) { }
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class PSObject
    {
    }
}
