/*
 * Checks ConfigurationService with the real file system and serializer. A settings file must
 * round-trip with its two passwords absent from the file's text and plain again when read back. A
 * write into a folder that does not exist must be refused and must leave the object's passwords
 * untouched. The two connection-string builders must give exactly the expected strings.
 * RecordingLog only takes the place of the log.
 */
using System.IO;
using AlsaNex.Setup.Shared.Models;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Utilities;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    public class ConfigurationServiceTests
    {
        private readonly RecordingLog _log = new RecordingLog();

        /// <summary>
        /// Each test builds its own service from the same helper classes the setup uses, so the
        /// password handling under test is theirs.
        /// </summary>
        private ConfigurationService CreateService() =>
            new ConfigurationService(new HostingSystem(), new FileOperation(), SerializerFactory.Create(), new UserAccountService(_log));

        [Fact]
        public void SettingsFileIsSavedWithEncryptedPasswordsAndReadBackPlain()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.Combine("ALSANEXServiceData.json");
                var service = CreateService();

                // True means the file was written; the passwords checked below come from this
                // object.
                Assert.True(service.CreateServiceDataConfig(new ServiceDataConfig { AccountCode = "ACC1", DBPassword = "db-secret", DomainUserPwd = "win-secret", TcpPortNumber = 8351 }, file));
                var text = File.ReadAllText(file);
                // Only the absence of the plain text is checked, not any particular encrypted
                // form.
                Assert.DoesNotContain("db-secret", text);
                Assert.DoesNotContain("win-secret", text);

                var read = service.GetServiceDataConfig(file);
                // A tuple compares all four values in one assertion; 8351 shows a number survives
                // the round trip.
                Assert.Equal(("ACC1", "db-secret", "win-secret", 8351), (read.AccountCode, read.DBPassword, read.DomainUserPwd, read.TcpPortNumber));

                read.AccountCode = "ACC2";
                // The update gets the object read back with plain passwords, and the next read
                // shows it rewrote the same file.
                Assert.True(service.UpdateServiceDataConfig(read, file));
                Assert.Equal("ACC2", service.GetServiceDataConfig(file).AccountCode);
            }
        }

        [Fact]
        public void SettingsFileInMissingFolderIsRefusedAndPasswordsStayPlain()
        {
            var config = new ServiceDataConfig { DBPassword = "db-secret" };

            // The call must return false rather than throw, since an exception would fail the
            // test.
            Assert.False(CreateService().CreateServiceDataConfig(config, Path.Combine(Path.GetTempPath(), "no-such-folder-4711", "data.json")));
            Assert.Equal("db-secret", config.DBPassword);
        }

        [Fact]
        public void ConnectionStringsForSqlAndWindowsAuthentication()
        {
            var service = CreateService();

            Assert.Equal("Data Source=srv;Initial Catalog=FennotraBoard;persist security info=True;user id=sa;password=pw;MultipleActiveResultSets=True;",
                service.BuildSqlAuthenticationConnectionString("srv", "FennotraBoard", "sa", "pw"));
            // With an empty user name the Windows builder leaves out credentials and adds pooling
            // settings.
            Assert.Equal("Data Source=srv;Initial Catalog=FennotraBoard;Integrated Security=SSPI;Pooling=True;Max Pool Size=300",
                service.BuildWindowsAuthenticationConnectionString("srv", "FennotraBoard", "", ""));
            // With a user name it appends User ID and Password, even when the password is empty.
            Assert.Equal("Data Source=srv;Initial Catalog=FennotraBoard;Integrated Security=SSPI;User ID=dom\\u;Password=;",
                service.BuildWindowsAuthenticationConnectionString("srv", "FennotraBoard", "dom\\u", ""));
        }
    }
}
