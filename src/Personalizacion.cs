/*
 * Fetches the app's customization settings with a single GET through a RestRequestHandler created
 * from the aplentId, and returns the reply's Data. Also defines the shapes that reply maps into: a
 * header image, a contact email, a title colour and a list of menu sections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using SQLite;

namespace DRAROLIO.Jack.Mobile
{
    public class PersonalizacionAplicacion
    {
        public string ImagenEncabezado { get; set; }
        public string EmailContacto { get; set; }
        public string ColorTitulo { get; set; }

        /// <summary>
        /// sqlite-net skips members marked Ignore when mapping a table, so storing this object
        /// keeps only the three strings and drops the sections.
        /// </summary>
        [Ignore]
        public List<SeccionMenu> Secciones { get; set; }
    }

    public class SeccionMenu
    {
        public string Codigo { get; set; }
        public string TituloOriginal { get; set; }
        public string Titulo { get; set; }
        public string Descripcion { get; set; }
        public string Icono { get; set; }
    }

    public class PersonalizacionService
    {
        private readonly RestRequestHandler restHandler;

        public PersonalizacionService(string aplentId)
        {
            restHandler = new RestRequestHandler(aplentId);
        }

        public async Task<PersonalizacionAplicacion> GetPersonalizaciones() 
        {
            var request = new RestRequest("/api/moviles/personalizacion", Method.GET);

            var response = await restHandler.Execute<PersonalizacionAplicacion>(request);

            return response.Data;
        }
    }
}
