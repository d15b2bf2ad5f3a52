/*
 * Posts a JSON body to a URL and returns the response text.
 */
using AlsaNex.Shared.Services.Interfaces;
using System.Net;

namespace AlsaNex.Shared.Services
{
    public class HybridDownloader : IHybridDownloader
    {
        public string GetUrlRequestContent(string url, string requestBody)
        {

            string res = null;

            using (WebClient httpClient = new WebClient())
            {
                httpClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                var str = httpClient.UploadString(url, requestBody);
                if (!string.IsNullOrEmpty(str))
                {
                    // Trims spaces and double quotes at both ends, so a response of "abc" becomes
                    // abc; an empty response leaves the result null.
                    res = str.Trim(new[] { ' ', '\"' });
                }
            }

            return res;
        }
    }
}
