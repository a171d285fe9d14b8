using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Deserializers;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// Sends the services' requests to the API address with the app id and, once signed in, the
    /// user's token. A failed request throws: the connection message when the server cannot be
    /// reached, the server's own message when it answers with an error.
    /// </summary>
    public class RestRequestHandler
    {
        public const string ConnectionErrorMessage = "No se pudo establecer conexión a internet, verifique su conexión e intente de nuevo.";

        const string TOKEN_FILE = "authtoken";

        /// <summary>
        /// Base address of the API, read once from the JACK_API_URL environment variable, with the
        /// loopback address as default.
        /// </summary>
        public static string ApiUrl { get; set; } = Environment.GetEnvironmentVariable("JACK_API_URL") ?? "http://127.0.0.1:5080";

        /// <summary>
        /// Bearer token of the signed-in user, kept in the app's personal folder beside the
        /// database so that it survives a restart; null when signed out.
        /// </summary>
        public static string AuthToken
        {
            get
            {
                var path = TokenPath();
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    File.Delete(TokenPath());
                else
                    File.WriteAllText(TokenPath(), value);
            }
        }

        static string TokenPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), TOKEN_FILE);
        }

        readonly string aplentId;

        public RestRequestHandler(string aplentId)
        {
            this.aplentId = aplentId;
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest request)
        {
            return Execute<T>(request, null);
        }

        /// <summary>
        /// The version is sent as the api-version header for the routes that are versioned.
        /// </summary>
        public Task<IRestResponse<T>> Execute<T>(IRestRequest request, int version)
        {
            return Execute<T>(request, (int?)version);
        }

        async Task<IRestResponse<T>> Execute<T>(IRestRequest request, int? version)
        {
            var response = await CreateClient(request, version).ExecuteAsync<T>(request);
            Check(response);
            return response;
        }

        public async Task Execute(IRestRequest request)
        {
            Check(await CreateClient(request, null).ExecuteAsync(request));
        }

        RestClient CreateClient(IRestRequest request, int? version)
        {
            var client = new RestClient(ApiUrl);
            client.AddHandler("application/json", () => new NewtonsoftDeserializer());
            client.AddHandler("*", () => new NewtonsoftDeserializer());
            request.AddHeader("Aplent", aplentId ?? "");
            if (version.HasValue)
                request.AddHeader("api-version", version.Value.ToString());
            var token = AuthToken;
            if (!string.IsNullOrEmpty(token))
                request.AddHeader("Authorization", "Bearer " + token);
            return client;
        }

        /// <summary>
        /// No status code means no answer came; an error status whose body is not the expected
        /// type leaves ResponseStatus at Error too, and gives the server's message.
        /// </summary>
        static void Check(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed && response.StatusCode == 0)
                throw new Exception(ConnectionErrorMessage, response.ErrorException);
            if (!response.IsSuccessful)
                throw new Exception(ErrorMessage(response));
        }

        /// <summary>
        /// The server's message is read from Message or error_description in a JSON body;
        /// otherwise the status description is used.
        /// </summary>
        static string ErrorMessage(IRestResponse response)
        {
            try
            {
                var body = JObject.Parse(response.Content);
                var message = (string)(body["Message"] ?? body["error_description"]);
                if (!string.IsNullOrEmpty(message))
                    return message;
            }
            catch (JsonException)
            {
            }
            return response.StatusDescription;
        }

        class NewtonsoftDeserializer : IDeserializer
        {
            public T Deserialize<T>(IRestResponse response)
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
        }
    }
}
