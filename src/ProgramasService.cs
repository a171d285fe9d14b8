/*
 * Reads the institution's programmes from the API: each method builds a GET request, sends it
 * through one RestRequestHandler made with the app id, and returns the deserialized body; a failed
 * request throws in the handler's check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile.Droid.WebServices
{
    /// <summary>
    /// Programmes offered by the institution.
    /// </summary>
    public class ProgramasService
    {
        private readonly RestRequestHandler restHandler;

        public ProgramasService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        public async Task<List<Programa>> GetProgramas()
        {
            var request = new RestRequest("/api/programas", Method.GET);

            var response = await restHandler.Execute<List<Programa>>(request);

            return response.Data;
        }

        public async Task<Programa> GetPrograma(int codigo)
        {
            var request = new RestRequest("/api/programas/{codigo}", Method.GET);
            // Fills {codigo} in the route, so code 7 requests /api/programas/7.
            request.AddParameter("codigo", codigo, ParameterType.UrlSegment);

            var response = await restHandler.Execute<Programa>(request);

            return response.Data;
        }
    }
}
