using System;
using System.Net.Http;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Service.Interface;

namespace Talsalia.Service
{
    /// <summary>
    /// Probes an absolute address, e.g. Settings.HealthCheckUrl, with a plain GET. It is not a
    /// BaseService: no ticket, no body. A success status answers true, any other status false; a
    /// failed connection throws (HttpRequestException, TaskCanceledException on timeout), which
    /// the callers catch.
    /// </summary>
    public class InternetService : IInternetService
    {
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(Settings.DefaultHttpTimeoutSeconds)
        };

        public async Task<bool> IsRemoteReachableAsync(string uri)
        {
            using (var response = await _httpClient.GetAsync(uri))
            {
                return response.IsSuccessStatusCode;
            }
        }
    }
}
