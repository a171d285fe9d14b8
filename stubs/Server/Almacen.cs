// Replacement for the school's REST API: the institution's data loaded from data.json, with the
// tokens, push clients and uploaded images kept in memory.
using System.Collections.Concurrent;
using DRAROLIO.Jack.Mobile;
using Newtonsoft.Json;

namespace DRAROLIO.Jack.Server
{
    /// <summary>
    /// In-memory state of one server: the data file's contents (changed by the save routes, never
    /// written back), the issued tokens, the registered push ids and the served images.
    /// </summary>
    public class Almacen
    {
        readonly ConcurrentDictionary<string, Usuario> tokens = new ConcurrentDictionary<string, Usuario>();

        public DatosInstitucion Datos { get; private set; }

        /// <summary>
        /// The server's own address without a trailing slash, e.g. "http://127.0.0.1:5080".
        /// </summary>
        public string UrlBase { get; private set; }

        public HashSet<string> Clientes { get; } = new HashSet<string>();

        /// <summary>
        /// Image name to its bytes and content type, served at /imagenes/{name}.
        /// </summary>
        public ConcurrentDictionary<string, (byte[] Bytes, string Tipo)> Imagenes { get; } = new ConcurrentDictionary<string, (byte[], string)>();

        /// <summary>
        /// Reads the data file; addresses written "~/..." in it become addresses of this server.
        /// </summary>
        public static Almacen Cargar(string archivo, string url)
        {
            var urlBase = url.TrimEnd('/');
            var texto = File.ReadAllText(archivo).Replace("\"~/", "\"" + urlBase + "/");
            var almacen = new Almacen { Datos = JsonConvert.DeserializeObject<DatosInstitucion>(texto), UrlBase = urlBase };
            foreach (var imagen in almacen.Datos.Imagenes)
                almacen.Imagenes[imagen.Key] = (Convert.FromBase64String(imagen.Value), "image/png");
            return almacen;
        }

        public string EmitirToken(Usuario usuario)
        {
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = usuario;
            return token;
        }

        public Usuario UsuarioDelToken(string token)
        {
            return token != null && tokens.TryGetValue(token, out var usuario) ? usuario : null;
        }
    }

    /// <summary>
    /// Root of data.json: one institution with its app id.
    /// </summary>
    public class DatosInstitucion
    {
        public string AplentId { get; set; }
        public PersonalizacionAplicacion Personalizacion { get; set; }
        public string TerminosUrl { get; set; }
        public string TerminosHtml { get; set; }
        public List<Programa> Programas { get; set; }
        public List<Sede> Sedes { get; set; }
        public List<News> Noticias { get; set; }
        public string MomentosOverlayUrl { get; set; }
        public string MomentosHashtag { get; set; }
        public List<Momento> Momentos { get; set; }

        /// <summary>
        /// Image name to base64 PNG bytes.
        /// </summary>
        public Dictionary<string, string> Imagenes { get; set; }

        public EscalaResultados Escala { get; set; }
        public List<Usuario> Usuarios { get; set; }
        public List<Grupo> Grupos { get; set; }
    }

    /// <summary>
    /// Pass marks and decimals of the students' results: numeric grades (0-5) and competency
    /// percentages; a value at or above the "Alto" mark is "Aprobado-Alto", at or above the pass
    /// mark "Aprobado-Bajo", below it "Reprobado".
    /// </summary>
    public class EscalaResultados
    {
        public float NotaAprobacion { get; set; }
        public float NotaAlta { get; set; }
        public float PorcentajeAprobacion { get; set; }
        public float PorcentajeAlto { get; set; }
        public int DecimalesNota { get; set; }
        public int DecimalesPromedioNotas { get; set; }
        public int DecimalesPromedioPromedios { get; set; }
    }

    /// <summary>
    /// A user of the token route; Roles "1" student, "2" teacher (comma-separated). A student
    /// has Programas and Estado; a teacher's groups name the user in Grupo.Docente.
    /// </summary>
    public class Usuario
    {
        public string Login { get; set; }
        public string Clave { get; set; }
        public string NombreCompleto { get; set; }
        public string Roles { get; set; }
        public EstadoEstudiante Estado { get; set; }
        public List<ProgramaEstudiante> Programas { get; set; }

        public bool TieneRol(string rol)
        {
            return (Roles ?? "").Split(',').Contains(rol);
        }
    }

    /// <summary>
    /// A student's programme with its terms and results: Notas for numeric programmes (type '2'),
    /// Modulos for competency ones (type '4'); each result names its term by per_nombre.
    /// </summary>
    public class ProgramaEstudiante
    {
        /// <summary>
        /// Qualified, since Program.cs's top-level Program would hide the client's Program.
        /// </summary>
        public Mobile.Program Programa { get; set; }
        public List<Periodo> Periodos { get; set; }
        public List<NotaAsignatura> Notas { get; set; }
        public List<Modulo> Modulos { get; set; }
    }

    /// <summary>
    /// A teacher's group (plan académico): the listing data, the grading scale, the evaluation
    /// parameters, the classes (horarios) and the enrolled students.
    /// </summary>
    public class Grupo
    {
        public GrupoTrabajo Informacion { get; set; }
        public string Docente { get; set; }
        public int sedjor_consecutivoP { get; set; }
        public string asi_codigoP { get; set; }
        public bool ConEstudiantesNoFormalizados { get; set; }
        public bool Cerrado { get; set; }
        public int asipro_intensidad_horaria { get; set; }
        public float propen_porcentaje_inasistencia { get; set; }
        public int propen_consecutivoP { get; set; }
        public float NotaMinima { get; set; }
        public float NotaMaxima { get; set; }
        public float NotaMinimaAprobacion { get; set; }
        public int NumeroDecimalesNota { get; set; }
        public int NumeroDecimalesAcumulados { get; set; }
        public string FormatoNotas { get; set; }
        public string FormatoAcumulados { get; set; }
        public List<Parametro> Parametros { get; set; }
        public List<Clase> Clases { get; set; }
        public List<EstudianteGrupo> Estudiantes { get; set; }
        public List<EstudianteNoFormalizado> NoFormalizados { get; set; }
    }

    /// <summary>
    /// An evaluation parameter with its weight in percent; one with Hijos is a group whose grade
    /// is the weighted average of its children.
    /// </summary>
    public class Parametro
    {
        public int Id { get; set; }
        public string Titulo { get; set; }
        public float Porcentaje { get; set; }
        public List<Parametro> Hijos { get; set; } = new List<Parametro>();
    }

    /// <summary>
    /// A class session (horario). ConJustificacion gives an AsistenciaJustificacion column,
    /// otherwise a DetalleInasistencia one; Bloqueo, when set, locks its attendance with that
    /// reason.
    /// </summary>
    public class Clase
    {
        public int Id { get; set; }
        public string Titulo { get; set; }
        public bool ConJustificacion { get; set; }
        public string Bloqueo { get; set; }
    }

    /// <summary>
    /// A student of a group. Notas, Bloqueos and Auditoria are keyed by column key (parameter or
    /// class id, "Observaciones", "Inasistencias"); Asistencia by class id, with values
    /// "absent|justification" (e.g. "true|Cita médica"); Inasistencias is the absence count of
    /// groups without detailed attendance.
    /// </summary>
    public class EstudianteGrupo
    {
        public InformacionEstudiante Informacion { get; set; }
        public Dictionary<string, double?> Notas { get; set; } = new Dictionary<string, double?>();
        public string Observaciones { get; set; }
        public int Inasistencias { get; set; }
        public Dictionary<string, string> Asistencia { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Bloqueos { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, Auditoria> Auditoria { get; set; } = new Dictionary<string, Auditoria>();
    }

    public class Auditoria
    {
        public string ActualizadoPor { get; set; }
        public DateTime FechaActualizacion { get; set; }
    }
}
