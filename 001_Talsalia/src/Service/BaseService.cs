/*
 * Every post overload ends in SendAsync. Form overloads build their body through FormContent, JSON
 * overloads serialize the object into a StringContent, and SendAsync alone sends the request,
 * checks the status and deserializes the answer. The only state shared across calls is one static
 * HttpClient.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Talsalia.Helpers;
using Talsalia.Service.Exceptions;

namespace Talsalia.Service
{
    /// <summary>
    /// Posts to the server and reads the answer as JSON. Forms go url-encoded from the
    /// dictionary, bodies as JSON. A call tied to the signed-in user (hasUser / addTicket) carries
    /// the session ticket in the "ticket" field when the caller did not put it there. A failed
    /// connection throws HttpRequestException (TaskCanceledException on timeout), an HTTP error
    /// code TalsaliaConnectivityServiceUnavailable, an unreadable body
    /// TalsaliaServerResponseException; an empty body gives default(T).
    /// </summary>
    public abstract class BaseService
    {
        /// <summary>
        /// Created once and reused by every derived service, so they all share its connections and
        /// this timeout.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(Settings.DefaultHttpTimeoutSeconds)
        };

        protected Task<T> PostAsync<T>(Uri requestUri, Dictionary<string, string> values, bool hasUser = false)
        {
            return PostAsync<T>(requestUri, values, CancellationToken.None, hasUser);
        }

        protected Task<T> PostAsync<T>(Uri requestUri, Dictionary<string, string> values, CancellationToken ct, bool hasUser = false)
        {
            // With no custom type, FormUrlEncodedContent keeps its own
            // application/x-www-form-urlencoded header.
            return SendAsync<T>(requestUri, FormContent(values, hasUser, null), ct);
        }

        protected Task<T> PostAsync<T>(Uri requestUri, Dictionary<string, string> values, string customContentType, bool addTicket)
        {
            return SendAsync<T>(requestUri, FormContent(values, addTicket, customContentType), CancellationToken.None);
        }

        private static HttpContent FormContent(Dictionary<string, string> values, bool hasUser, string customContentType)
        {
            // The ticket goes into the caller's dictionary itself, so a dictionary reused for a
            // second call already holds it. A ticket the caller put there, as BikeParkingService
            // does, is kept.
            if (hasUser && !values.ContainsKey("ticket"))
            {
                values.Add("ticket", Settings.SessionTicket);
            }
            var content = new FormUrlEncodedContent(values);
            // A custom type replaces the whole Content-Type header.
            if (customContentType != null)
            {
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(customContentType);
            }
            return content;
        }

        protected Task<T> PostJsonAsync<T>(Uri requestUri, object body, bool hasUser = false)
        {
            return PostJsonAsync<T>(requestUri, body, null, hasUser);
        }

        protected Task<T> PostJsonAsync<T>(Uri requestUri, object body, string customContentType, bool addTicket)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, customContentType ?? "application/json");
            return SendAsync<T>(requestUri, content, CancellationToken.None);
        }

        private static async Task<T> SendAsync<T>(Uri requestUri, HttpContent content, CancellationToken ct)
        {
            using (var response = await _httpClient.PostAsync(requestUri, content, ct))
            {
                // An error status throws before the body is read, so error bodies are never
                // parsed.
                if (!response.IsSuccessStatusCode)
                {
                    throw new TalsaliaConnectivityServiceUnavailable(requestUri, response.StatusCode);
                }

                var responseText = await response.Content.ReadAsStringAsync();
                // An empty body gives default(T), which is false for bool, so IsValidTicketAsync
                // reads an empty answer as an invalid ticket.
                if (string.IsNullOrWhiteSpace(responseText))
                {
                    return default(T);
                }

                try
                {
                    return JsonConvert.DeserializeObject<T>(responseText);
                }
                catch (JsonException ex)
                {
                    // Only JSON errors are wrapped, keeping the parser's exception as the inner
                    // one.
                    throw new TalsaliaServerResponseException(requestUri, ex);
                }
            }
        }
    }
}
