using Newtonsoft.Json;

namespace LanreVex.CommonLibrary.WebAPI.Authorizations
{
    /// <summary>
    /// The authorization the API service gives a logged in user.
    /// </summary>
    public class AuthorizationInfo
    {
        /// <summary>
        /// E-mail of the user.
        /// </summary>
        [JsonProperty("Email")]
        public string Email { get; set; }

        /// <summary>
        /// Token sent with each request of the user.
        /// </summary>
        [JsonProperty("AccessToken")]
        public string AccessToken { get; set; }
    }
}
