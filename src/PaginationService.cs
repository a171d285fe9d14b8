using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// Pages items from a fetcher that takes (page number, page size, fromCache) and appends each
    /// page to LoadedItems.
    /// </summary>
    public class PaginationService<T> where T : IEntity
    {
        public const int PAGE_SIZE = 10;

        public List<T> LoadedItems { get; private set; }
        public bool CanLoadMore { get; private set; }
        public bool IsBusy { get; set; }

        int pageNumber;
        private readonly Func<int, int, bool, Task<List<T>>> itemsFetcher;

        public PaginationService(Func<int, int, bool, Task<List<T>>> itemsFetcher)
        {
            this.itemsFetcher = itemsFetcher;
            LoadedItems = new List<T>();
            pageNumber = 0;
        }

        /// <summary>
        /// Loads the more items into LoadedItems collection, and sets the CanLoadMore property depending on whether any items were returned.
        /// sets the pageNumber to the next 
        /// </summary>
        public async Task<bool> LoadMoreItems(bool fromCache = true)
        {
            try
            {
                IsBusy = true;

                // Pages are 1-based: the first load asks for page 1. The counter moves only when a
                // page came, so a failed fetch is asked again by the next load.
                var loadedItems = await itemsFetcher(pageNumber + 1, PAGE_SIZE, fromCache);

                if (loadedItems != null)
                {
                    LoadedItems.AddRange(loadedItems);
                    pageNumber++;
                }

                // A short page means the end; e.g. 7 items with PAGE_SIZE 10 stops paging, while
                // exactly 10 allows one more request that may come back empty.
                CanLoadMore = loadedItems != null && loadedItems.Count >= PAGE_SIZE;

                // A null result counts as failure and leaves LoadedItems untouched, while an empty
                // list counts as success.
                return loadedItems != null;
            }
            finally
            {
                // Cleared in finally so a thrown fetch does not leave the service marked busy.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the the last item for determining timestamp
        /// </summary>
        /// <returns>The last item.</returns>
        public async Task<T> GetLastItem()
        {
            // Asks for page 1 with size 1 bypassing the cache, so the first item returned by the
            // fetcher is used; null or empty gives default(T).
            return (await itemsFetcher(1, 1, false) ?? new List<T>()).FirstOrDefault();
        }

        /// <summary>
        /// Refreshes the data and updates the LoadedItems collection
        /// </summary>
        public async Task<bool> Refresh()
        {
            // Kept so a failed refresh can restore the previous list and page instead of showing
            // an empty one.
            var oldItems = LoadedItems;
            var oldPageNumber = pageNumber;

            LoadedItems = new List<T>();
            pageNumber = 0;

            var result = false;
            try
            {
                // Always bypasses the cache.
                result = await LoadMoreItems(false);
            }
            finally
            {
                if (!result)
                {
                    // A null result and an exception from the fetcher are both rolled back.
                    LoadedItems = oldItems;
                    pageNumber = oldPageNumber;
                }
            }

            return result;
        }

        /// <summary>
        /// Treats the given data as page 1 already loaded, so the next LoadMoreItems requests page
        /// 2; CanLoadMore is not changed here.
        /// </summary>
        public void SetInitialData(List<T> data)
        {
            LoadedItems = data;
            pageNumber = 1;
        }
    }
}
