/*
 * Reads the institution's campuses from the API: each method builds a GET request, sends it
 * through one RestRequestHandler made with the app id, and returns the deserialized body; a failed
 * request throws in the handler's check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile.Droid.WebServices
{
    /// <summary>
    /// Campuses of the institution.
    /// </summary>
    public class SedesService
    {
        private readonly RestRequestHandler restHandler;

        public SedesService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        public async Task<List<Sede>> GetSedes()
        {
            var request = new RestRequest("/api/sedes", Method.GET);

            var response = await restHandler.Execute<List<Sede>>(request);

            return response.Data;
        }

        public async Task<Sede> GetSede(int codigo)
        {
            var request = new RestRequest("/api/sedes/{codigo}", Method.GET);
            // Fills {codigo} in the route, so code 3 requests /api/sedes/3.
            request.AddParameter("codigo", codigo, ParameterType.UrlSegment);

            var response = await restHandler.Execute<Sede>(request);

            return response.Data;
        }
    }
}
