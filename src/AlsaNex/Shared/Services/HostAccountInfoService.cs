/*
 * Calls a hosting web API with WebClient. It posts a serialized account request to fetch a profile
 * as a string dictionary, posts an admin notification, and posts a Windows service credential. The
 * API base comes from the FennotraWebApi environment variable at construction, and without it only
 * the relative paths are used. The account request body is serialized once in the constructor and
 * reused by both profile calls. Every call catches exceptions, logs them, and returns null, false
 * or nothing.
 */
using AlsaNex.Shared.Models;
using AlsaNex.Shared.Services.Interfaces;
using AlsaNex.Shared.Services.Log;
using AlsaNex.Shared.Utilities;
using AlsaNex.Setup.Shared.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace AlsaNex.Shared.Services
{
    public class HostAccountInfoService : HostServiceBase, IHostAccountInfoService
    {
        private readonly string _Request;
        private readonly string _URI;
        private readonly string _accountCode;       
        private readonly ILog _log;

        private readonly ISerializer _serializer;
        private readonly string _envApi;
        public HostAccountInfoService(string variableName, string accountCode, ILog log) : base(variableName)
        {
            _envApi = Environment.GetEnvironmentVariable("FennotraWebApi");
            // The combined test is true only for null or empty. A whitespace-only value is still
            // used as the prefix.
            _URI = string.IsNullOrEmpty(_envApi) && string.IsNullOrWhiteSpace(_envApi) ? "/GetAccountInfo" : _envApi + "/GetAccountInfo";
            _serializer = SerializerFactory.Create();
            var accountInfoRequestModel = new AccountInfoRequestModel() { Mode = AppEnv, AccountCode = accountCode, Token = "<AUTH_TOKEN>"};
            _Request = _serializer.Serialize(accountInfoRequestModel);
            _accountCode = accountCode;
            _log = log;
        }

        public SortedDictionary<string, string> GetProfileByAccountCode()
        {
            SortedDictionary<string, string> result = null;
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // ASCII encoding turns any non-ASCII character in the request into '?'.
                    byte[] reqPostData = Encoding.ASCII.GetBytes(_Request);
                    byte[] response = wc.UploadData(_URI, reqPostData);
                    JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                    // The reply is treated as a JSON object wrapped in a quoted string. Outer
                    // quotes are trimmed and \" is unescaped before parsing. Example:
                    // "{\"Name\":\"x\"}" becomes {"Name":"x"}, which deserializes to one key. Any
                    // failure leaves the result null.
                    string responseMsg = Encoding.ASCII.GetString(response).Trim(new char[] { '\"' }).Replace("\\\"", "\"");
                    var resultObject = javaScriptSerializer.Deserialize<Dictionary<string, string>>(responseMsg);
                    result = new SortedDictionary<string, string>(resultObject);
                }
            }
            catch (Exception ex)
            {
                _log.Write("Could not get Account Info : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Same request and parsing as GetProfileByAccountCode, but awaits the upload instead of
        /// blocking.
        /// </summary>
        public async Task<SortedDictionary<string, string>> GetProfileByAccountCodeAsync()
        {
            SortedDictionary<string, string> result = null;
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    byte[] reqPostData = Encoding.ASCII.GetBytes(_Request);
                    byte[] response = await wc.UploadDataTaskAsync(_URI, reqPostData);
                    JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                    string responseMsg = Encoding.ASCII.GetString(response).Trim(new char[] { '\"' }).Replace("\\\"", "\"");
                    var resultObject = javaScriptSerializer.Deserialize<Dictionary<string, string>>(responseMsg);
                    result = new SortedDictionary<string, string>(resultObject);
                }
            }
            catch (Exception ex)
            {
                _log.Write("Could not get Account Info : " + ex.Message);
            }
            return result;
        }

        public async Task NotifyAdminAsync(string subject, string[] sentTos)
        {
            var url = string.IsNullOrEmpty(_envApi) && string.IsNullOrWhiteSpace(_envApi) ? "/messages/mailnotifying/jonasapps" : _envApi + "/messages/mailnotifying/jonasapps";
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // The account code is sent only after passing through Md5GenerateHash. A
                    // missing token setting is sent as an empty header.
                    wc.Headers.Add("HYBRID_SYNC_ACCOUNT", _accountCode.Md5GenerateHash());
                    wc.Headers.Add("NOTIFY_TOKEN", Settings.Default.NotifyToken ?? "");
                    // Empty and null recipients are dropped. When none remain, SendToList is null.
                    // A null array makes Where throw, which is caught and logged.
                    var validSendTos = sentTos.Where(t => !string.IsNullOrEmpty(t));
                    var mailMessageRequest = new MailMessageRequest
                    {
                        Subject = subject,
                        SendToList = validSendTos.Any() ? validSendTos : null
                    };

                    byte[] postData = Encoding.ASCII.GetBytes(_serializer.Serialize(mailMessageRequest));
                    // The reply body is ignored. Only an exception marks the call as failed.
                    await wc.UploadDataTaskAsync(url, postData);

                }
            }
            catch (Exception ex)
            {
                _log.Write("Could not notify admin : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true once the upload completes without an exception. The server's reply content
        /// is not checked.
        /// </summary>
        public async Task<bool> SaveWindowsCredentialAsync(string userName, string password)
        {
            var url = string.IsNullOrEmpty(_envApi) && string.IsNullOrWhiteSpace(_envApi) ? "/customer/service" : _envApi + "/customer/service";
            try
            {
                using (var wc = new System.Net.WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wc.Headers.Add("HYBRID_SYNC_ACCOUNT", _accountCode.Md5GenerateHash());
                    wc.Headers.Add("Token", Settings.Default.TokenWinCred ?? "");
                    var request = new WindowsAccountMessage
                    {
                        ServiceName = "Fennotra Communication Services",
                        UserName = userName,
                        SecurityKey = password
                    };

                    byte[] postData = Encoding.ASCII.GetBytes(_serializer.Serialize(request));
                    await wc.UploadDataTaskAsync(url, postData);
                    _log.Write("Updated windows account credential in hosting");
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.Write("Could not send windows account credential : " + ex.Message);
                return false;
            }
        }
    }
}
