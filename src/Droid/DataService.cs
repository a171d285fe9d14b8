using DRAROLIO.Jack.Mobile.Droid.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRAROLIO.Jack.Mobile.Droid
{
    /// <summary>
    /// Reads go to the local cache first and return at once; the web service is then queried and
    /// the fresh data is handed to the OnUpdated callback.
    /// </summary>
    public class DataService
    {
        ProgramasService programasService;
        SedesService sedesService;
        NewsService newsService;
        DatabaseManager dbManager;
        PersonalizacionService personalizacionService;


        public DataService(string aplentId)
        {
            programasService = new ProgramasService(aplentId);
            sedesService = new SedesService(aplentId);
            newsService = new NewsService(aplentId);
            personalizacionService = new PersonalizacionService(aplentId);
            dbManager = new DatabaseManager();
        }

        /// <summary>
        /// With cached rows the cached list is returned and the refresh runs in the background;
        /// with none the call waits for the web service. A null ids means every programme.
        /// </summary>
        public async Task<List<Programa>> GetProgramas(int[] ids, Action<List<Programa>> OnUpdated)
        {
            List<Programa> programas = await dbManager.GetProgramas(ids);

            //hay registros en memoria
            if (programas != null && programas.Count > 0)
            {
                //solicitar en el internet y actualizar la cache
                programasService.GetProgramas()
               .ContinueWith(async t =>
               {
                   // OnUpdated runs on a thread-pool thread, so callers that touch views must
                   // marshal to the UI thread themselves.
                   if (t.Exception == null)
                   {
                       // The whole list is fetched and cached before filtering, so the cache
                       // always holds every programme, not just the requested ids.
                       programas = t.Result;

                       //borrar los programas de la base de datos
                       await dbManager.DeleteAllProgramas();

                       //guardar los programas en la base de datos
                       await dbManager.InsertProgramas(programas);

                       //filtrar
                       if (ids != null)
                           programas = programas.Where(s => ids.Contains(s.Id)).ToList();

                       OnUpdated(programas);
                   }
                   else
                   {
                       // Rethrowing inside the continuation faults only the discarded inner task,
                       // so a failed background refresh never reaches the caller.
                       throw t.Exception;
                   }
               });

                // This is still the cached list, since the continuation runs after this return.
                return programas;
            }

            //no hay registros en memoria... consultar internet
            programas = await programasService.GetProgramas();

            //borrar los programas de la base de datos
            await dbManager.DeleteAllProgramas();

            //guardar los programas en la base de datos
            await dbManager.InsertProgramas(programas);

            //filtrar
            if (ids != null)
                programas = programas.Where(s => ids.Contains(s.Id)).ToList();

            return programas;
        }

        /// <summary>
        /// Only the one programme is replaced in the cache, so other cached programmes are left as
        /// they were.
        /// </summary>
        public async Task<Programa> GetPrograma(int codigo, Action<Programa> OnUpdated)
        {
            Programa programa = await dbManager.GetPrograma(codigo);

            //hay registros en memoria
            if (programa != null)
            {
                //solicitar en el internet y actualizar la cache
                programasService.GetPrograma(codigo)
               .ContinueWith(async t =>
               {
                   if (t.Exception == null)
                   {
                       programa = t.Result;

                       await dbManager.InsertOrUpdatePrograma(programa);

                       OnUpdated(programa);
                   }
                   else
                   {
                       throw t.Exception;
                   }
               });

                return programa;
            }

            //no hay registros en memoria... consultar internet
            programa = await programasService.GetPrograma(codigo);

            //guardar los programas en la base de datos
            await dbManager.InsertOrUpdatePrograma(programa);

            return programa;
        }

        /// <summary>
        /// Same cache-then-refresh pattern as GetProgramas, applied to campuses.
        /// </summary>
        public async Task<List<Sede>> GetSedes(int[] ids, Action<List<Sede>> OnUpdated)
        {
            List<Sede> sedes = await dbManager.GetSedes(ids);
            //hay registros en memoria
            if (sedes != null && sedes.Count > 0)
            {
                //solicitar en el internet y actualizar la cache
                sedesService.GetSedes()
               .ContinueWith(async t =>
               {
                   if (t.Exception == null)
                   {
                       sedes = t.Result;

                       //borrar las sedes de la base de datos
                       await dbManager.DeleteAllSedes();

                       //guardar las sedes en la base de datos
                       await dbManager.InsertSedes(sedes);

                       //filtrar
                       if (ids != null)
                           sedes = sedes.Where(s => ids.Contains(s.Id)).ToList();

                       OnUpdated(sedes);
                   }
                   else
                   {
                       throw t.Exception;
                   }
               });

                return sedes;
            }

            //no hay registros en memoria... consultar internet
            sedes = await sedesService.GetSedes();

            //borrar las sedes de la base de datos
            await dbManager.DeleteAllSedes();

            //guardar las sedes en la base de datos
            await dbManager.InsertSedes(sedes);

            //filtrar
            if (ids != null)
                sedes = sedes.Where(s => ids.Contains(s.Id)).ToList();

            return sedes;
        }

        public async Task<Sede> GetSede(int codigo, Action<Sede> OnUpdated)
        {
            Sede item = await dbManager.GetSede(codigo);

            //hay registros en memoria
            if (item != null)
            {
                //solicitar en el internet y actualizar la cache
                sedesService.GetSede(codigo)
               .ContinueWith(async t =>
               {
                   if (t.Exception == null)
                   {
                       item = t.Result;

                       await dbManager.InsertOrUpdateSede(item);

                       OnUpdated(item);
                   }
                   else
                   {
                       throw t.Exception;
                   }
               });

                return item;
            }

            //no hay registros en memoria... consultar internet
            item = await sedesService.GetSede(codigo);

            //guardar la sede en la base de datos
            await dbManager.InsertOrUpdateSede(item);

            return item;
        }

        /// <summary>
        /// Unlike the other reads, the web service is always queried, even when the cache holds
        /// nothing; the cached item, possibly null, is returned at once.
        /// </summary>
        public async Task<News> GetLastNewsItem(Action<News> OnUpdated)
        {
            News item = await dbManager.GetLastNewsItem();

            //solicitar en el internet y actualizar la cache
            newsService.GetNews(1, 1)
           .ContinueWith(async t =>
           {
               if (t.Exception == null)
               {
                   // With an empty page this is null, and that null is passed to the cache and to
                   // OnUpdated.
                   item = t.Result.SingleOrDefault();

                   await dbManager.InsertOrUpdateNews(item);

                   OnUpdated(item);
               }
               else
               {
                   throw t.Exception;
               }
           });

            return item;
        }

        /// <summary>
        /// Only page 1 is ever read from or written to the cache; later pages always come from the
        /// web service and are not stored.
        /// </summary>
        public async Task<List<News>> GetNews(int pageNumber, int pageSize, bool fromCache, Action<List<News>> OnUpdated)
        {
            List<News> news = null;

            if (pageNumber == 1 && fromCache)
                news = await dbManager.GetNews(pageNumber, pageSize);

            //hay registros en memoria
            if (news != null && news.Count > 0)
            {
                //solicitar en el internet y actualizar la cache
                newsService.GetNews(pageNumber, pageSize)
               .ContinueWith(async t =>
               {
                   if (t.Exception == null)
                   {
                       news = t.Result;

                       // Page 1 replaces the whole news cache, so the cache holds at most one
                       // page.
                       if (pageNumber == 1)
                       {
                           //borrar las news de la base de datos
                           await dbManager.DeleteAllNews();

                           //guardar las news en la base de datos
                           await dbManager.InsertOrUpdateNews(news);
                       }

                       OnUpdated(news);
                   }
                   else
                   {
                       throw t.Exception;
                   }
               });

                return news;
            }
            //no hay registros en memoria... consultar internet
            news = await newsService.GetNews(pageNumber, pageSize);

            if (pageNumber == 1)
            {
                //borrar las news de la base de datos
                await dbManager.DeleteAllNews();
                //guardar las news en la base de datos
                await dbManager.InsertOrUpdateNews(news);
            }

            return news;
        }

        /// <summary>
        /// A download failure of any kind falls back to the cached customisation, which may be null
        /// when nothing was ever stored.
        /// </summary>
        public async Task<PersonalizacionAplicacion> GetPersonalizacion()
        {
            PersonalizacionAplicacion info = null;

            bool downloaded = true;

            try
            {
                info = await personalizacionService.GetPersonalizaciones();
            }
            catch
            {
                downloaded = false;
            }

            // Deletion comes before insertion so that old menu sections do not mix with the new
            // ones.
            if (downloaded)
            {
                //eliminar
                await dbManager.DeleteInfoPersonalizada();
                await dbManager.DeleteSeccionesMenu();

                //insertar
                await dbManager.InsertInfoPersonalizada(info);
                await dbManager.InsertSeccionesMenu(info.Secciones);
            }
            else
            {
                info = await dbManager.GetInfoPersonalizada();
            }
            return info;
        }

        public async Task<int> CountSecciones()
        {
            return await dbManager.CountSecciones();
        }

    }
}
