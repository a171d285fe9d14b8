using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace DRAROLIO.Jack.Mobile
{
    /// <summary>
    /// Programme as returned by the programmes API, with its study plan by period and the ids of
    /// the campuses that offer it. The lists are stored in the SQLite cache as JSON columns.
    /// </summary>
    public class Programa
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string PerfilEgresado { get; set; }

        [Ignore]
        public List<PeriodoPlanEstudio> PlanEstudio { get; set; }

        [Ignore]
        public List<int> Sedes { get; set; }

        [JsonIgnore]
        public string PlanEstudioJson
        {
            get { return JsonConvert.SerializeObject(PlanEstudio); }
            set { PlanEstudio = JsonConvert.DeserializeObject<List<PeriodoPlanEstudio>>(value ?? "null"); }
        }

        [JsonIgnore]
        public string SedesJson
        {
            get { return JsonConvert.SerializeObject(Sedes); }
            set { Sedes = JsonConvert.DeserializeObject<List<int>>(value ?? "null"); }
        }
    }

    public class PeriodoPlanEstudio
    {
        public string Descripcion { get; set; }
        public List<MateriaPlanEstudio> Items { get; set; }
    }

    public class MateriaPlanEstudio
    {
        public string Descripcion { get; set; }
    }
}
