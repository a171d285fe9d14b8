using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// Registers the device's push id with the push clients API at apiUrl, a route of the API
    /// address or a full address.
    /// </summary>
    public class PushNotificationsService
    {
        private readonly RestRequestHandler restHandler;
        private readonly string apiUrl;

        public PushNotificationsService(string apiUrl)
        {
            this.apiUrl = apiUrl;
            restHandler = new RestRequestHandler(null);
        }

        public async Task RegisterClient(string id)
        {
            var request = new RestRequest(apiUrl, Method.POST);
            request.AddJsonBody(new { Id = id });

            await restHandler.Execute(request);
        }

        public async Task UnregisterClient(string id)
        {
            var request = new RestRequest(apiUrl + "/{id}", Method.DELETE);
            request.AddParameter("id", id, ParameterType.UrlSegment);

            await restHandler.Execute(request);
        }
    }
}
