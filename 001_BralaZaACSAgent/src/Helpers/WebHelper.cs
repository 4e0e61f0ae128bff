using BralaZa.ACSAgent.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Management;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Net.Http.Headers;
using BralaZa.ACSAgent.Data;
using System.Xml.Serialization;

namespace BralaZa.ACSAgent.Helpers
{
    public class WebHelper
    {
        /// <summary>
        /// Keys and values are appended without URL encoding, and the first pair follows "?&amp;",
        /// giving e.g. "url?&amp;a=1&amp;b=2".
        /// </summary>
        public static string GetResponse(List<KeyValuePair<string, string>> query, string url)
        {
            var urlBuilder = new StringBuilder();
            urlBuilder.Append(url + "?");
            foreach (var pair in query)
            {
                urlBuilder.Append(string.Format("&{0}={1}", pair.Key, pair.Value));
            }
            url = urlBuilder.ToString();

            // A new client per call; it is never disposed.
            var client = new HttpClient();
            byte[] cred = Encoding.ASCII.GetBytes("ExternalApiService:API_PASSWORD_PLACEHOLDER");
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(cred));

            var task = client.GetAsync(url);
            // Wait returns false after 30 s without cancelling, and the following Result then
            // blocks until the request actually finishes; a failed request throws an
            // AggregateException here.
            task.Wait(30000);
            var readTask = task.Result.Content.ReadAsStringAsync();
            readTask.Wait(30000);

            var responseStr = readTask.Result.Trim();
            return responseStr;
        }
    }
}
