using System;
using System.Threading.Tasks;
using DRAROLIO.Jack.Mobile;
using RestSharp;

namespace Jack.Mobile.Shared
{
    /// <summary>
    /// Signs the user in with the token route; on success the token is kept for the requests
    /// that follow.
    /// </summary>
    public class AuthenticationService
    {
        private readonly RestRequestHandler restHandler;

        public AuthenticationService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        /// <summary>
        /// A refusal comes back as Success false with the server's message, not as an exception.
        /// </summary>
        public async Task<AuthenticationResult> Authenticate(string user, string password, string aplentId)
        {
            var request = new RestRequest("/token", Method.POST);
            request.AddParameter("grant_type", "password");
            request.AddParameter("username", user);
            request.AddParameter("password", password);
            request.AddParameter("aplentId", aplentId);

            AuthenticationResult result;
            try
            {
                result = (await restHandler.Execute<AuthenticationResult>(request)).Data;
            }
            catch (Exception ex)
            {
                return new AuthenticationResult { error_description = ex.Message };
            }

            RestRequestHandler.AuthToken = result.access_token;
            return result;
        }
    }

    public class AuthenticationResult
    {
        public string access_token { get; set; }
        public string roles { get; set; }
        public string error_description { get; set; }
        public bool Success => !string.IsNullOrEmpty(access_token);
    }
}
