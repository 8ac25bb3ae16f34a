/*
 * Get, Delete and Post all go through SendAsync, which builds each request in SendRequestAsync
 * with the listener's stored access token. On a 401, SendAsync calls RefreshTokenAsync and then
 * calls itself once more with retried set. Refreshing is serialised by the listener's
 * ValidatingToken flag, which is taken under refreshLock. Other calls that get a 401 meanwhile
 * poll every 50 ms, then see that the stored access token differs from the one they sent and
 * repeat without refreshing again. Every call shares the one static HttpClient.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dorvedor;

namespace Common
{
    /// <summary>
    /// Sends the view models' calls to the server and gives back the reply's body, whatever its
    /// status. A 401 refreshes the stored token once and repeats the call.
    /// </summary>
    public static class CloudConnection
    {
        /// <summary>
        /// Headers go on each HttpRequestMessage rather than on the client, so calls sharing this
        /// instance do not pass headers to one another.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Guards only the check-and-set of ValidatingToken; the refresh itself runs outside the
        /// lock, since C# allows no await inside a lock block.
        /// </summary>
        static readonly object refreshLock = new object();

        public static Task<string> GetAsync(BaseViewModel vm, string url, string query, Dictionary<string, string> headers)
        {
            // The query is appended as it stands, so it must bring its own "?" and encoding:
            // "/users" with "?id=3" gives "/users?id=3".
            return SendAsync(vm, HttpMethod.Get, url + query, null, headers, false);
        }

        public static Task<string> DeleteAsync(BaseViewModel vm, string url, string query, Dictionary<string, string> headers)
        {
            return SendAsync(vm, HttpMethod.Delete, url + query, null, headers, false);
        }

        /// <summary>
        /// retried is true for the repeat after a token refresh, which is not refreshed again.
        /// </summary>
        public static Task<string> PostAsync(BaseViewModel vm, string json, string url, Dictionary<string, string> headers, bool retried = false)
        {
            // A null body becomes "", so a POST always carries JSON content, even when empty.
            return SendAsync(vm, HttpMethod.Post, url, json ?? "", headers, retried);
        }

        static async Task<string> SendAsync(BaseViewModel vm, HttpMethod method, string url, string json, Dictionary<string, string> headers, bool retried)
        {
            iTokenListener listener = vm.TokenListener;
            // With no listener or no stored token this is null, and the request goes without an
            // Authorization header.
            string token = listener?.TokenData?.access_token;
            HttpResponseMessage response = await SendRequestAsync(listener, method, url, json, headers, token).ConfigureAwait(false);
            // Only a first attempt with a listener tries a refresh; if the refresh fails, the 401
            // body is returned.
            if (response.StatusCode == HttpStatusCode.Unauthorized && !retried && listener != null
                && await RefreshTokenAsync(listener, token).ConfigureAwait(false))
            {
                // Setting retried makes a second 401 return its body instead of refreshing again;
                // the newly stored token is read at the top.
                return await SendAsync(vm, method, url, json, headers, true).ConfigureAwait(false);
            }
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }

        static Task<HttpResponseMessage> SendRequestAsync(iTokenListener listener, HttpMethod method, string url, string json, Dictionary<string, string> headers, string token)
        {
            // Trimming the base's trailing slash keeps "api/" plus "/login" from doubling the
            // slash; paths are expected to start with "/".
            string baseUrl = listener?.URL ?? URL.DefaultURL;
            var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + url);
            foreach (KeyValuePair<string, string> header in headers)
            {
                // Content headers such as Content-Type are refused on request headers and dropped
                // here; the body's type comes from StringContent.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            // The refresh call passes null, so it goes without a bearer token.
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            }
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return client.SendAsync(request);
        }

        /// <summary>
        /// True when a newer token than the refused one is stored: refreshed here, or by another
        /// call that was refreshing at the same time.
        /// </summary>
        static async Task<bool> RefreshTokenAsync(iTokenListener listener, string refusedToken)
        {
            bool refreshing = false;
            while (!refreshing)
            {
                lock (refreshLock)
                {
                    if (!listener.ValidatingToken)
                    {
                        listener.ValidatingToken = refreshing = true;
                    }
                }
                if (!refreshing)
                {
                    await Task.Delay(50).ConfigureAwait(false);
                }
            }
            try
            {
                BaseTokenModel stored = listener.TokenData;
                // Another call has already replaced the refused token while this one waited, so no
                // request is needed. A token that has been cleared also counts as newer, and the
                // call is then repeated once without one.
                if (stored?.access_token != refusedToken)
                {
                    return true;
                }
                // Without a refresh token there is nothing to send, and the caller returns the 401
                // body.
                if (string.IsNullOrEmpty(stored?.refresh_token))
                {
                    return false;
                }
                string body = JsonConvert.SerializeObject(new Dictionary<string, string> { { "refresh_token", stored.refresh_token } });
                HttpResponseMessage response = await SendRequestAsync(listener, HttpMethod.Post, URL.RefreshTokenURL, body, URL.Headers, null).ConfigureAwait(false);
                // A reply that is not a JSON object throws out of this method; the finally block
                // still clears the flag.
                JObject reply = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                // A result that is missing or false counts as a failed refresh.
                if (reply.Value<bool?>("result") != true)
                {
                    return false;
                }
                // The pair under "value" replaces the stored one, and the repeated call reads it.
                listener.SaveTokenData(reply["value"].ToObject<BaseTokenModel>());
                return true;
            }
            finally
            {
                // The flag is always released, even on an exception, or the other waiting calls
                // would loop forever.
                listener.ValidatingToken = false;
            }
        }
    }
}
