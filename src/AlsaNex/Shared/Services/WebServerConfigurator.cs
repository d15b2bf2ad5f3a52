/*
 * Prepares the host for the service's HTTP endpoints by running netsh commands, and rewrites the
 * service's .config file with ports, an appSettings value and connection strings. DeleteUrlAcl and
 * Configure build lists of netsh arguments and hand each one to the command runner in order.
 * UpdateConfig edits the XML directly for the base addresses, then uses System.Configuration for
 * the other values.
 */
using AlsaNex.Setup.Shared;
using AlsaNex.Setup.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml;

namespace AlsaNex.Shared.Services
{
    public class WebServerConfigurator : IWebServerConfigurator
    {
        private readonly IHostCmdExecuter _hostCmdExecuter;
        private readonly ILog _log;

        public WebServerConfigurator(IHostCmdExecuter hostCmdExecuter, ILog log)
        {
            _hostCmdExecuter = hostCmdExecuter;
            _log = log;
        }

        public void DeleteUrlAcl(ServiceDataConfig SrvData, System.Action progressCallback)
        {
            List<string> netshCommands = new List<string>();
            var portNoHttp = SrvData.TcpPortNumber == 0 ? string.Empty : $":{SrvData.TcpPortNumber}";
            var portHttps = SrvData.HttpsPortNumber == 0 ? string.Empty : $":{SrvData.HttpsPortNumber}";
            var portList = new[] { portNoHttp, portHttps };
            foreach (var port in portList)
            {
                // remove first (http)
                netshCommands.Add($"http del urlacl url=\"http://+{port}/\"");
                // remove 2nd (https)
                netshCommands.Add($"http del urlacl url=\"https://+{port}/\"");
            }

            foreach (var netshCommand in netshCommands)
            {
                _hostCmdExecuter.Execute("netsh.exe", netshCommand, null, progressCallback, progressCallback);
            }

        }

        public void Configure(ServiceDataConfig SrvData, System.Action progressCallback)
        {
            List<string> netshCommands = new List<string>();

            if (SrvData.HttpsPortNumber != 0)
            {
                Regex regex = new Regex("^\\d+$");

                string SslCertificateName = SrvData.SslCertificate;
                string Port = regex.Match(SrvData.HttpsPortNumber.ToString()).Success ? $":{SrvData.HttpsPortNumber}" : "n/a";
                if (!string.IsNullOrWhiteSpace(Port) && !string.IsNullOrWhiteSpace(SslCertificateName))
                {

                    netshCommands.Add($"http del sslcert ipport=\"0.0.0.0{Port}\"");
                    netshCommands.Add($"http del urlacl url=\"https://+{Port}/\"");

                    var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.OpenExistingOnly);
                    // validOnly false also returns expired or untrusted certificates; with no
                    // match, only the two deletions are queued.
                    var certs = store.Certificates.Find(X509FindType.FindBySubjectName, SslCertificateName.Trim(), false);
                    if (certs.Count > 0)
                    {
                        var certHash = certs[0].Thumbprint;
                        // The B format wraps the GUID in braces, which is the form netsh takes for
                        // appid.
                        var appGuid = System.Guid.NewGuid().ToString("B");
                        netshCommands.Add($"http add sslcert ipport=\"0.0.0.0{Port}\" certhash=\"{certHash}\" appid=\"{appGuid}\"");
                    }

                    store.Close();
                }
            }
            try
            {

                _log.Write("Register Https: " + string.Join(", ", netshCommands));
                // The first failing command stops the rest, because the loop sits inside the try;
                // the catch logs the list again.
                foreach (var netshCommand in netshCommands)
                {
                    _hostCmdExecuter.Execute("netsh.exe", netshCommand, null, progressCallback, progressCallback);
                }
            }
            catch (Exception ex)
            {
                _log.Write(ex.Message);
                _log.Write("Register Https: " + string.Join(", ", netshCommands));

            }
        }

        /// <summary>
        /// filePath is the executable path, and the settings live in filePath plus .config; nothing
        /// happens when that file is missing. Base addresses are saved first as raw XML, then each
        /// value gets its own configuration load and save. Any error is logged and stops the
        /// remaining updates.
        /// </summary>
        public void UpdateConfig(string filePath, ServiceDataConfig srvData)
        {
            try
            {
                string fileConfigPath = filePath + ".config";
                if (File.Exists(fileConfigPath))
                {
                    var prototype = string.Format("<add baseAddress=\"http://localhost:{0}\" />", srvData.HttpsPortNumber);
                    prototype += string.Format("<add baseAddress=\"net.tcp://localhost:{0}\" />", srvData.TcpPortNumber);
                    UpdateAppConfig("baseAddresses", prototype, fileConfigPath);

                    UpdateConfig(AppConfigurationSection.AppSettings, "PvxInitPath", srvData.PvxInitPath, filePath);
                    foreach (var item in VariableName.DataBaseNames)
                    {
                        var database = !string.IsNullOrEmpty(item.DataBaseName) ? $"Database={item.DataBaseName};" : string.Empty;
                        // Server srv, database Main and SQL authorization off give
                        // Server=srv;Database=Main;Integrated Security=SSPI;Pooling=True;Max Pool
                        // Size=300; an empty database name leaves out the Database part.
                        var connectionString = !srvData.UseSQLAuthorization ? $"Server={srvData.DBServer};{database}Integrated Security=SSPI;Pooling=True;Max Pool Size=300" : $"Server={srvData.DBServer};{database}User ID={srvData.DBUserName};Password={srvData.DBPassword};Pooling=True;Max Pool Size=300";
                        UpdateConfig(AppConfigurationSection.ConnectionStrings, item.ConnectionName, connectionString, filePath);

                    }
                }
            }
            catch (Exception ex)
            {
                _log.Write(ex.Message);
            }

        }

        /// <summary>
        /// Sets a value in the appSettings or connectionStrings section of the executable's configuration.
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void UpdateConfig(AppConfigurationSection sectionName, string key, string value, string fileName)
        {
            // OpenExeConfiguration takes the executable path and loads its .config file. A missing
            // appSettings key or connection name throws NullReferenceException, which the public
            // UpdateConfig catches. Any other section value still saves the file unchanged.
            var libConfig = ConfigurationManager.OpenExeConfiguration(fileName);

            switch (sectionName)
            {
                case AppConfigurationSection.AppSettings:

                    libConfig.AppSettings.Settings[key].Value = value;

                    break;
                case AppConfigurationSection.ConnectionStrings:
                    var sectionConStr = libConfig.GetSection("connectionStrings") as ConnectionStringsSection;

                    sectionConStr.ConnectionStrings[key].ConnectionString = value;
                    break;
                default:
                    break;
            }

            libConfig.Save();
        }

        private void UpdateAppConfig(string tagName, string value, string filePath, string attributeName = "")
        {
            XmlDocument xdoc = new XmlDocument();
            // A null resolver keeps the load from fetching external DTDs or entities.
            xdoc.XmlResolver = null;

            xdoc.Load(filePath);
            var elements = xdoc.GetElementsByTagName(tagName);
            // A file without the tag is left unsaved.
            if (elements.Count == 0)
            {
                _log.Write($"{tagName} tag isn't in {filePath}");
                return;
            }

            foreach (XmlNode element in elements)
            {
                // With the default empty attribute name no attribute matches, so the element's
                // inner XML is replaced. The value must then be a well-formed fragment, or the
                // setter throws XmlException.
                var node = element?.Attributes[attributeName];

                if (node != null)
                {
                    node.Value = value;
                }
                else
                {
                    element.InnerXml = value;
                }
            }

            xdoc.Save(filePath);

        }
    }
}
