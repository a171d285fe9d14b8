using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRAROLIO.Jack.Mobile
{
    public class DatabaseManager
    {
        private const string DB_FILE = "dbq10.db3";

        private SQLiteAsyncConnection Connection { get; set; }

        public DatabaseManager()
        {
            var personalFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The database file sits in the app's personal folder, which is private to the app.
            // Without FullMutex sqlite-net locks the connection for each call, so the transactions of
            // two refreshes at once do not interleave.
            Connection = new SQLiteAsyncConnection(System.IO.Path.Combine(personalFolderPath, DB_FILE), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
            // The tables exist before the constructor returns, so every other method can assume
            // them.
            InitDatabase();
        }

        public void InitDatabase()
        {
            // Each create call is blocked on with Wait() because a constructor cannot await.
            // CreateTableAsync also adds missing columns to an existing table, so a changed model
            // keeps its stored rows.
            Connection.CreateTableAsync<PersonalizacionAplicacion>().Wait();
            Connection.CreateTableAsync<SeccionMenu>().Wait();            
            Connection.CreateTableAsync<Sede>().Wait();
            Connection.CreateTableAsync<Programa>().Wait();
            Connection.CreateTableAsync<News>().Wait();
        }

        #region Personalizacion de la aplicación
        /// <summary>
        /// Funcion para obtener la informacion parametrizada de la App
        /// </summary>
        public async Task<PersonalizacionAplicacion> GetInfoPersonalizada()
        {
            // Only the first row is read; clearing with DeleteInfoPersonalizada before
            // InsertInfoPersonalizada keeps a single row.
            var info = await Connection.Table<PersonalizacionAplicacion>().FirstOrDefaultAsync();
            if(info != null)
            {
                // The menu sections live in their own table and are attached on every read, so
                // they are only present when a row exists.
                info.Secciones = await GetSeccionesMenu();
            }
            return info;
        }

        /// <summary>
        /// Funcion para almacenar como se mostrara la App
        /// </summary>
        public async Task InsertInfoPersonalizada(PersonalizacionAplicacion info)
        {
            await Connection.InsertAsync(info);
        }

        /// <summary>
        /// Funcion para eliminar como se mostrara la App
        /// </summary>
        public async Task DeleteInfoPersonalizada()
        {
            await Connection.ExecuteAsync("delete from PersonalizacionAplicacion");
        }

        /// <summary>
        /// Funcion para obtener los menus de la aplicacion
        /// </summary>
        public async Task<List<SeccionMenu>> GetSeccionesMenu()
        {
            return await Connection.Table<SeccionMenu>().OrderBy(n => n.Codigo).ToListAsync();
        }

        /// <summary>
        /// Funcion para guardar los menus de la aplicacion
        /// </summary>
        public async Task InsertSeccionesMenu(List<SeccionMenu> secciones)
        {
            await Connection.InsertAllAsync(secciones);
        }

        /// <summary>
        /// Funcion para borrar los menus de la aplicacion
        /// </summary>
        public async Task DeleteSeccionesMenu()
        {
            await Connection.ExecuteAsync("delete from SeccionMenu");
        }

        /// <summary>
        /// Funcion para contar los menus de la aplicacion
        /// </summary>
        public async Task<int> CountSecciones()
        {
            return await Connection.Table<SeccionMenu>().CountAsync();
        }
        #endregion

        #region De contenido

        public async Task<List<News>> GetNews()
        {
            return await Connection.Table<News>().OrderByDescending(n => n.Date).ToListAsync();
        }

        public async Task<List<News>> GetNews(int pageNumber, int pageSize)
        {
            // pageNumber is 1-based: page 3 of size 10 skips 20 rows and takes rows 21 to 30. A
            // pageNumber of 0 or less gives a negative skip.
            return await Connection.Table<News>().OrderByDescending(n => n.Date).Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToListAsync();
        }

        public async Task<News> GetLastNewsItem()
        {
            // Page 1 of size 1 under the date-descending order is the newest item, or null when
            // the table is empty.
            var items = await GetNews(1, 1);
            return items.SingleOrDefault();
        }

        public async Task InsertOrUpdateNews(News item)
        {
            // An existence check picks update or insert, since UpdateAsync on a row with no match
            // changes nothing. The count and the write are two separate calls, so two callers
            // saving the same Id at once can both reach the insert.
            if ((await Connection.Table<News>().Where(n => n.Id == item.Id).CountAsync()) > 0)
            {
                await Connection.UpdateAsync(item);
            }
            else
            {
                await Connection.InsertAsync(item);
            }

        }

        public async Task InsertOrUpdateNews(List<News> news)
        {
            // Items are saved one at a time and not inside a transaction, so a failure partway
            // keeps the items already written.
            foreach (News item in news)
                await InsertOrUpdateNews(item);
        }

        public async Task DeleteAllNews()
        {
            await Connection.ExecuteAsync("delete from News");
        }



        public async Task<List<Sede>> GetSedes(int[] ids = null)
        {
            // A null ids returns every row, but an empty array returns no rows.
            if (ids == null)
                return await Connection.Table<Sede>().ToListAsync();
            else
                return await Connection.Table<Sede>().Where(i => Enumerable.Contains(ids, i.Id)).ToListAsync();
        }

        public async Task<Sede> GetSede(int codigo)
        {
            // FindAsync looks up by primary key and gives null when no row matches.
            return await Connection.FindAsync<Sede>(codigo);
        }

        public async Task DeleteAllSedes()
        {
            await Connection.ExecuteAsync("delete from Sede");
        }

        public async Task InsertSedes(List<Sede> sedes)
        {
            // InsertAllAsync fails on a key that already exists, so the table is usually cleared
            // first with DeleteAllSedes.
            await Connection.InsertAllAsync(sedes);
        }

        public async Task InsertOrUpdateSede(Sede item)
        {
            if ((await Connection.Table<Sede>().Where(n => n.Id == item.Id).CountAsync()) > 0)
            {
                await Connection.UpdateAsync(item);
            }
            else
            {
                await Connection.InsertAsync(item);
            }

        }


        public async Task<List<Programa>> GetProgramas(int[] ids = null)
        {
            if (ids == null)
                return await Connection.Table<Programa>().ToListAsync();
            else
                return await Connection.Table<Programa>().Where(i => Enumerable.Contains(ids, i.Id)).ToListAsync();
        }

        public async Task<Programa> GetPrograma(int codigo)
        {
            return await Connection.FindAsync<Programa>(codigo);
        }

        public async Task DeleteAllProgramas()
        {
            await Connection.ExecuteAsync("delete from Programa");
        }

        public async Task InsertProgramas(List<Programa> programas)
        {
            // Two refreshes at once (a campus asks for its programmes with the cached and the
            // fresh campus) may both clear the table before either inserts, so a row already
            // there is replaced.
            await Connection.InsertAllAsync(programas, "OR REPLACE");
        }

        public async Task InsertOrUpdatePrograma(Programa item)
        {
            if ((await Connection.Table<Programa>().Where(n => n.Id == item.Id).CountAsync()) > 0)
            {
                await Connection.UpdateAsync(item);
            }
            else
            {
                await Connection.InsertAsync(item);
            }

        }
        #endregion
    }
}
