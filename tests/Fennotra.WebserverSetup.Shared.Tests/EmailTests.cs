/*
 * Starts a local aiosmtpd debugging server on a free loopback port for each test, collects every
 * line it prints, and checks that EmailSendlerService delivers mail there. Mail goes either
 * through SMTP settings read from an ISMTPSettingService or through a server given in the call.
 * xUnit builds a new instance per test, so each test gets its own server, which Dispose kills.
 * Received polls the collected output, so a test sends first and then waits for text from its own
 * body.
 */
using System;
using System.Diagnostics;
using System.Text;
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Interfaces;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    /// <summary>
    /// Mail goes to Debian's aiosmtpd on 127.0.0.1, which prints each message it receives.
    /// </summary>
    public sealed class EmailTests : IDisposable
    {
        /// <summary>
        /// Hands the service whatever SMTPSetting a test assigns, so settings come from the test
        /// rather than from storage; if none is assigned, GetSMTPSetting returns null.
        /// </summary>
        private class GivenSetting : ISMTPSettingService
        {
            public SMTPSetting Setting { get; set; }
            public SMTPSetting GetSMTPSetting() => Setting;
        }

        private readonly RecordingLog _log = new RecordingLog();
        /// <summary>
        /// Appended to on the process output thread and read on the test thread, hence the locks
        /// around it.
        /// </summary>
        private readonly StringBuilder _received = new StringBuilder();
        private readonly Process _server;
        private readonly int _port = Tool.FreePort();

        public EmailTests()
        {
            // -u keeps Python's output unbuffered, so each printed message line reaches the
            // redirected stream at once; the Debugging handler prints every message it receives.
            var startInfo = new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -c aiosmtpd.handlers.Debugging -l 127.0.0.1:{_port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // StartServer returns only after the port accepts connections, so no send can reach
            // the port before the server listens.
            _server = Tool.StartServer(startInfo, _port);
            _server.OutputDataReceived += (sender, line) => { lock (_received) { _received.AppendLine(line.Data); } };
            // The OutputDataReceived handler fires only after this call starts the asynchronous
            // reads.
            _server.BeginOutputReadLine();
        }

        private string Received(string expected)
        {
            // Polls up to 50 times at 100 ms, about five seconds, then returns whatever arrived so
            // the assertions can report a missing message.
            for (var i = 0; i < 50 && !_received.ToString().Contains(expected); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            lock (_received)
            {
                return _received.ToString();
            }
        }

        [Fact]
        public void MailIsSentThroughTheStoredSmtpSettingsToValidAddressesOnly()
        {
            var settings = new GivenSetting { Setting = new SMTPSetting { Host = "127.0.0.1", Port = _port.ToString(), UserName = "", Password = "", SendFrom = "setup@fennotra.test" } };
            var sender = new EmailSendlerService(settings, _log);

            // The list mixes ';' and ',' separators; the invalid middle entry is dropped and
            // logged, while the send still returns true.
            Assert.True(sender.SendEmail("admin@fennotra.test; not an address, ops@fennotra.test", "Installed", "<b>ALSANEX is installed</b>"));

            var message = Received("ALSANEX is installed");
            Assert.Contains("From: setup@fennotra.test", message);
            // Both valid addresses end up in one To header, joined by a comma.
            Assert.Contains("To: admin@fennotra.test, ops@fennotra.test", message);
            Assert.Contains("Subject: Installed", message);
            Assert.Contains("Email address:not an address is not valid.", _log.Lines);
        }

        [Fact]
        public void MailIsSentThroughAGivenServer()
        {
            var sender = new EmailSendlerService(new GivenSetting(), _log);

            // This overload takes the sender, recipient, subject, body, host, port and empty
            // credentials directly, while GivenSetting is left with no setting at all.
            sender.SendEmail("setup@fennotra.test", "admin@fennotra.test", "Crash", "The service stopped", "127.0.0.1", _port, "", "");

            var message = Received("The service stopped");
            Assert.Contains("To: admin@fennotra.test", message);
            Assert.Contains("Subject: Crash", message);
        }

        [Fact]
        public void MailWithEmptyStoredSettingsIsNotSent()
        {
            var settings = new GivenSetting { Setting = new SMTPSetting { Host = "", Port = "", UserName = "", Password = "", SendFrom = "" } };

            // An empty host and port make the send fail; the service returns false and logs the
            // exception with the 'exception 1 : ' prefix instead of throwing.
            Assert.False(new EmailSendlerService(settings, _log).SendEmail("admin@fennotra.test", "Installed", "body"));
            Assert.Contains(_log.Lines, line => line.StartsWith("exception 1 : "));
        }

        public void Dispose()
        {
            _server.Kill();
        }
    }
}
