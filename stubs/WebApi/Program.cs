// Stand-in for the product's web API, for runs away from its servers: listens on 127.0.0.1 and
// answers the library's calls from a data folder, read anew for each request.
//   mono WebApi.exe <port> <data folder>
// Point the library at it with FennotraWebApi=http://127.0.0.1:<port>/api. In the data folder:
//   repos/<app>/ (repos/<mode>/<app>/ for a mode)  an app's _repository.list and the files it names
//   accounts/<account code>.json                   an account's profile, name/value pairs
//   ApplicationCodes.json                          the application codes
//   requests.log                                   written here: each notice, credential and crash
//                                                  report, with its headers and body
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace WebApi
{
    public static class Program
    {
        private static readonly string[] RecordedCalls = { "/messages/mailnotifying/jonasapps", "/customer/service", "/serviceCrashed" };
        private static readonly string[] RecordedHeaders = { "HYBRID_SYNC_ACCOUNT", "NOTIFY_TOKEN", "Token", "Authorization" };
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var dataFolder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Web API stand-in on http://127.0.0.1:{port}/ serving {dataFolder}");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response, dataFolder);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{context.Request.Url}: {ex.Message}");
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response, string dataFolder)
        {
            var path = request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            if (path.StartsWith("/repos/"))
            {
                Send(response, FindFile(dataFolder, Uri.UnescapeDataString(path.Substring(1))));
            }
            else if (path.EndsWith("/GetAppRepo"))
            {
                var query = Serializer.Deserialize<Dictionary<string, string>>(body);
                var folder = string.IsNullOrEmpty(query["mode"]) ? query["app"] : query["mode"] + "/" + query["app"];
                Send(response, Json($"http://{request.Url.Authority}/repos/{folder}"));
            }
            else if (path.EndsWith("/GetAccountInfo"))
            {
                var query = Serializer.Deserialize<Dictionary<string, string>>(body);
                var profile = FindFile(dataFolder, "accounts", query["AccountCode"] + ".json");
                // The profile goes out as one JSON string holding the JSON object.
                Send(response, profile == null ? null : Json(Serializer.Serialize(Serializer.Deserialize<Dictionary<string, string>>(Encoding.UTF8.GetString(profile)))));
            }
            else if (path.EndsWith("/GetApplicationCodeInfo"))
            {
                Send(response, FindFile(dataFolder, "ApplicationCodes.json"));
            }
            else if (RecordedCalls.Any(call => path.EndsWith(call)))
            {
                var headers = RecordedHeaders.Where(name => request.Headers[name] != null).Select(name => $"{name}={request.Headers[name]}");
                File.AppendAllText(Path.Combine(dataFolder, "requests.log"), $"{request.HttpMethod} {request.Url.PathAndQuery} {string.Join(" ", headers)} {body}{Environment.NewLine}");
                Send(response, new byte[0]);
            }
            else
            {
                Send(response, null);
            }
        }

        private static byte[] FindFile(params string[] path)
        {
            var file = Path.Combine(path);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(Serializer.Serialize(value));
        }

        private static void Send(HttpListenerResponse response, byte[] content)
        {
            if (content == null)
            {
                response.StatusCode = 404;
                return;
            }
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
