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
        /// Keys and values are URL-encoded, and the first pair follows "?&amp;",
        /// giving e.g. "url?&amp;a=1&amp;b=2".
        /// </summary>
        public static string GetResponse(List<KeyValuePair<string, string>> query, string url)
        {
            var urlBuilder = new StringBuilder();
            urlBuilder.Append(url + "?");
            foreach (var pair in query)
            {
                urlBuilder.Append(string.Format("&{0}={1}", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value ?? string.Empty)));
            }
            url = urlBuilder.ToString();

            // A new client per call, disposed when the call ends.
            using (var client = new HttpClient())
            {
                byte[] cred = Encoding.ASCII.GetBytes("ExternalApiService:API_PASSWORD_PLACEHOLDER");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(cred));
                client.Timeout = TimeSpan.FromSeconds(30);

                var task = client.GetAsync(url);
                // The client's 30 s timeout cancels the request, so Result does not block past it;
                // a failed or timed out request throws an AggregateException here.
                task.Wait(30000);
                var readTask = task.Result.Content.ReadAsStringAsync();
                readTask.Wait(30000);

                return readTask.Result.Trim();
            }
        }
    }
}
