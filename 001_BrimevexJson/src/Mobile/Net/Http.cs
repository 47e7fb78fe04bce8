/*
 * Sends JSON requests through one shared HttpClient. GetJsonAsync and PostJsonAsync both go
 * through SendJsonAsync, which takes the raw body from SendAsync and hands it to
 * JsonHelpers.JsonDeserializeAsync. Any exception on that path, whether network, non-success
 * status or parse failure, is caught there and becomes default(T), so callers see null or zero for
 * a failure. ShowError reports it only when showMessages is set and an adapter factory with a
 * messages adapter exists.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Brimevex.Json;

namespace Brimevex.Mobile.Net
{
    /// <summary>
    /// JSON requests to the server. A failed request gives default(T), after an error message
    /// when showMessages is set.
    /// </summary>
    public static class Http
    {
        private static readonly HttpClient _client = new HttpClient();

        public static async Task<T> GetJsonAsync<T>(Uri uri, Dictionary<string, string> httpHeaderParams, bool showMessages)
        {
            return await SendJsonAsync<T>(HttpMethod.Get, uri, null, httpHeaderParams, showMessages);
        }

        public static async Task<T> PostJsonAsync<T>(Uri uri, HttpContent content, Dictionary<string, string> httpHeaderParams, bool showMessages)
        {
            return await SendJsonAsync<T>(HttpMethod.Post, uri, content, httpHeaderParams, showMessages);
        }

        private static async Task<T> SendJsonAsync<T>(HttpMethod method, Uri uri, HttpContent content, Dictionary<string, string> httpHeaderParams, bool showMessages)
        {
            try
            {
                var bytes = await SendAsync(method, uri, content, httpHeaderParams);
                return await JsonHelpers.JsonDeserializeAsync<T>(bytes);
            }
            catch (Exception ex)
            {
                if (showMessages)
                    ShowError(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Sends the request with every header and returns the body; throws on failure.
        /// </summary>
        internal static async Task<byte[]> SendAsync(HttpMethod method, Uri uri, HttpContent content, Dictionary<string, string> httpHeaderParams)
        {
            using (var request = new HttpRequestMessage(method, uri) { Content = content })
            {
                // A null dictionary throws here, and SendJsonAsync turns that into default(T).
                // TryAddWithoutValidation skips a header it cannot add, such as a content header,
                // instead of throwing.
                foreach (var header in httpHeaderParams)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);

                using (var response = await _client.SendAsync(request))
                {
                    // A non-success status throws HttpRequestException here, so the body of an
                    // error response is never read.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
        }

        /// <summary>
        /// Shows the error through the messages adapter on the main thread.
        /// </summary>
        internal static void ShowError(Exception ex)
        {
            var messages = App.AdapterFactory?.MessagesAdapter;
            if (messages == null)
                return;

            messages.WriteDebugMessage(ex.Message, ex);
            // The debug message above is written at once on the calling thread, while the error
            // shown to the user is queued to the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                messages.ShowErrorMessage("Не удалось получить данные с сервера. Проверьте подключение к интернету."));
        }
    }
}
