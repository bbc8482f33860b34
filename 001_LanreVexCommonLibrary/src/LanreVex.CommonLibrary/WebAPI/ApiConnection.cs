using LanreVex.CommonLibrary.WebAPI.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace LanreVex.CommonLibrary.WebAPI
{
    /// <summary>
    /// Sends the requests of the client to the API service at <see cref="Settings.ApiUrl"/>.
    /// </summary>
    internal static class ApiConnection
    {
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Sends a request, with the user's token when logged in, and reads the JSON answer.
        /// </summary>
        /// <exception cref="InvalidPasswordException">The password does not match.</exception>
        /// <exception cref="UserNotFoundException">The user is unknown.</exception>
        /// <exception cref="InputCredentialsFromOldSiteException">The user must migrate from the old site.</exception>
        /// <exception cref="HttpRequestException">No server, or any other refusal.</exception>
        internal static async Task<T> SendAsync<T>(HttpMethod method, string path, HttpContent content = null)
        {
            using (var request = new HttpRequestMessage(method, new Uri(ClientApi.Settings.ApiUrl, path)) { Content = content })
            {
                AddToken(request);

                using (HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        throw GetError(response, body);
                    }

                    return JsonConvert.DeserializeObject<T>(body);
                }
            }
        }

        private static void AddToken(HttpRequestMessage request)
        {
            string token = ClientApi.Settings.AuthorizationInfo?.AccessToken;

            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }

        private static Exception GetError(HttpResponseMessage response, string body)
        {
            string error = null;

            try
            {
                error = JObject.Parse(body)["Error"]?.Value<string>();
            }
            catch (JsonException)
            {
            }

            switch (error)
            {
                case "InvalidPassword":
                    return new InvalidPasswordException();
                case "UserNotFound":
                    return new UserNotFoundException();
                case "OldSiteUser":
                    return new InputCredentialsFromOldSiteException();
                default:
                    return new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {error ?? body}");
            }
        }
    }
}
