/*
 * Shared helpers for the tests: a log that records lines in memory, self-deleting temp folders,
 * process and port utilities, and a fixture that runs a local web API server over a data folder it
 * prepares. The assembly attribute turns off parallel test runs because tests change process-wide
 * state, such as the current directory, the machine certificate store and an environment variable.
 * Servers are started through StartServer, which waits for the port before returning, and are
 * killed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AlsaNex.Shared.Services.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fennotra.WebserverSetup.Shared.Tests
{
    /// <summary>
    /// Implements ILog by appending each message to Lines, so tests can check exact lines or Text,
    /// which is the lines joined by '\n'; it writes no file, so LogFileName is null.
    /// </summary>
    public class RecordingLog : ILog
    {
        public List<string> Lines { get; } = new List<string>();
        public string LogFileName => null;
        public string Text => string.Join("\n", Lines);
        public void Write(string txt) => Lines.Add(txt);
        /// <summary>
        /// When the exception is null, the line is the text followed by a single space.
        /// </summary>
        public void Write(string txt, Exception ex) => Lines.Add(txt + " " + ex?.Message);
    }

    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// A new GUID name under the system temp path keeps each test's folder apart from the
        /// others.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Joins the folder with any number of parts, e.g. Combine("Logs", "install.log") gives
        /// &lt;Path&gt;/Logs/install.log.
        /// </summary>
        public string Combine(params string[] parts) => System.IO.Path.Combine(new[] { Path }.Concat(parts).ToArray());

        /// <summary>Writes a file below the folder, making its folders, and gives its full path.</summary>
        public string Write(string relativePath, string content)
        {
            var file = Combine(relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>
        /// Deletes the folder recursively, with everything the test wrote into it.
        /// </summary>
        public void Dispose() => Directory.Delete(Path, true);
    }

    public static class Tool
    {
        /// <summary>Runs a command of this machine (7zz, chmod, openssl) and waits for it.</summary>
        public static void Run(string command, string arguments, string workingDir)
        {
            var startInfo = new ProcessStartInfo(command, arguments) { WorkingDirectory = workingDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(startInfo))
            {
                // stderr is read asynchronously while stdout is read to the end, so neither pipe
                // can fill and block the child process.
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                errors.Wait();
                process.WaitForExit();
                // A nonzero exit code fails the test that called Run.
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose a free loopback port, which is read back and then
        /// released for the server to take.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts a server and waits until it takes connections on the port.</summary>
        public static Process StartServer(ProcessStartInfo startInfo, int port)
        {
            var process = Process.Start(startInfo);
            // Tries to connect up to 100 times at 100 ms, about ten seconds, while the server
            // starts.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return process;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            // On timeout the process is killed so that it does not outlive the failed test.
            process.Kill();
            throw new TimeoutException(startInfo.FileName + " did not listen on " + port);
        }
    }

    /// <summary>
    /// The web API stand-in on 127.0.0.1, serving a data folder made here, with FennotraWebApi
    /// pointing at it.
    /// </summary>
    public sealed class WebApiFixture : IDisposable
    {
        /// <summary>
        /// The account with a profile file in the data folder; tests use it for profile lookups and
        /// hashed account tokens.
        /// </summary>
        public const string AccountCode = "ACC1";
        private readonly Process _server;

        public TempFolder Data { get; } = new TempFolder();

        public WebApiFixture()
        {
            // Each repository list holds one 'file|version' line per file and ends with a newline.
            Data.Write("repos/ALSANEX/_repository.list", "A.jz|1.0\nB.jz|1.0\n");
            Data.Write("repos/ALSANEX/A.jz", "content of A");
            Data.Write("repos/ALSANEX/B.jz", "content of B");
            Data.Write("repos/ALSANEXSet/_repository.list", "C.jz|2.0\n");
            Data.Write("repos/ALSANEXSet/C.jz", "content of C");
            Data.Write("accounts/" + AccountCode + ".json", "{\n  \"CompanyName\": \"Fennotra Test\",\n  \"SMTPServer\": \"mail.test\"\n}");
            Data.Write("ApplicationCodes.json", "[{\"ApplicationCode\":\"WS\",\"IsCustomerApplication\":true,\"IsServerSide\":true},{\"ApplicationCode\":\"FT\",\"IsCustomerApplication\":false,\"IsServerSide\":false}]");
            var port = Tool.FreePort();
            // The server executable is taken from the test binary folder and gets the port and the
            // data folder as arguments.
            var webApi = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebApi.exe");
            _server = Tool.StartServer(new ProcessStartInfo(webApi, $"{port} \"{Data.Path}\"") { UseShellExecute = false, RedirectStandardOutput = true }, port);
            // Points the library's web API address at the local server for as long as the fixture
            // lives.
            Environment.SetEnvironmentVariable("FennotraWebApi", $"http://127.0.0.1:{port}/api");
        }

        /// <summary>What the stand-in recorded of the notices, credentials and crash reports.</summary>
        public string Requests => File.Exists(Data.Combine("requests.log")) ? File.ReadAllText(Data.Combine("requests.log")) : "";

        public void Dispose()
        {
            // Clears the variable first, then stops the server and deletes its data folder.
            Environment.SetEnvironmentVariable("FennotraWebApi", null);
            _server.Kill();
            Data.Dispose();
        }
    }

    /// <summary>
    /// Every class marked [Collection("WebApi")] shares one WebApiFixture, so the server starts
    /// once for all of them.
    /// </summary>
    [CollectionDefinition("WebApi")]
    public class WebApiCollection : ICollectionFixture<WebApiFixture>
    {
    }
}
