/*
 * Sends synchronous HTTP requests through one shared client with a 3-second timeout and returns
 * the response body as a string. Both Post overloads and Get build a request message and pass it
 * to Send, which disposes the request and the response once the body is read.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace VelbeDor.Services
{
    /// <summary>
    /// Synchronous JSON requests to the local SteamVR driver's settings endpoint. A failed request
    /// or a non-success status throws; callers catch.
    /// </summary>
    public static class HttpRequestHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

        public static string Post(string url, string json)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        public static string Post(string url, object body)
        {
            // Newtonsoft writes property names exactly as declared, so snake_case record members
            // go out unchanged.
            return Post(url, JsonConvert.SerializeObject(body));
        }

        public static string Get(string url)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        private static string Send(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage response = Client.Send(request))
            using (StreamReader reader = new StreamReader(response.EnsureSuccessStatusCode().Content.ReadAsStream()))
            {
                // EnsureSuccessStatusCode throws on a non-2xx status before the body is read.
                return reader.ReadToEnd();
            }
        }
    }
}
