/*
 * Exercises the install steps against the real file system and real tools: HostZipService unpacks
 * 7z payloads, HostApplicationService moves unpacked packages into the install folder, and
 * WebServerConfigurator binds certificates, deletes URL reservations and rewrites a service's
 * .config file. One HostCmdExecuter built in the constructor serves all three, so every command
 * they run is logged into the same RecordingLog and checked there. Tests that change the
 * certificate store or the current directory restore them in finally blocks, because other tests
 * run later in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using AlsaNex.Setup.Shared.Models;
using AlsaNex.Shared.Services;
using AlsaNex.Shared.Utilities;
using Xunit;

namespace Fennotra.WebserverSetup.Shared.Tests
{
    /// <summary>
    /// The install steps as Ct9Progress.Init joins them: one HostCmdExecuter shared by the zip
    /// service, the application service and the web server configurator.
    /// </summary>
    public class InstallStepsTests
    {
        private readonly RecordingLog _log = new RecordingLog();
        private readonly HostingSystem _hostingSystem = new HostingSystem();
        private readonly HostCmdExecuter _hostCmdExecuter;

        public InstallStepsTests()
        {
            // Built from this instance's _log, so each test's commands are recorded in that test's
            // fresh log.
            _hostCmdExecuter = new HostCmdExecuter(_log);
        }

        [Fact]
        public void PayloadArchivesAreUnpackedWithTheirFoldersBy7zDec()
        {
            using (var folder = new TempFolder())
            {
                folder.Write("src/Packages/App/bin/app.dll", "app");
                folder.Write("src/Packages/Tools/tool.txt", "tool");
                var payload = Directory.CreateDirectory(folder.Combine("payload")).FullName;
                // 7zz runs inside src, so the archive entries start at Packages/ instead of at the
                // full temp path.
                Tool.Run("7zz", $"a \"{payload}/App.7z\" Packages/App", folder.Combine("src"));
                Tool.Run("7zz", $"a \"{payload}/Tools.7z\" Packages/Tools", folder.Combine("src"));
                var zipService = new HostZipService(_hostingSystem, _log, _hostCmdExecuter);

                // The test binary folder is the second argument; each archive unpacks into the
                // payload folder itself and keeps its stored Packages folders.
                Assert.True(zipService.ExtractFiles(payload, AppDomain.CurrentDomain.BaseDirectory, null, null));

                Assert.Equal("app", File.ReadAllText(Path.Combine(payload, "Packages/App/bin/app.dll")));
                Assert.Equal("tool", File.ReadAllText(Path.Combine(payload, "Packages/Tools/tool.txt")));

                // A folder holding no archives still counts as success and is left empty.
                var empty = Directory.CreateDirectory(folder.Combine("empty")).FullName;
                Assert.True(zipService.ExtractFiles(empty, AppDomain.CurrentDomain.BaseDirectory, null, null));
                Assert.Empty(Directory.GetFileSystemEntries(empty));
            }
        }

        [Fact]
        public void PackagesAreMovedIntoTheInstallationFolder()
        {
            var currentDirectory = Environment.CurrentDirectory;
            using (var folder = new TempFolder())
            {
                var install = folder.Combine("install");
                // App's setup.json asks for its folder to be moved and for prepare.sh to run first
                // with --quiet; the script echoes its folder and arguments, so the log shows how
                // it was called.
                folder.Write("tmp/Packages/App/setup.json", "{\"Preinstaller\":[{\"IsMoveFolder\":true,\"ActionCommand\":{\"Name\":\"prepare.sh\",\"Params\":[\"--quiet\"]}}]}");
                folder.Write("tmp/Packages/App/prepare.sh", "#!/bin/sh\necho \"prepared in $(pwd) with $*\"\n");
                Tool.Run("chmod", "+x prepare.sh", folder.Combine("tmp/Packages/App"));
                folder.Write("tmp/Packages/App/bin/app.dll", "app");
                folder.Write("tmp/Packages/App/app.txt", "readme");
                folder.Write("tmp/Packages/App/site.pfx", "pfx");
                folder.Write("tmp/Packages/App/key.txt", "key-secret");
                // The certificate script declares the parameters the service passes in, and its
                // verbose line records the values it received.
                folder.Write("tmp/Packages/App/UpdateCert.ps1", "param($serviceName, $certificateFile, $password, $packageDir) Write-Verbose \"$serviceName $certificateFile $password\" -Verbose");
                // Drop sets IsMoveFolder to false, so its contents are removed rather than moved.
                folder.Write("tmp/Packages/Drop/setup.json", "{\"Preinstaller\":[{\"IsMoveFolder\":false}]}");
                folder.Write("tmp/Packages/Drop/data/old.txt", "old");
                folder.Write("tmp/Packages/Drop/drop.txt", "drop");
                // Common and ELK carry no setup.json; the asserts below show that Common goes to a
                // shared folder and ELK stays where it is.
                folder.Write("tmp/Packages/Common/common.txt", "common");
                folder.Write("tmp/Packages/ELK/elk.txt", "elk");
                var applicationService = new HostApplicationService(_log, _hostingSystem, new DirectoryFileAccessService(_hostingSystem, _log),
                    new FileOperation(), SerializerFactory.Create(), _hostCmdExecuter);
                // Program Files is empty under Mono: the Common package goes below the current folder.
                Environment.CurrentDirectory = folder.Path;
                try
                {
                    // The method returns true and leaves packageName empty when no package failed.
                    Assert.True(applicationService.MovePackagesFromTempToApplicationFolder(folder.Combine("tmp"), install, () => { }, out var packageName, true));
                    Assert.Equal("", packageName);
                }
                finally
                {
                    // Restored in finally because the current directory is process-wide and later
                    // tests resolve relative paths against it.
                    Environment.CurrentDirectory = currentDirectory;
                }

                // prepare.sh ran inside its package folder and got --quiet followed by
                // /wsi:<install folder>.
                Assert.Contains($"prepared in {folder.Combine("tmp/Packages/App")} with --quiet /wsi:{install}", _log.Text);
                Assert.Equal("app", File.ReadAllText(Path.Combine(install, "bin/app.dll")));
                Assert.Equal("readme", File.ReadAllText(Path.Combine(install, "app.txt")));
                // The certificate script received the service name, the full path of the .pfx and
                // the contents of key.txt as its password.
                Assert.Contains($"PowerShell output: Fennotra Communication Services {folder.Combine("tmp/Packages/App/site.pfx")} key-secret", _log.Lines);
                // The certificate files, the script, the dropped package and the ELK package never
                // reach the install folder.
                Assert.DoesNotContain(new[] { "site.pfx", "key.txt", "UpdateCert.ps1", "drop.txt", "data", "elk.txt" }, name => File.Exists(Path.Combine(install, name)) || Directory.Exists(Path.Combine(install, name)));
                // Drop's data folder and files are deleted from the temp tree.
                Assert.False(Directory.Exists(folder.Combine("tmp/Packages/Drop/data")) || File.Exists(folder.Combine("tmp/Packages/Drop/drop.txt")));
                // Common is placed in the shared application folder below the current directory,
                // which was the temp folder during the move.
                Assert.Equal("common", File.ReadAllText(folder.Combine("Fennotra Software Applications/Common/common.txt")));
                // ELK is left untouched in the temp tree.
                Assert.True(File.Exists(folder.Combine("tmp/Packages/ELK/elk.txt")));
            }
        }

        [Fact]
        public void WebServerGetsItsSslCertificateForTheHttpsPort()
        {
            using (var folder = new TempFolder())
            {
                // A unique subject name lets the configurator find this certificate, and no other,
                // by name in the store.
                var name = "cert-" + Guid.NewGuid().ToString("N") + ".test";
                // openssl makes a self-signed RSA certificate valid for two days, written as DER
                // so that X509Certificate2 can load it without the key.
                Tool.Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout key.pem -subj /CN={name} -days 2 -outform DER -out cert.der", folder.Path);
                var certificate = new X509Certificate2(folder.Combine("cert.der"));
                // The certificate goes into LocalMachine\My for the configurator to find, and the
                // finally block removes it so the store ends up as it was.
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                try
                {
                    new WebServerConfigurator(_hostCmdExecuter, _log).Configure(new ServiceDataConfig { TcpPortNumber = 8351, HttpsPortNumber = 8484, SslCertificate = name }, () => { });
                }
                finally
                {
                    store.Remove(certificate);
                    store.Close();
                }

                // The old SSL binding and the HTTPS URL reservation are deleted, and the new
                // binding uses the certificate's thumbprint with a braced 36-character GUID as
                // appid.
                Assert.Contains("netsh http del sslcert ipport=0.0.0.0:8484", _log.Text);
                Assert.Contains("netsh http del urlacl url=https://+:8484/", _log.Text);
                // Doubled braces in the interpolated string give literal braces around the GUID
                // pattern.
                Assert.Matches($"netsh http add sslcert ipport=0.0.0.0:8484 certhash={certificate.Thumbprint} appid={{[0-9a-f-]{{36}}}}", _log.Text);
            }
        }

        [Fact]
        public void WebServerWithoutMatchingCertificateOnlyDropsTheOldBinding()
        {
            // Opens the machine store for writing before the configurator searches it; no
            // certificate is added.
            new X509Store(StoreName.My, StoreLocation.LocalMachine).Open(OpenFlags.ReadWrite);

            // No certificate matches the name, so the old binding is still deleted but no new one
            // is added.
            new WebServerConfigurator(_hostCmdExecuter, _log).Configure(new ServiceDataConfig { TcpPortNumber = 8351, HttpsPortNumber = 8484, SslCertificate = "no-such-certificate.test" }, () => { });

            Assert.Contains("netsh http del sslcert ipport=0.0.0.0:8484", _log.Text);
            Assert.DoesNotContain("add sslcert", _log.Text);
        }

        [Fact]
        public void UrlReservationsAreDeletedForBothPorts()
        {
            new WebServerConfigurator(_hostCmdExecuter, _log).DeleteUrlAcl(new ServiceDataConfig { TcpPortNumber = 8351, HttpsPortNumber = 8484 }, () => { });

            // Four reservations are deleted in a fixed order: http and then https on the TCP port,
            // followed by the same pair on the HTTPS port.
            Assert.Equal(new[] { "http://+:8351/", "https://+:8351/", "http://+:8484/", "https://+:8484/" },
                _log.Lines.Select(line => line.Trim()).Where(line => line.StartsWith("netsh")).Select(line => line.Replace("netsh http del urlacl url=", "")));
        }

        [Fact]
        public void ServiceConfigGetsAddressesDataFolderAndConnectionStrings()
        {
            using (var folder = new TempFolder())
            {
                // The executable can be empty, because only its path is used, to find the .config
                // file beside it.
                var service = folder.Write("Fennotra.CommunicationService.Service.exe", "");
                folder.Write("Fennotra.CommunicationService.Service.exe.config",
                    "<configuration><appSettings><add key=\"PvxInitPath\" value=\"\" /></appSettings><connectionStrings>" +
                    "<add name=\"FennotraDatabase\" connectionString=\"\" /><add name=\"FennotraBoardDatabase\" connectionString=\"\" />" +
                    "<add name=\"FennotraConstructionDMDatabase\" connectionString=\"\" /></connectionStrings>" +
                    "<system.serviceModel><services><service name=\"S\"><host><baseAddresses><add baseAddress=\"http://localhost:1\" /></baseAddresses></host></service></services></system.serviceModel></configuration>");
                var configurator = new WebServerConfigurator(_hostCmdExecuter, _log);
                // With only DBServer set, every connection string uses Integrated Security=SSPI.
                var srvData = new ServiceDataConfig { HttpsPortNumber = 8484, TcpPortNumber = 8351, PvxInitPath = @"\\srv\GJCWIN", DBServer = "srv" };

                configurator.UpdateConfig(service, srvData);
                var config = XDocument.Load(service + ".config");
                // The placeholder base address is replaced by two: http on the HTTPS port and
                // net.tcp on the TCP port.
                Assert.Equal(new[] { "http://localhost:8484", "net.tcp://localhost:8351" }, config.Descendants("baseAddresses").Elements().Select(e => (string)e.Attribute("baseAddress")));
                Assert.Equal(@"\\srv\GJCWIN", (string)config.Descendants("appSettings").Elements().Single().Attribute("value"));
                // The first connection string names no database, while the second and third each
                // add a Database= entry.
                Assert.Equal(new[] { "Server=srv;Integrated Security=SSPI;Pooling=True;Max Pool Size=300", "Server=srv;Database=FennotraBoard;Integrated Security=SSPI;Pooling=True;Max Pool Size=300",
                    "Server=srv;Database=FennotraConstructionDM;Integrated Security=SSPI;Pooling=True;Max Pool Size=300" }, ConnectionStrings(config));

                // Switching to SQL authentication and running again on the same file replaces
                // Integrated Security with User ID and Password.
                srvData.UseSQLAuthorization = true;
                srvData.DBUserName = "sa";
                srvData.DBPassword = "pw";
                configurator.UpdateConfig(service, srvData);
                Assert.Equal("Server=srv;Database=FennotraBoard;User ID=sa;Password=pw;Pooling=True;Max Pool Size=300", ConnectionStrings(XDocument.Load(service + ".config"))[1]);
                // Neither run logged anything, so UpdateConfig writes nothing to the log on
                // success.
                Assert.Empty(_log.Lines);
            }
        }

        /// <summary>
        /// Returns the connectionString values in document order, so index 1 is the second entry.
        /// </summary>
        private static List<string> ConnectionStrings(XDocument config) =>
            config.Descendants("connectionStrings").Elements().Select(e => (string)e.Attribute("connectionString")).ToList();
    }
}
