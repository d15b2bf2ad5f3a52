/*
 * Checks the smaller shared helpers one at a time: command-line parsing by HostingSystem,
 * splitting account names, detecting the application folder, writing log files, and the
 * validation, hashing, conversion and configuration helpers. The tests share no state, and each
 * folder they use comes from a TempFolder that is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;
using Update.Helper;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    public class HelperTests
    {
        [Fact]
        public void CommandLineIsParsedInTheFormsOfTheSetupHelp()
        {
            // Options may start with -- or /, and their value may follow ':' or '=' or come as the
            // next argument; the value starts after the first separator, so 'p:w' and the quoted
            // path keep their own colons, and the quotes are stripped.
            var args = new HostingSystem().GetCommandArguments(new[]
            {
                "--user:domain\\user", "/pwd=p:w", "--dbserver", "localhost", "--pvxpath:\"C:\\Fennotra App\\GJCWIN\"", "--help", "/tcpport", "8351"
            });

            Assert.Equal("domain\\user", args["user"]);
            Assert.Equal("p:w", args["pwd"]);
            Assert.Equal("localhost", args["dbserver"]);
            Assert.Equal("C:\\Fennotra App\\GJCWIN", args["pvxpath"]);
            // An option that has no value and is followed by another option is stored as "true".
            Assert.Equal("true", args["help"]);
            Assert.Equal("8351", args["tcpport"]);
            // A null argument array gives an empty dictionary, not an exception.
            Assert.Empty(new HostingSystem().GetCommandArguments(null));

            args = new HostingSystem().GetCommandArguments(new[] { "--pvxpath", "C:\\GJCWIN", "--email", "admin@fennotra.test" });
            Assert.Equal("C:\\GJCWIN", args["pvxpath"]);
            // A count of 2 shows that a value given as the next argument does not become a key of
            // its own.
            Assert.Equal(2, args.Count);
        }

        [Fact]
        public void AccountNameIsSplitIntoDomainAndUser()
        {
            var accounts = new UserAccountService(new RecordingLog());

            Assert.Equal(("dom", "svc"), (accounts.GetDomain("dom\\svc"), accounts.GetUsername("dom\\svc")));
            Assert.Equal(("dom.test", "svc"), (accounts.GetDomain("svc@dom.test"), accounts.GetUsername("svc@dom.test")));
            Assert.Equal(("", "svc"), (accounts.GetDomain("svc"), accounts.GetUsername("svc")));
        }

        [Fact]
        public void FennotraDirectoryNeedsSbbwinExe()
        {
            using (var folder = new TempFolder())
            {
                var log = new RecordingLog();
                var validation = new UIValidation(new HostingSystem(), log);

                // An empty folder fails and logs the reason, and a folder that does not exist
                // fails as well.
                Assert.False(validation.IsFennotraDirectory(folder.Path));
                Assert.Contains("sbbwin.exe file is not in", log.Text);
                Assert.False(validation.IsFennotraDirectory(folder.Combine("missing")));

                // The upper-case file name still counts, so the check matches the executable's
                // name without regard to case.
                folder.Write("SBBWIN.EXE", "");
                Assert.True(validation.IsFennotraDirectory(folder.Path));
            }
        }

        [Fact]
        public void LogLineIsWrittenIntoAFolderNotYetMade()
        {
            using (var folder = new TempFolder())
            {
                var logFile = folder.Combine("Logs", "install.log");

                // The Logs folder does not exist beforehand; the log writer creates it.
                LogFactory.Create(logFile).Write("Installing", new Exception("disk full"));

                // A line is a 'yyyy-MM-dd HH:mm:ss' timestamp, the text, the exception message and
                // an 'Inner exception:' part that stays empty when there is no inner exception.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d Installing disk full, Inner exception: \r?\n$", File.ReadAllText(logFile));
            }
        }

        [Fact]
        public void Helpers()
        {
            Assert.True(Utilities.IsValidEmail("admin@fennotra.test"));
            // A display-name form with angle brackets is rejected; only the bare address passes.
            Assert.False(Utilities.IsValidEmail("Admin <admin@fennotra.test>"));
            Assert.False(Utilities.IsValidEmail("not an address"));

            // The digest comes back as 32 lowercase hex characters.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".Md5GenerateHash());

            // 'yes', '1' and 'True' count as true, while 'on' does not.
            Assert.True(Converter.StringToBoolean("yes"));
            Assert.True(Converter.StringToBoolean("1"));
            Assert.True(Converter.StringToBoolean("True"));
            Assert.False(Converter.StringToBoolean("on"));

            // Keys missing from the dictionary, such as DBPassword, come back as null.
            var configuration = new FennotraConfiguration(new Dictionary<string, string> { { "DBServer", "srv" }, { "AccountCode", "ACC1" } });
            Assert.Equal(("srv", "ACC1"), (configuration.DBServer, configuration.AccountCode));
            Assert.Null(configuration.DBPassword);
        }
    }
}
