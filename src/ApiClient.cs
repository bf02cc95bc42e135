using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WinFormsApp1
{
    /// <summary>
    /// The server's JSON response, shared by the info, activation and heartbeat calls.
    /// </summary>
    public class ApiResponse
    {
        /// <summary>
        /// Left null when the body carries no code; callers compare it with 200 and 403, and null
        /// matches neither.
        /// </summary>
        public int? Code { get; set; }
        public string Msg { get; set; }
        public string ErrorKey { get; set; }
        public string Announcement { get; set; }
        public string Version { get; set; }
        public string DownloadUrl { get; set; }
        public bool FreeMode { get; set; }
        public string CanLoginDate { get; set; }
        public string HexinConfig1 { get; set; }
        public string HexinConfig2 { get; set; }
        public string HexinConfig3 { get; set; }
        public string HexinConfig4 { get; set; }

        /// <summary>
        /// ApiClient returns null for network failures and unparsable bodies,
        /// so true success goes through here.
        /// </summary>
        public bool IsOk => Code == 200;
    }

    /// <summary>
    /// Every request goes through SendAsync, so each one carries the saved license key header when
    /// a key exists.
    /// </summary>
    public static class ApiClient
    {
        /// <summary>
        /// The server's address: the WOTOPT_API_BASE_URL environment variable, else the product's
        /// site.
        /// </summary>
        public static string BaseUrl => Environment.GetEnvironmentVariable("WOTOPT_API_BASE_URL") ?? "https://www.lannetor.example";

        // One shared instance so connections are reused across requests.
        private static readonly HttpClient Http = CreateClient();

        /// <summary>
        /// Eight seconds covers the whole request including the body read. When it elapses,
        /// HttpClient throws OperationCanceledException, which SendAsync turns into null.
        /// </summary>
        private static HttpClient CreateClient() => new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(8),
            DefaultRequestHeaders = { Accept = { new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json") } }
        };

        /// <summary>
        /// GET <paramref name="url"/> and return its parsed body, or null on transport
        /// failure.
        /// </summary>
        public static Task<ApiResponse> GetAsync(string url, CancellationToken cancellationToken)
            => SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancellationToken);

        /// <summary>
        /// POST a JSON body and return its parsed response, or null on transport failure.
        /// </summary>
        public static Task<ApiResponse> PostAsync(string url, object body, CancellationToken cancellationToken)
            => SendAsync(CreatePostRequest(url, body), cancellationToken);

        /// <summary>
        /// Posts an empty JSON object. The install id header is added only when
        /// InstallationIdentity.Get returns non-null.
        /// </summary>
        public static Task<ApiResponse> SendHeartbeatAsync(CancellationToken cancellationToken)
        {
            HttpRequestMessage request = CreatePostRequest($"{BaseUrl}/api/heart");
            string installId = InstallationIdentity.Get();
            if (installId != null)
            {
                request.Headers.Add("X-Install-Id", installId);
            }
            return SendAsync(request, cancellationToken);
        }

        private static HttpRequestMessage CreatePostRequest(string url, object body = null) => new HttpRequestMessage(HttpMethod.Post, url)
        {
            // POSTs without a body send an empty JSON object.
            Content = new StringContent(
                body == null ? "{}" : JsonConvert.SerializeObject(body),
                Encoding.UTF8,
                "application/json")
        };

        // Returns the parsed response body, or null for transport failures,
        // malformed JSON and HttpClient.Timeout elapsing. A cancellation of the
        // caller's token propagates.
        private static async Task<ApiResponse> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The request is disposed here, so callers must build a new HttpRequestMessage for
            // each call.
            using (request)
            {
                // KeyStorage.Load() caches in memory, so this doesn't re-read the file on every call.
                string savedKey = KeyStorage.Load();
                // A missing or empty key sends no header at all rather than an empty one.
                if (!string.IsNullOrEmpty(savedKey))
                {
                    request.Headers.Add("X-License-Key", savedKey);
                }
                try
                {
                    // Non-success HTTP statuses don't throw and their body is still parsed. Code
                    // comes from the JSON body, not the HTTP status.
                    using (HttpResponseMessage response = await Http.SendAsync(request, cancellationToken))
                    {
                        var bodyText = await response.Content.ReadAsStringAsync();
                        // The body read takes no token, so cancellation is checked afterwards and
                        // a closed form never receives a result.
                        cancellationToken.ThrowIfCancellationRequested();
                        return Deserialize(bodyText);
                    }
                }
                catch (HttpRequestException)
                {
                    return null;
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // Not a caller cancellation, this is HttpClient.Timeout elapsing.
                    return null;
                }
            }
        }

        /// <summary>
        /// Malformed JSON gives null, and Json.NET also returns null for an empty body or a literal
        /// null.
        /// </summary>
        private static ApiResponse Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ApiResponse>(json);
            }
            catch
            {
                return null;
            }
        }
    }
}
