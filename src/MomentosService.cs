/*
 * Wraps the /api/momentos endpoint for paged loading, single reads and uploads. LoadMoreItems
 * requests the current page, appends the results to LoadedItems and advances the page counter.
 * CanLoadMore stays true only while a full page of PAGE_SIZE items comes back. Refresh replaces
 * the list and resets the counter to page 1 before loading again, so paging restarts from the top.
 */
namespace DRAROLIO.Jack.Mobile
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using RestSharp;

	/// <summary>
	///     Contiene la implementacion de todos los servicios de la seccion de Momentos
	/// </summary>
	public class MomentosService
	{
		private const int PAGE_SIZE = 10;

		private int pageNumber;

		private RestRequestHandler restHandler;

		public MomentosService(string aplentId)
		{
			this.restHandler = new RestRequestHandler(aplentId);
			this.LoadedItems = new List<Momento>();
			this.pageNumber = 1;
		}

		public List<Momento> LoadedItems { get; private set; }

		public bool CanLoadMore { get; private set; }

		public bool IsBusy { get; set; }

		public async Task LoadMoreItems()
		{
			try
			{
				this.IsBusy = true;
				var request = new RestRequest("/api/momentos", Method.GET);
				request.AddParameter("page", this.pageNumber);
				request.AddParameter("pageSize", PAGE_SIZE);

				var response = await this.restHandler.Execute<List<Momento>>(request, 1);

				// An answer without a list adds nothing and ends paging, as an empty page does.
				this.LoadedItems.AddRange(response.Data ?? new List<Momento>());
				// A null Data makes this comparison false. A full page of 10 keeps paging open,
				// while a page of 7 items ends it.
				this.CanLoadMore = response.Data?.Count >= PAGE_SIZE;
				this.pageNumber++;
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		public async Task<Momento> GetMomentosInfo()
		{
			var request = new RestRequest("/api/momentos", Method.GET);
			var response = await this.restHandler.Execute<Momento>(request, 1);
			return response.Data;
		}
		public async Task<Momento> GetLastItem()
		{
			var request = new RestRequest("/api/momentos", Method.GET);
			request.AddParameter("page", 1);
			request.AddParameter("pageSize", 1);

			var response = await this.restHandler.Execute<List<Momento>>(request, 1);
			// Asks for page 1 with a page size of 1, then returns the first item sent back, or
			// null when the list is missing or empty.
			return response.Data?.FirstOrDefault();
		}

		public async Task AddMomento(string descripcion, string fileName, Stream file)
		{
			var request = new RestRequest("/api/momentos", Method.POST);
			request.AddFile(fileName, file.CopyTo, fileName, file.Length);
			request.AddHeader("Content-Type", "multipart/form-data");
			request.AddParameter("descripcion", descripcion, ParameterType.QueryString);

			await this.restHandler.Execute(request);
		}

		public async Task Refresh()
		{
			// This is a new list instance, so any reference to the old list keeps the old items.
			this.LoadedItems = new List<Momento>();
			this.pageNumber = 1;

			await this.LoadMoreItems();
		}
	}
}
