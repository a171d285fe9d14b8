/*
 * Checks the local SQLite cache and the pager against data fetched from the in-process server.
 * Each cache test first pulls records through a web service, empties the matching table, inserts
 * the records and reads them back to compare. Because of that emptying, counts and null checks see
 * only what the same test inserted. The pager tests build a PaginationService from a delegate that
 * ignores its fromCache flag and always calls the news service, so they check page sizes and
 * refresh rules rather than caching.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRAROLIO.Jack.Mobile;
using DRAROLIO.Jack.Mobile.Droid.WebServices;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// DatabaseManager's SQLite cache and PaginationService, filled from the server replacement.
    /// </summary>
    [Collection("server")]
    public class CacheTests
    {
        const string Aplent = ServerFixture.Aplent;

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this field is never reused
        /// from one test to the next.
        /// </summary>
        readonly DatabaseManager db = new DatabaseManager();

        [Fact]
        public async Task The_customization_is_cached_with_its_sections_and_cleared()
        {
            var info = await new PersonalizacionService(Aplent).GetPersonalizaciones();
            await db.DeleteInfoPersonalizada();
            await db.DeleteSeccionesMenu();

            await db.InsertInfoPersonalizada(info);
            // The sections go in through their own call. The following read is expected to bring
            // them back attached to the record, and the title comparison also checks their order.
            await db.InsertSeccionesMenu(info.Secciones);
            var cached = await db.GetInfoPersonalizada();

            Assert.Equal(info.ColorTitulo, cached.ColorTitulo);
            Assert.Equal(info.Secciones.Select(s => s.Titulo), cached.Secciones.Select(s => s.Titulo));
            // Five is the section count the server data provides. The table was emptied first, so
            // any other number means a lost or repeated insert.
            Assert.Equal(5, await db.CountSecciones());

            await db.DeleteInfoPersonalizada();
            // Only the record is deleted here, yet the read must return null rather than a record
            // without fields.
            Assert.Null(await db.GetInfoPersonalizada());
        }

        [Fact]
        public async Task Cached_campuses_keep_their_lists_and_filter_by_ids()
        {
            var sedes = await new SedesService(Aplent).GetSedes();
            await db.DeleteAllSedes();
            await db.InsertSedes(sedes);

            // The first and third campuses are requested so that the filter has to skip the
            // second, which lies between them. This needs at least three campuses from the server.
            var some = await db.GetSedes(new[] { sedes[0].Id, sedes[2].Id });
            var one = await db.GetSede(sedes[0].Id);

            // The returned ids are sorted, so GetSedes may return them in any order. The expected
            // array stays in list order.
            Assert.Equal(new[] { sedes[0].Id, sedes[2].Id }, some.Select(s => s.Id).OrderBy(i => i));
            Assert.Equal(sedes[0].Imagenes, one.Imagenes);
            Assert.Equal(sedes[0].Programas, one.Programas);
            // An empty id list must yield an empty result, not every cached campus.
            Assert.Empty(await db.GetSedes(new int[0]));
        }

        [Fact]
        public async Task A_cached_programme_keeps_its_study_plan_and_is_replaced_by_its_update()
        {
            var programas = await new ProgramasService(Aplent).GetProgramas();
            await db.DeleteAllProgramas();
            await db.InsertProgramas(programas);

            var changed = await new ProgramasService(Aplent).GetPrograma(programas[0].Id);
            changed.Nombre = "Otro nombre";
            await db.InsertOrUpdatePrograma(changed);
            var cached = await db.GetProgramas(new[] { programas[0].Id });

            Assert.Equal("Otro nombre", cached.Single().Nombre);
            // If the upsert stored the study plan again next to the old one, these per-entry item
            // counts would come out doubled.
            Assert.Equal(programas[0].PlanEstudio.Select(p => p.Items.Count), cached.Single().PlanEstudio.Select(p => p.Items.Count));
            // The total is unchanged, so InsertOrUpdatePrograma replaced the existing row instead
            // of adding a new one.
            Assert.Equal(programas.Count, (await db.GetProgramas()).Count);
        }

        [Fact]
        public async Task Cached_news_page_newest_first()
        {
            var news = await new NewsService(Aplent).GetNews(1, 30);
            await db.DeleteAllNews();
            // Inserting in ascending id order, rather than in the server's order, checks that
            // GetNews orders the rows itself instead of returning them as inserted.
            await db.InsertOrUpdateNews(news.OrderBy(n => n.Id).ToList());

            // Page 2 of size 10 should hold positions 10 to 19 of the newest-first server list.
            var second = await db.GetNews(2, 10);

            Assert.Equal(news.Skip(10).Take(10).Select(n => n.Id), second.Select(n => n.Id));
            Assert.Equal(news[0].Id, (await db.GetLastNewsItem()).Id);
            Assert.Equal(news.Count, (await db.GetNews()).Count);
        }

        [Fact]
        public async Task Paging_stops_at_a_short_page()
        {
            var paging = new PaginationService<News>((page, size, fromCache) => new NewsService(Aplent).GetNews(page, size));

            // The empty loop runs until a load reports false or CanLoadMore turns off. The page
            // size is 10 (see the 1 + 10 = 11 count in the refresh test), so 23 items load as 10,
            // 10 and then a short page of 3, which must end the loop.
            while (await paging.LoadMoreItems() && paging.CanLoadMore)
            {
            }

            Assert.Equal(23, paging.LoadedItems.Count);
            Assert.Equal(paging.LoadedItems[0].Id, (await paging.GetLastItem()).Id);
        }

        [Fact]
        public async Task Refresh_replaces_the_pages_and_keeps_them_when_it_fails()
        {
            var fail = false;
            // A null list stands for a failed load, and the flag switches it on partway through
            // the test.
            var paging = new PaginationService<News>((page, size, fromCache) => fail ? Task.FromResult<List<News>>(null) : new NewsService(Aplent).GetNews(page, size));
            // The seed uses Id -1 so that it cannot match any server item, which lets the counts
            // show whether it survives.
            paging.SetInitialData(new List<News> { new News { Id = -1 } });
            await paging.LoadMoreItems();
            // 1 seeded item plus one page of 10 gives 11.
            Assert.Equal(11, paging.LoadedItems.Count);

            Assert.True(await paging.Refresh());
            // A refresh drops the seed and the second page and keeps only the reloaded first page
            // of 10.
            Assert.Equal(10, paging.LoadedItems.Count);

            fail = true;
            // A failed refresh returns false and leaves the previous ten items in place.
            Assert.False(await paging.Refresh());
            Assert.Equal(10, paging.LoadedItems.Count);
        }
    }
}
