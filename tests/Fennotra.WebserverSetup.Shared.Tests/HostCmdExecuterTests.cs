/*
 * Runs real processes through HostCmdExecuter, a shell command in a given working folder and
 * PowerShell scripts with named parameters, and checks what lands in a RecordingLog. For
 * PowerShell, warnings leave the run successful, while Write-Error or a verbose line tagged
 * [ERROR] makes ExecutePowerShell return false.
 */
using System.Collections.Generic;
using AlsaNex.Shared.Services;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    public class HostCmdExecuterTests
    {
        private readonly RecordingLog _log = new RecordingLog();

        [Fact]
        public void CommandRunsInItsFolderWithItsOutputLogged()
        {
            using (var folder = new TempFolder())
            {
                var callbacks = 0;

                // The shell prints its working folder to stdout and a word to stderr; both streams
                // are logged, and together the two callbacks run twice.
                new HostCmdExecuter(_log).Execute("/bin/sh", "-c \"pwd; echo failure >&2\"", folder.Path, () => callbacks++, () => callbacks++);

                Assert.Contains(folder.Path, _log.Text);
                Assert.Contains("failure", _log.Text);
                Assert.Equal(2, callbacks);
            }
        }

        [Fact]
        public void PowerShellScriptRunsWithItsParametersAndVerboseLinesLogged()
        {
            var script = "param($serviceName, $password) Write-Verbose \"Updating $serviceName with $password\" -Verbose; Write-Warning 'certificate expires soon'";

            // The password contains a single quote, which checks that parameter values reach the
            // script intact.
            var ok = new HostCmdExecuter(_log).ExecutePowerShell(script, new Dictionary<string, string> { { "serviceName", "Fennotra Communication Services" }, { "password", "it's" } });

            Assert.True(ok, _log.Text);
            Assert.Contains("PowerShell output: Updating Fennotra Communication Services with it's", _log.Lines);
            // Warnings are logged with the same 'PowerShell output:' prefix as verbose lines and
            // do not fail the run.
            Assert.Contains("PowerShell output: certificate expires soon", _log.Lines);
        }

        [Theory]
        [InlineData("Write-Verbose '[ERROR] no certificate' -Verbose", "PowerShell output: [ERROR] no certificate")]
        [InlineData("Write-Error 'access denied'", "PowerShell error: access denied")]
        public void PowerShellErrorsAreReported(string script, string logged)
        {
            Assert.False(new HostCmdExecuter(_log).ExecutePowerShell(script, new Dictionary<string, string>()));
            Assert.Contains(logged, _log.Lines);
        }
    }
}
