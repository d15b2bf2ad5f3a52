/*
 * Talks to the web API that serves application packages. For each application, a repository list
 * of newline-separated text is fetched from a URL that the hybrid downloader builds from the API
 * base and a serialized request model. Entries from those lists are then downloaded one by one
 * into a local folder and decoded from .jz to .7z. The service also fetches application code
 * metadata, reports service crashes with a token derived from the account code, and supplies the
 * default application code list. The environment mode in every request model comes from
 * HostServiceBase.
 */
using AlsaNex.Shared.Enums;
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;
using AlsaNex.Setup.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Update.Helper;

namespace AlsaNex.Shared.Services
{
    public class HostRepoService : HostServiceBase, IHostRepoService
    {
        /// <summary>
        /// Fixed at construction, so a later change of the base URL does not affect repository
        /// requests; GetApplicationCodes and ReportCrash rebuild their URLs on each call.
        /// </summary>
        private readonly string _baseUri;
        private readonly ISerializer _serializer;
        private readonly ILog _log;
        private readonly IHostingSystem _hostingSystem;

        public HostRepoService(string variableName, ILog log, IHostingSystem hostingSystem) : base(variableName)
        {
            _baseUri = BuildURL("GetAppRepo");
            _log = log;
            _serializer = SerializerFactory.Create();
            _hostingSystem = hostingSystem;
        }

        private string GetBaseURL()
        {
            // An environment variable overrides the configured WEBAPIURL setting. If both are
            // empty the base is an empty string, and URLs become relative, such as /GetAppRepo.
            var apiUrl = Environment.GetEnvironmentVariable("FennotraWebApi");

            return !String.IsNullOrEmpty(apiUrl) ? apiUrl : AlsaNex.Setup.Shared.Properties.Settings.Default.WEBAPIURL ?? "";
        }

        private string BuildURL(string suburl)
        {
            return GetBaseURL() + "/" + suburl;
        }

        /// <summary>
        /// Returns the lines of the application's _repository.list, or null when the download
        /// fails. Lines are split on LF and trimmed of spaces and CR, so "a.jz|1\r\nb.jz|2\n"
        /// yields a.jz|1, b.jz|2 and a trailing empty entry.
        /// </summary>
        public IEnumerable<string> GetAppRepoList(string appName)
        {
            IEnumerable<string> allRepoFilesList = null;
            var modelObj = new ApplicationRequestModel { mode = AppEnv, app = appName, token = "REQUEST_TOKEN_PLACEHOLDER" };
            var requestJsonString = _serializer.Serialize(modelObj);
            var uri = $"{_hybridDownloader.GetUrlRequestContent(_baseUri, requestJsonString)}/_repository.list";
            try
            {
                if (!String.IsNullOrEmpty(uri))
                {
                    using (var wc = new WebClient())
                    {
                        wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                        allRepoFilesList = wc.DownloadString(uri).Split(new[] {'\x0A'}).Select(t => t.Trim(' ', '\x0D'));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Write($"Get'{appName}'ServerRepoList: {ex.Message}");
                if (ex.InnerException != null)
                {
                    _log.Write($"Get'{appName}'ServerRepoList: {ex.InnerException.Message}");
                }
            }

            if (allRepoFilesList == null)
            {
                _log.Write($"Get'{appName}'ServerRepoList: : '{appName}' stripts are not available!");
            }

            return allRepoFilesList;
        }

        /// <summary>
        /// Gathers the repository lists of all given applications into one sequence over a single
        /// WebClient, and an application whose download throws is logged and left out. Returns null
        /// when appNames is null or no download succeeded.
        /// </summary>
        public IEnumerable<string> GetAllAppRepoList(IList<string> appNames)
        {
            IEnumerable<string> allRepoFilesList = null;
            var modelObj = new ApplicationRequestModel { mode = AppEnv, token = "REQUEST_TOKEN_PLACEHOLDER" };
            if (appNames == null) return null;
            using (var wc = new WebClient())
            {
                foreach (var appName in appNames)
                {
                    try
                    {
                        // The same request model is reused, and only its app field changes each
                        // iteration.
                        modelObj.app = appName;
                        var requestJsonString = _serializer.Serialize(modelObj);
                        var uri = $"{_hybridDownloader.GetUrlRequestContent(_baseUri, requestJsonString)}/_repository.list";
                        var content = wc.DownloadString(uri);
                        if (allRepoFilesList != null)
                        {
                            // Concat and Select are lazy, but Split has already run on the
                            // downloaded string, so later enumeration makes no further requests.
                            allRepoFilesList = allRepoFilesList.Concat(content.Split(new[] { '\x0A' })
                                                .Select(t => t.Trim(' ', '\x0D')));
                        }
                        else
                        {
                            allRepoFilesList = content.Split(new[] { '\x0A' })
                                .Select(t => t.Trim(' ', '\x0D'));
                        }
                        if (content == null)
                        {
                            _log.Write($"Get'{appName}'ServerRepoList: : '{appName}' stripts are not available!");
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Write($"Get'{appName}'ServerRepoList: {ex.Message}");
                        if (ex.InnerException != null)
                        {
                            _log.Write($"Get'{appName}'ServerRepoList: {ex.InnerException.Message}");
                        }
                    }
                }
            }

            return allRepoFilesList;
        }

        /// <summary>
        /// For each application, downloads the requested entries that appear verbatim in that
        /// application's repository list, matched on the whole line including the part after the
        /// bar. Applications whose list is null or empty are skipped. An entry listed by several
        /// applications is downloaded once per application.
        /// </summary>
        public void DownloadAllRepoFiles(string path, IList<string> appNames,
            IEnumerable<string> files)
        {
            if (appNames != null)
            {
                foreach (var appName in appNames)
                {
                    var repoList = GetAppRepoList(appName);
                    if (repoList != null && repoList.Any())
                    {
                        var filesForAppName = files.Where(t => repoList.Contains(t));
                        DownloadRepoFiles(path, appName, filesForAppName);
                    }
                }
            }
        }

        /// <summary>
        /// Each entry has the form name|rest, and only the name is used. Returns false for a null
        /// or empty list, or on the first failed download, which stops the batch and keeps the
        /// files fetched so far. Otherwise it returns true if at least one entry was processed or
        /// lacked a bar; entries rejected by the folder check do not count.
        /// </summary>
        public bool DownloadRepoFiles(string path, string appName,
            IEnumerable<string> fileRepoList)
        {
            bool success = false;
            if (fileRepoList != null && fileRepoList.Any())
            {
                if (!_hostingSystem.DirectoryExists(path))
                {
                    _hostingSystem.CreateDirectory(path);
                }

                using (var wc = new WebClient())
                {
                    var modelObj = new ApplicationRequestModel { mode = AppEnv, app = appName, token = "REQUEST_TOKEN_PLACEHOLDER" };
                    var requestJsonString = _serializer.Serialize(modelObj);
                    // The base download URL is built once per call, and each file URL is that
                    // base, a slash and the file name.
                    var uri = _hybridDownloader.GetUrlRequestContent(_baseUri, requestJsonString);
                    foreach (var repoFileInformation in fileRepoList)
                    {
                        var repoFileInformationSplit = repoFileInformation.Split(new[] {'|'});  
                        if (repoFileInformationSplit.Length > 1)
                        {
                            var repoFileName = repoFileInformationSplit[0];
                            var sourcefile = Path.Combine(path, repoFileName);
                            // Replaces every .jz occurrence in the path: path C:\tmp and name
                            // pkg.jz give C:\tmp\pkg.jz as the download and C:\tmp\pkg.7z as the
                            // decoded file.
                            var destination = sourcefile.Replace(".jz", ".7z");
                            // Skips names such as ..\x.jz, or absolute names, that resolve outside
                            // path, checking both the download and the decoded locations.
                            if (!IsWithinFolder(path, sourcefile) || !IsWithinFolder(path, destination))
                            {
                                _log.Write($"Downloading '{repoFileName}' - skipped: file name points outside '{path}'");
                                continue;
                            }
                            _log.Write($"Downloading '{repoFileName}'");
                            var serverUriPath =  new Uri($"{uri}/{repoFileName}");
                            try
                            {
                                // WebClient.DownloadFile overwrites an existing file of the same
                                // name.
                                wc.DownloadFile(serverUriPath, sourcefile);
                            }
                            catch (Exception ex)
                            {
                                _log.Write($"Downloading '{repoFileName}' - error: {ex.Message}");
                                return false;
                            }
                            _log.Write($"Downloading '{repoFileName}' - done");

                            _log.Write($"Decoding '{repoFileName}'");
                            // Decoding exceptions are not caught here and propagate to the caller.
                            FileDecoderHelper.FileCoder_DecryptNoPwd(sourcefile, destination);
                            _log.Write($"Decoding '{repoFileName}' - done");
                        }

                        success = true;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath and compared ignoring case. A separator is
        /// appended to the base so that C:\tmp does not admit C:\tmp2\f. An empty base means the
        /// current directory, and any path error counts as outside.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string filePath)
        {
            try
            {
                var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                var fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null on a non-success status, a missing body or any exception. The .Result calls
        /// block until the request and body read complete.
        /// </summary>
        public List<AppCodeInfo> GetApplicationCodes()
        {
            var url = BuildURL("GetApplicationCodeInfo");
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("ContentType", "application/json");
                    httpClient.DefaultRequestHeaders.Add("Token", "API_TOKEN_PLACEHOLDER");
                    var response = httpClient.GetAsync(url).Result;
                    if (response.Content != null)
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var responseContent = response.Content.ReadAsStringAsync().Result;
                            if (responseContent != null)
                            {
                                var javaScriptSerializer = new JavaScriptSerializer();
                                // A body of JSON null deserializes to null, so ToList throws, and
                                // the catch below turns that into a null result.
                                var serverModel = javaScriptSerializer.Deserialize<IEnumerable<AppCodeInfo>>(responseContent);
                                return serverModel.ToList();
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        _log.Write("No Content to get GetApplicationCodes. URL: " + url);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Write("Error to get application codes: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Exceptions from hashing, URL building or the HTTP call are not caught and reach the
        /// caller.
        /// </summary>
        public void ReportCrash(int crashCount, string accountCode)
        {
            byte[] serverTokenByte;
            using (var md5 = MD5.Create())
            {
                // The MD5 digest is 16 bytes, which base64-encodes to 24 characters ending in ==.
                // Trimming and the character swaps leave 22 URL-safe characters for the bearer
                // token.
                serverTokenByte = md5.ComputeHash(Encoding.UTF8.GetBytes(accountCode));
            }

            //Remove the trailing '=' from the base64 and make it URL safe for bearer
            var serverToken = Convert.ToBase64String(serverTokenByte).TrimEnd('=')
                .Replace('+', '-').Replace('/', '_');
            var url = BuildURL($"serviceCrashed?failCount={crashCount}");

            using (var httpClient = new HttpClient())
            {
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(url), Method = HttpMethod.Post
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", serverToken);
                using (var response = httpClient.SendAsync(request).Result)
                {
                    // The body is read and discarded. Only status code and reason are logged, and
                    // a failure status does not throw.
                    response.Content.ReadAsStringAsync().Wait();
                    _log.Write($"Record status to {request.RequestUri}: {response.StatusCode} {response.ReasonPhrase}");
                }
            }
        }

        /// <summary>
        /// Yields WS, JA_WS, JA_ELK and SHARED in that order, from the AppCode enum member names.
        /// </summary>
        public List<string> GetDefaultApplicationCodes()
        {
            var list = new List<string>();
            list.Add(AppCode.WS.ToString());
            list.Add("JA_" + AppCode.WS.ToString());
            list.Add("JA_" + AppCode.ELK.ToString());
            list.Add(AppCode.SHARED.ToString());
            return list;
        }
    }
}
