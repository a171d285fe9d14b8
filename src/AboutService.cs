using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// Information about the app shown on the About screen.
    /// </summary>
    public class AboutService
    {
        private readonly RestRequestHandler restHandler;

        public AboutService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        /// <summary>
        /// Address of the institution's terms and privacy page.
        /// </summary>
        public async Task<string> GetLinkTerminosCondiciones()
        {
            var request = new RestRequest("/api/moviles/terminos", Method.GET);

            var response = await restHandler.Execute<string>(request);

            return response.Data;
        }
    }
}
