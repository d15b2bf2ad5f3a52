/*
 * Wraps file system, process and event log calls behind IHostingSystem, so the installer services
 * reach the machine through one interface. Most members forward directly to System.IO, Process or
 * EventLog. GetCommandArguments parses switch-style command-line arguments into a dictionary.
 * RemoveProcessByFilePath kills running processes whose executable path matches a given file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AlsaNex.Shared.Services.Interfaces;
using Update.Helper;

namespace AlsaNex.Shared.Services
{
    public class HostingSystem : IHostingSystem
    {
        #region "system directory file file info"
        public string PathCombine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public bool DirectoryExists(string folder)
        {
            // Returns false instead of throwing when the folder is missing, and also returns false
            // for a path that names a file.
            return new DirectoryInfo(folder).Exists;
        }

        public DirectoryInfo GetParentDirectoryInformation(string folder)
        {
            // Null for a root directory.
            return new DirectoryInfo(folder).Parent;
        }

        public IEnumerable<FileInfo> GetFiles(DirectoryInfo di)
        {
            return di.GetFiles();
        }

        public DirectoryInfo GetDirectoryInformation(string folder)
        {
            return new DirectoryInfo(folder);
        }

        public string GetDirectoryName(string pathname)
        {
            return Path.GetDirectoryName(pathname);
        }

        public void CreateDirectory(string directoryName)
        {
            // Also creates missing parents, and does nothing if the directory already exists.
            Directory.CreateDirectory(directoryName);
        }

        public DateTime GetDateTimeNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Writes two entries under source, informationText as a warning and then the exception
        /// message as an error, so exception must not be null.
        /// </summary>
        public void WriteToEventViewer(string eventViewerLogName, string source, Exception exception, string informationText)
        {
            using (var eventLog = new EventLog(eventViewerLogName))
            {
                eventLog.Source = source;
                eventLog.WriteEntry(informationText,
                    EventLogEntryType.Warning);
                eventLog.WriteEntry(exception.Message,
                    EventLogEntryType.Error);
            }
        }

        public string GetTempPath()
        {
            return Path.GetTempPath();
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetDirectories(path, searchPattern, searchOption);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            // With recursive false, a non-empty directory makes this throw.
            Directory.Delete(path, recursive);
        }

        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public string GetFileName(string fileName)
        {
            return Path.GetFileName(fileName);
        }

        /// <summary>
        /// Starts the process without waiting for it. Disposing the Process object only releases
        /// the handle, so the child keeps running.
        /// </summary>
        public void StartProcessHidden(string cmd, string args, string workingDir)
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden, //prevent DOS window popup
                    FileName = cmd,
                    WorkingDirectory = workingDir,
                    Arguments = args,
                }
            };
            process.Start();
        }

        public string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public bool FileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        public string GetFilePath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        /// <summary>
        /// Parses arguments like -a x /b:'y' --c into a=x, b=y, c=true. A token starting with -, --
        /// or / names a parameter, optionally followed by = or : and a value. A plain token is the
        /// value of the pending parameter, and a parameter without a value becomes true. The first
        /// value for a name wins, and a plain token with no pending parameter is dropped.
        /// </summary>
        public StringDictionary GetCommandArguments(string[] args)
        {
            // StringDictionary stores keys in lower case, so later lookups ignore the case of the
            // switch name.
            var arguments = new StringDictionary();
            if (args == null)
            {
                return arguments;
            }

            if (args.Any() == false)
            {
                return arguments;
            }

            // Split with a limit of 3: the prefix match leaves an empty first part, the name is
            // the second, and the first = or : after the name separates the value, so -k=v:w gives
            // "", k and v:w.
            var splitter = new Regex(@"^-{1,2}|^/|(?<=^[-/][^=:]*)[=:]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Strips one optional quote of either kind at each end, so 'v' and "v" both become v.
            var remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string parameter = null;

            foreach (var txt in args)
            {
                // Look for new parameters (-,/ or --) and a possible enclosed value (=,:)
                var parts = splitter.Split(txt, 3);

                // Two or three parts arise only from tokens starting with -, -- or /, so a value
                // like -5 is read as a parameter named 5.
                switch (parts.Length)
                {
                    //// Found a value (for the last parameter found (space separator))
                    case 1:
                        // A value with no parameter waiting is ignored.
                        if (parameter == null) continue;
                        if (!arguments.ContainsKey(parameter))
                        {
                            parts[0] = remover.Replace(parts[0], "$1");
                            arguments.Add(parameter, parts[0]);
                        }
                        parameter = null;
                        continue;

                    //// Found just a parameter
                    case 2:
                        // The last parameter is still waiting. With no value, set it to true.
                        if (parameter != null)
                        {
                            if (!arguments.ContainsKey(parameter)) arguments.Add(parameter, "true");
                        }

                        parameter = parts[1];

                        continue;
                    case 3:
                        //// Parameter with enclosed value
                        // The last parameter is still waiting. With no value, set it to true.
                        if (parameter != null)
                        {
                            if (!arguments.ContainsKey(parameter)) arguments.Add(parameter, "true");
                        }

                        parameter = parts[1];

                        // Remove possible enclosing characters (",')
                        if (!arguments.ContainsKey(parameter))
                        {
                            parts[2] = remover.Replace(parts[2], "$1");
                            System.Console.WriteLine("Parameter Key: '" + parts[1] + "' value:'" + parts[2] + "'");
                            arguments.Add(parameter, parts[2]);
                        }

                        parameter = null;
                        continue;
                }
            }
            // In case a parameter is still waiting
            if (parameter != null)
            {
                // A final switch with no value becomes true.
                if (!arguments.ContainsKey(parameter)) arguments.Add(parameter, "true");
            }

            return arguments;
        }

        /// <summary>
        /// Kills each local process whose name equals destFile's file name without extension and
        /// whose full image path equals destFile ignoring case; for example, C:\App\svc.exe matches
        /// only processes named svc that run from that exact path. Returns a text report of kills
        /// and errors, empty when destFile is null or empty or nothing matched.
        /// </summary>
        public string RemoveProcessByFilePath(string destFile)
        {
            if (string.IsNullOrEmpty(destFile))
            {
                return string.Empty;
            }
            var sb = new System.Text.StringBuilder();
            var filename = Path.GetFileNameWithoutExtension(destFile);
            try
            {
                var processList = Process.GetProcessesByName(filename, Environment.MachineName);
                // This parameter takes in the Buffer size, and it returns the size needed.

              
                var nCapacity = 1024u;
                var lpExeName = new System.Text.StringBuilder((int)nCapacity);
                foreach (var process in processList)
                {
                    lpExeName.Clear();

                    try
                    {
                        
                        // Reset before each call because the query overwrites nCapacity with the
                        // length it wrote.
                        nCapacity = (uint)lpExeName.Capacity;
                        // A zero return means the path could not be read, and the process is
                        // skipped. Reading Handle can itself throw for processes that cannot be
                        // opened, and the catch below reports that.
                        if (Win32APIDllWrapper.QueryFullProcessImageName(process.Handle, 0, lpExeName, out nCapacity) == 0)
                        {
                            continue;
                        }

                        var processImageName = lpExeName.ToString();
                        if (!destFile.Equals(processImageName,StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        // Kill does not wait for the process to exit.
                        process.Kill();
                        sb.AppendLine($"Process Name:{process} has been successfully killed");
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine($"Error to kill process:{process} => {ex}");
                    }
                }
            }
            catch (Exception exception)
            {
                sb.AppendLine($"Error RemoveProcessByFilePath => {exception}");
            }

            return sb.ToString();
        }
        #endregion
    }
}
