using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using FoodJournal.Framework.Logging;

namespace FoodJournal.BL.Server
{
    /// <summary>
    /// The app's HTTP calls to its servers. A failed call gives null (or false), never an exception.
    /// </summary>
    public static class ServerCall
    {
        static readonly HttpClient client = new HttpClient();
        static string lastFailure;

        /// <summary>
        /// Scheme, host and port that replace those of every server URL, e.g. "http://127.0.0.1:5080"; null keeps the code's own hosts.
        /// </summary>
        public static string BaseAddress;

        /// <summary>
        /// The URL with its scheme, host and port replaced by BaseAddress when that is set; path and query stay as they are.
        /// </summary>
        public static string ServerUrl(string url)
        {
            if (BaseAddress == null) return url;
            int path = url.IndexOf('/', url.IndexOf("://") + 3);
            return BaseAddress.TrimEnd('/') + (path < 0 ? "" : url.Substring(path));
        }

        public static bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>
        /// The reply body, or null when the call failed or the server answered with an error status (499: not authorized).
        /// </summary>
        /// <param name="retry">one more attempt after a failed one</param>
        /// <param name="logFailure">a call that throws is logged; false for the exception reports themselves</param>
        public static async Task<string> MakePostRequest(string url, string jsonBody, bool retry, bool logFailure)
        {
            var reply = await Send(HttpMethod.Post, url, jsonBody, logFailure);
            if (reply == null && retry) reply = await Send(HttpMethod.Post, url, jsonBody, logFailure);
            return reply;
        }

        public static Task<string> MakePutRequest(string url, string jsonBody) => Send(HttpMethod.Put, url, jsonBody, true);

        public static Task<string> MakeGetRequest(string url) => Send(HttpMethod.Get, url, null, true);

        /// <summary>
        /// Saves the reply body to localPath; false (and no file) when the download failed.
        /// </summary>
        public static async Task<bool> DownloadFile(string url, string localPath, bool logFailure)
        {
            try
            {
                using (var response = await client.GetAsync(ServerUrl(url)))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        lastFailure = $"{(int)response.StatusCode} {url}";
                        return false;
                    }
                    using (var file = File.Create(localPath))
                        await response.Content.CopyToAsync(file);
                    return true;
                }
            }
            catch (Exception ex)
            {
                lastFailure = ex.Message;
                if (File.Exists(localPath)) File.Delete(localPath);
                if (logFailure) Logger.Warning(ex, "url", url, "DownloadFile");
                return false;
            }
        }

        /// <summary>
        /// A short description of the network and the last failed call, for milestones.
        /// </summary>
        public static Task<string> GetConnectionStatusReport()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).Select(n => n.NetworkInterfaceType.ToString());
            return Task.FromResult($"{(IsConnected ? "Connected" : "Not connected")} ({string.Join(",", up)}), last failure: {lastFailure ?? "none"}");
        }

        static async Task<string> Send(HttpMethod method, string url, string jsonBody, bool logFailure)
        {
            try
            {
                var request = new HttpRequestMessage(method, ServerUrl(url));
                if (jsonBody != null) request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                using (var response = await client.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode) return await response.Content.ReadAsStringAsync();
                    lastFailure = $"{(int)response.StatusCode} {url}";
                    return null;
                }
            }
            catch (Exception ex)
            {
                lastFailure = ex.Message;
                if (logFailure) Logger.Warning(ex, "url", url, method.Method + "Request");
                return null;
            }
        }
    }
}
