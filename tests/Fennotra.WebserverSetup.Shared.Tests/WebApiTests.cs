/*
 * Calls HostRepoService and HostAccountInfoService against the local web API server that
 * WebApiFixture starts once for the collection, and checks both the returned values and what the
 * server wrote to its request log. Because the fixture and its request log are shared between
 * tests, a test that checks a request picks out its own line with Single on a path that no other
 * test calls. Each test instance gets a fresh RecordingLog for the library's messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AlsaNex.Setup.Shared;
using AlsaNex.Setup.Shared.Models;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Utilities;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    /// <summary>
    /// The library's calls to the product's web API, answered by the stand-in. No mode variable is
    /// set, so the repositories are those of repos/&lt;app&gt;.
    /// </summary>
    [Collection("WebApi")]
    public class WebApiTests
    {
        /// <summary>
        /// The tests never set a variable of this name, so no mode applies.
        /// </summary>
        private const string NoMode = "ALSANEX_TEST_MODE";
        private readonly WebApiFixture _webApi;
        private readonly RecordingLog _log = new RecordingLog();

        public WebApiTests(WebApiFixture webApi)
        {
            _webApi = webApi;
        }

        private HostRepoService CreateRepoService() => new HostRepoService(NoMode, _log, new HostingSystem());

        /// <summary>
        /// Defaults to the account that has a profile on the server; any other code gets a 404.
        /// </summary>
        private HostAccountInfoService CreateAccountService(string accountCode = WebApiFixture.AccountCode) => new HostAccountInfoService(NoMode, accountCode, _log);

        [Fact]
        public void RepositoryListsAreRead()
        {
            // The list is split on '\n', so the trailing newline gives a final empty entry.
            Assert.Equal(new[] { "A.jz|1.0", "B.jz|1.0", "" }, CreateRepoService().GetAppRepoList("ALSANEX"));
            // The lists of every repository named by VariableName.AppRepos are joined in order,
            // and each keeps its own trailing empty entry.
            Assert.Equal(new[] { "A.jz|1.0", "B.jz|1.0", "", "C.jz|2.0", "" }, CreateRepoService().GetAllAppRepoList(VariableName.AppRepos));
            // An unknown application returns null and logs a message instead of throwing.
            Assert.Null(CreateRepoService().GetAppRepoList("UNKNOWN"));
            Assert.Contains("Get'UNKNOWN'ServerRepoList: : 'UNKNOWN' stripts are not available!", _log.Lines);
        }

        [Fact]
        public void RepositoryFilesAreDownloadedAndDecodedTo7z()
        {
            using (var folder = new TempFolder())
            {
                var target = folder.Combine("download");

                // Entries are 'name|version'; the version is dropped and the .jz file is saved as
                // .7z. The parent-relative name is skipped with a log line, and nothing is written
                // outside the target.
                Assert.True(CreateRepoService().DownloadRepoFiles(target, "ALSANEX", new[] { "A.jz|1.0", "../outside.jz|1.0" }));

                Assert.Equal("content of A", File.ReadAllText(Path.Combine(target, "A.7z")));
                Assert.False(File.Exists(folder.Combine("outside.jz")) || File.Exists(folder.Combine("outside.7z")));
                Assert.Contains(_log.Lines, line => line.StartsWith("Downloading '../outside.jz' - skipped"));

                // A file the server does not have makes the whole call return false and leaves no
                // .7z behind.
                Assert.False(CreateRepoService().DownloadRepoFiles(target, "ALSANEX", new[] { "Missing.jz|1.0" }));
                Assert.False(File.Exists(Path.Combine(target, "Missing.7z")));
            }
        }

        [Fact]
        public void AllRepositoriesGiveOnlyTheFilesInTheirLists()
        {
            using (var folder = new TempFolder())
            {
                // Z.jz is in no repository list and is not downloaded; each listed file leaves
                // both its .jz and its .7z in the folder.
                CreateRepoService().DownloadAllRepoFiles(folder.Path, VariableName.AppRepos, new[] { "A.jz|1.0", "C.jz|2.0", "Z.jz|9.0" });

                Assert.Equal(new[] { "A.7z", "A.jz", "C.7z", "C.jz" }, Directory.GetFiles(folder.Path).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Equal("content of C", File.ReadAllText(folder.Combine("C.7z")));
            }
        }

        [Fact]
        public void ApplicationCodesAreListed()
        {
            var codes = CreateRepoService().GetApplicationCodes();

            Assert.Equal(new[] { "WS:True:True", "FT:False:False" }, codes.Select(c => $"{c.ApplicationCode}:{c.IsCustomerApplication}:{c.IsServerSide}"));
            // The defaults include codes that are absent from the server's ApplicationCodes.json,
            // so they are not read from it.
            Assert.Equal(new[] { "WS", "JA_WS", "JA_ELK", "SHARED" }, CreateRepoService().GetDefaultApplicationCodes());
        }

        [Fact]
        public void CrashIsReportedWithItsCountAndTheAccountToken()
        {
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes("ACC9"));
            }
            // The expected token is the MD5 of the account code in base64url form: no '=' padding,
            // '-' for '+' and '_' for '/'.
            var token = Convert.ToBase64String(hash).TrimEnd('=').Replace('+', '-').Replace('/', '_');

            // The fail count goes in the query string and the token in a Bearer Authorization
            // header.
            CreateRepoService().ReportCrash(3, "ACC9");

            Assert.Contains($"POST /api/serviceCrashed?failCount=3 Authorization=Bearer {token}", _webApi.Requests);
        }

        [Fact]
        public async Task ProfileIsReadByAccountCode()
        {
            Assert.Equal("Fennotra Test", CreateAccountService().GetProfileByAccountCode()["CompanyName"]);
            Assert.Equal("mail.test", (await CreateAccountService().GetProfileByAccountCodeAsync())["SMTPServer"]);

            // Unknown accounts give null from both the sync and the async call, and each call logs
            // its 404 once, hence the count of 2.
            Assert.Null(CreateAccountService("UNKNOWN").GetProfileByAccountCode());
            Assert.Null(await CreateAccountService("UNKNOWN").GetProfileByAccountCodeAsync());
            Assert.Equal(2, _log.Lines.Count(line => line.StartsWith("Could not get Account Info : ") && line.Contains("404")));
        }

        [Fact]
        public async Task AdminNoticeGoesOnlyToGivenAddresses()
        {
            // The empty and null addresses are dropped, so SendToList holds just the one real
            // address.
            await CreateAccountService().NotifyAdminAsync("ALSANEX installed", new[] { "admin@fennotra.test", "", null });

            var request = _webApi.Requests.Split('\n').Single(line => line.Contains("/messages/mailnotifying/jonasapps"));
            // The account is identified by the MD5 hash of its code, and a notify token is sent
            // along with it.
            Assert.Contains($"HYBRID_SYNC_ACCOUNT={WebApiFixture.AccountCode.Md5GenerateHash()} NOTIFY_TOKEN=", request);
            Assert.Contains("\"SendToList\":[\"admin@fennotra.test\"],\"Subject\":\"ALSANEX installed\"", request);
        }

        [Fact]
        public async Task WindowsCredentialIsSentOnlyWhenTheAccountIsNotLocked()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.Combine("ALSANEXServiceData.json");
                var configurationService = new ConfigurationService(new HostingSystem(), new FileOperation(), SerializerFactory.Create(), new UserAccountService(_log));
                var accountService = CreateAccountService();

                // Only the unlocked account's credential is posted, so exactly one
                // /customer/service request appears in the log.
                Assert.True(await configurationService.UpdateServiceDataConfigAsync(new ServiceDataConfig { DomainUserName = "dom\\svc", DomainUserPwd = "win-secret", UserAccountLock = false }, file, accountService));
                Assert.True(await configurationService.UpdateServiceDataConfigAsync(new ServiceDataConfig { DomainUserName = "dom\\locked", DomainUserPwd = "locked-secret", UserAccountLock = true }, file, accountService));

                var request = _webApi.Requests.Split('\n').Single(line => line.Contains("/customer/service"));
                Assert.Contains($"HYBRID_SYNC_ACCOUNT={WebApiFixture.AccountCode.Md5GenerateHash()} Token=", request);
                Assert.Contains("\"UserName\":\"dom\\\\svc\",\"ServiceName\":\"Fennotra Communication Services\",\"SecurityKey\":\"win-secret\"", request);
                // The locked account's password is not written as plain text in the file, yet
                // reading the file back returns it.
                Assert.DoesNotContain("locked-secret", File.ReadAllText(file));
                Assert.Equal("locked-secret", configurationService.GetServiceDataConfig(file).DomainUserPwd);
            }
        }
    }
}
