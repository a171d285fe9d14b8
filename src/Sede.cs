using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// Campus as returned by the campuses API. Its lists are stored in the SQLite cache as JSON
    /// columns, since sqlite-net maps no list.
    /// </summary>
    public class Sede
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Nombre { get; set; }
        public string Ubicacion { get; set; }
        public string Telefono { get; set; }
        public string Email { get; set; }
        public string PaginaWeb { get; set; }
        public string Latitud { get; set; }
        public string Longitud { get; set; }

        [Ignore]
        public List<string> Imagenes { get; set; }

        [Ignore]
        public List<int> Programas { get; set; }

        [JsonIgnore]
        public string ImagenesJson
        {
            get { return JsonConvert.SerializeObject(Imagenes); }
            set { Imagenes = JsonConvert.DeserializeObject<List<string>>(value ?? "null"); }
        }

        [JsonIgnore]
        public string ProgramasJson
        {
            get { return JsonConvert.SerializeObject(Programas); }
            set { Programas = JsonConvert.DeserializeObject<List<int>>(value ?? "null"); }
        }
    }
}
