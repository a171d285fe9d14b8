using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;

namespace DRAROLIO.Jack.Mobile.Droid.WebServices
{
    /// <summary>
    /// News of the institution, newest first, one page at a time.
    /// </summary>
    public class NewsService
    {
        private readonly RestRequestHandler restHandler;

        public NewsService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        /// <summary>
        /// pageNumber is 1-based.
        /// </summary>
        public async Task<List<News>> GetNews(int pageNumber, int pageSize)
        {
            var request = new RestRequest("/api/noticias", Method.GET);
            request.AddParameter("page", pageNumber);
            request.AddParameter("pageSize", pageSize);

            var response = await restHandler.Execute<List<News>>(request);

            return response.Data;
        }
    }
}
