// Replacement for the school's REST API: builds a group's evaluation tables (views "Inicial" and
// "Asistencia") from its data and applies the teacher's saves with the recomputed values.
using DRAROLIO.Jack.Mobile;
using Newtonsoft.Json.Linq;

namespace DRAROLIO.Jack.Server
{
    /// <summary>
    /// Table layout shared by both views: column 0 the row number, 1 the student's name, 2 the
    /// absence total (InasistenciasAcumuladas). "Inicial" goes on with the grade columns (each
    /// group's children, with IdRelacion set, before its PromedioParametro), Observaciones and
    /// Promedio, under three header rows (title, sub-title, weight); "Asistencia" goes on with
    /// one column per class from index 3, under one header row. Columnas is a flat list with
    /// empty hijos: the app groups the children itself.
    /// Averages are weighted by the parameters' percentages over the grades present (a group's
    /// average over its graded children, the Promedio over the graded top-level items); the
    /// absence percentage is absences * 100 / asipro_intensidad_horaria, and when that of the
    /// absences without a justification is at or above propen_porcentaje_inasistencia the
    /// enrolment is cancelled (matpla_estado '3').
    /// </summary>
    public static class TablaEvaluacion
    {
        public const string Inicial = "Inicial";
        public const string Asistencia = "Asistencia";

        const string Cancelado = "El estudiante tiene el curso cancelado por inasistencia.";

        /// <summary>
        /// One column of a view: its definition for the app, its header texts, and the key of its
        /// cells in the student's data (parameter or class id, "Observaciones", "Inasistencias").
        /// </summary>
        class Columna
        {
            public ColumnaEvaluacion Definicion;
            public string Titulo;
            public string Subtitulo;
            public string Porcentaje;
            public string Clave;
            public Parametro Parametro;
            public Clase Clase;

            public string TituloFila(int fila)
            {
                return fila == 0 ? Titulo : fila == 1 ? Subtitulo ?? Titulo : Porcentaje ?? "";
            }
        }

        /// <summary>
        /// The view's canonical name, or a 404 for an unknown view.
        /// </summary>
        public static string Vista(string vista)
        {
            if (string.Equals(vista, Inicial, StringComparison.OrdinalIgnoreCase))
                return Inicial;
            if (string.Equals(vista, Asistencia, StringComparison.OrdinalIgnoreCase))
                return Asistencia;
            throw new SolicitudInvalidaException(404, "La vista de evaluación " + vista + " no existe.");
        }

        public static ConfiguracionEvaluacion Tabla(Grupo grupo, string vista, List<EstudianteGrupo> estudiantes, Guid? idSesion, Usuario docente)
        {
            var columnas = Columnas(grupo, vista);
            var filasEncabezado = vista == Inicial ? 3 : 1;
            return new ConfiguracionEvaluacion
            {
                Cerrado = grupo.Cerrado,
                ConEstudiantesNoFormalizados = grupo.ConEstudiantesNoFormalizados,
                RequiereEvaluacion = true,
                VistaActual = new VistaEvaluacion { Codigo = vista == Inicial ? 1 : 2, Nombre = vista },
                NotaMinima = grupo.NotaMinima,
                NotaMaxima = grupo.NotaMaxima,
                NotaMinimaAprobacion = grupo.NotaMinimaAprobacion,
                InasistenciaDetallada = grupo.Informacion.InasistenciaDetallada,
                NumeroDecimalesNota = grupo.NumeroDecimalesNota,
                NumeroDecimalesAcumulados = grupo.NumeroDecimalesAcumulados,
                FormatoNotas = grupo.FormatoNotas,
                FormatoAcumulados = grupo.FormatoAcumulados,
                Usuario = docente.NombreCompleto,
                Encabezado = Enumerable.Range(0, filasEncabezado)
                    .Select(fila => new FilaEncabezado { Celdas = columnas.Select(c => new CeldaEncabezado { Titulo = c.TituloFila(fila), Colspan = 1, Rowspan = 1 }).ToList() })
                    .ToList(),
                Columnas = columnas.Select(c => c.Definicion).ToList(),
                Datos = estudiantes.Select(e => columnas.Select(c => Celda(grupo, e, c)).ToList()).ToList(),
                Estudiantes = estudiantes.Select(e => Informacion(grupo, e)).ToList(),
                Tipo = vista,
                IdSesion = idSesion ?? Guid.NewGuid(),
                plaaca_consecutivoP = grupo.Informacion.plaaca_consecutivoP
            };
        }

        /// <summary>
        /// The student as listed in the group: 0 as the subject grade of a cancelled enrolment,
        /// otherwise the weighted average.
        /// </summary>
        public static InfoEstudiante Resumen(Grupo grupo, EstudianteGrupo estudiante)
        {
            var informacion = Informacion(grupo, estudiante);
            return new InfoEstudiante
            {
                matpla_consecutivoP = informacion.matpla_consecutivoP,
                per_nombre_completo = informacion.per_nombre_completo,
                per_genero = informacion.per_genero,
                UrlFoto = informacion.UrlFoto ?? "",
                matpla_estado = informacion.matpla_estado,
                Nota_asignatura = informacion.matpla_estado == '3' ? 0 : (float?)Promedio(grupo, estudiante)
            };
        }

        /// <summary>
        /// Whether marking the class absent without a justification (valor true) puts the student
        /// at or above the absence limit; justified absences and the class itself are not counted.
        /// </summary>
        public static bool PierdePorInasistencia(Grupo grupo, EstudianteGrupo estudiante, int? idClase, bool valor)
        {
            if (!valor || estudiante.Informacion.matpla_estado == '3')
                return false;
            var otras = grupo.Informacion.InasistenciaDetallada
                ? grupo.Clases.Count(c => c.Id != idClase && SinJustificar(estudiante.Asistencia.GetValueOrDefault(c.Id.ToString())))
                : estudiante.Inasistencias;
            return PorcentajeInasistencia(grupo, otras + 1) >= grupo.propen_porcentaje_inasistencia;
        }

        /// <summary>
        /// Applies rows [row, column, old value, new value, matpla_consecutivoP] and answers
        /// Item1 rows [row, column, value(, editable)] with the changed and recomputed cells and
        /// Item2 rows [row, absence percentage]; rows are the caller's, the student is found by
        /// matpla_consecutivoP.
        /// </summary>
        public static object Guardar(Grupo grupo, string vista, JArray cambios, Usuario docente)
        {
            var columnas = Columnas(grupo, vista);
            var item1 = new List<object[]>();
            var item2 = new List<object[]>();
            foreach (var cambio in cambios.OfType<JArray>())
            {
                if (cambio.Count < 5)
                    throw new SolicitudInvalidaException(400, "Cada cambio debe tener estudiante, columna, valor anterior, valor nuevo y matrícula.");
                var fila = (int)cambio[0];
                var indice = (int)cambio[1];
                var nuevo = cambio[3];
                var estudiante = grupo.Estudiantes.FirstOrDefault(e => e.Informacion.matpla_consecutivoP == (int)cambio[4])
                    ?? throw new SolicitudInvalidaException(404, "El estudiante no pertenece al grupo.");
                if (indice < 0 || indice >= columnas.Count)
                    throw new SolicitudInvalidaException(400, "La columna " + indice + " no existe en la vista " + vista + ".");
                var columna = columnas[indice];
                var antes = columnas.Select(c => Celda(grupo, estudiante, c)).ToList();
                var actual = antes[indice];
                if (!actual.Editable)
                    throw new SolicitudInvalidaException(400, actual.JustificacionEditable ?? "La columna no es modificable.");

                var cambiaInasistencias = false;
                switch (columna.Definicion.Tipo)
                {
                    case "ParametroEvaluacion":
                        estudiante.Notas[columna.Clave] = LeerNota(grupo, nuevo);
                        break;
                    case "Observaciones":
                        var texto = nuevo.Type == JTokenType.Null ? "" : (string)nuevo;
                        if (texto.Length > 500)
                            throw new SolicitudInvalidaException(400, "Las observaciones admiten máximo 500 caracteres.");
                        estudiante.Observaciones = texto;
                        break;
                    case "InasistenciasAcumuladas":
                        var total = nuevo.Type == JTokenType.Null ? 0 : (double)nuevo;
                        if (total < 0 || total != Math.Floor(total))
                            throw new SolicitudInvalidaException(400, "Las inasistencias deben ser un número entero mayor o igual a cero.");
                        estudiante.Inasistencias = (int)total;
                        cambiaInasistencias = true;
                        break;
                    default:
                        var registro = LeerAsistencia(nuevo, columna.Clase.ConJustificacion);
                        if (registro == null)
                            estudiante.Asistencia.Remove(columna.Clave);
                        else
                            estudiante.Asistencia[columna.Clave] = registro;
                        cambiaInasistencias = true;
                        break;
                }
                estudiante.Auditoria[columna.Clave] = new Auditoria { ActualizadoPor = docente.NombreCompleto, FechaActualizacion = DateTime.Now };

                if (cambiaInasistencias)
                {
                    var porcentaje = PorcentajeInasistencia(grupo, Ausencias(grupo, estudiante));
                    if (PorcentajeInasistencia(grupo, Ausencias(grupo, estudiante, true)) >= grupo.propen_porcentaje_inasistencia)
                        estudiante.Informacion.matpla_estado = '3';
                    item2.Add(new object[] { fila, porcentaje });
                }

                // The edited cell, its recomputed cells, and each cell whose editability the save
                // changed (every cell of a student it cancelled).
                item1.Add(new object[] { fila, indice, Valor(grupo, estudiante, columna), Celda(grupo, estudiante, columna).Editable });
                for (var i = 0; i < columnas.Count; i++)
                {
                    var otra = columnas[i].Definicion;
                    var despues = Celda(grupo, estudiante, columnas[i]);
                    if ((otra.Tipo == "PromedioParametro" && otra.Id == columna.Definicion.IdRelacion)
                        || (otra.Tipo == "Promedio" && columna.Definicion.Tipo == "ParametroEvaluacion")
                        || (otra.Tipo == "InasistenciasAcumuladas" && cambiaInasistencias && i != indice)
                        || (i != indice && antes[i].Editable != despues.Editable))
                        item1.Add(new object[] { fila, i, despues.Valor, despues.Editable });
                }
            }
            return new { Item1 = item1, Item2 = item2 };
        }

        static List<Columna> Columnas(Grupo grupo, string vista)
        {
            var columnas = new List<Columna>
            {
                Fija("Indice", "#"),
                Fija("Estudiante", "Estudiante"),
                new Columna
                {
                    Definicion = new ColumnaEvaluacion
                    {
                        Tipo = "InasistenciasAcumuladas",
                        Formato = "0",
                        Editable = vista == Inicial && !grupo.Informacion.InasistenciaDetallada,
                        JustificacionEditable = vista == Inicial && grupo.Informacion.InasistenciaDetallada ? "Las inasistencias se registran por clase en la vista de asistencia." : null
                    },
                    Titulo = "Inasistencias",
                    Clave = "Inasistencias"
                }
            };

            if (vista == Asistencia)
            {
                foreach (var clase in grupo.Clases)
                {
                    columnas.Add(new Columna
                    {
                        Definicion = new ColumnaEvaluacion { Id = clase.Id, Tipo = clase.ConJustificacion ? "AsistenciaJustificacion" : "DetalleInasistencia", Editable = true },
                        Titulo = clase.Titulo,
                        Clave = clase.Id.ToString(),
                        Clase = clase
                    });
                }
                return columnas;
            }

            foreach (var parametro in grupo.Parametros)
            {
                foreach (var hijo in parametro.Hijos)
                    columnas.Add(Nota(grupo, hijo, parametro));
                if (parametro.Hijos.Count == 0)
                {
                    columnas.Add(Nota(grupo, parametro, null));
                    continue;
                }
                columnas.Add(new Columna
                {
                    Definicion = new ColumnaEvaluacion { Id = parametro.Id, Tipo = "PromedioParametro", Formato = grupo.FormatoNotas },
                    Titulo = parametro.Titulo,
                    Subtitulo = "(" + parametro.Porcentaje + "%)",
                    Porcentaje = "(" + parametro.Porcentaje + "%)",
                    Parametro = parametro
                });
            }
            columnas.Add(new Columna { Definicion = new ColumnaEvaluacion { Tipo = "Observaciones", Editable = true }, Titulo = "Observaciones", Clave = "Observaciones" });
            columnas.Add(Fija("Promedio", "Promedio", grupo.FormatoAcumulados));
            return columnas;
        }

        static Columna Fija(string tipo, string titulo, string formato = null)
        {
            return new Columna { Definicion = new ColumnaEvaluacion { Tipo = tipo, Formato = formato }, Titulo = titulo };
        }

        static Columna Nota(Grupo grupo, Parametro parametro, Parametro padre)
        {
            return new Columna
            {
                Definicion = new ColumnaEvaluacion
                {
                    Id = parametro.Id,
                    Tipo = "ParametroEvaluacion",
                    Formato = grupo.FormatoNotas,
                    Editable = true,
                    IdRelacion = padre?.Id,
                    NotaMinima = grupo.NotaMinima,
                    NotaMaxima = grupo.NotaMaxima,
                    NotaMinimaAprobacion = grupo.NotaMinimaAprobacion
                },
                Titulo = padre?.Titulo ?? parametro.Titulo,
                Subtitulo = parametro.Titulo,
                Porcentaje = "(" + parametro.Porcentaje + "%)",
                Clave = parametro.Id.ToString(),
                Parametro = parametro
            };
        }

        /// <summary>
        /// A cell with its value, whether the teacher may change it (JustificacionEditable says why
        /// not) and who changed it last.
        /// </summary>
        static DatoEvaluacion Celda(Grupo grupo, EstudianteGrupo estudiante, Columna columna)
        {
            string motivo = null;
            if (!columna.Definicion.Editable)
                motivo = columna.Definicion.JustificacionEditable;
            else if (grupo.Cerrado)
                motivo = "La evaluación del grupo está cerrada.";
            else if (estudiante.Informacion.matpla_estado == '3')
                motivo = Cancelado;
            else if (columna.Clase?.Bloqueo != null)
                motivo = columna.Clase.Bloqueo;
            else if (columna.Clave != null)
                motivo = estudiante.Bloqueos.GetValueOrDefault(columna.Clave);

            var dato = new DatoEvaluacion
            {
                Valor = Valor(grupo, estudiante, columna),
                Editable = columna.Definicion.Editable && motivo == null,
                JustificacionEditable = motivo
            };
            if (columna.Clave != null && estudiante.Auditoria.TryGetValue(columna.Clave, out var auditoria))
            {
                dato.ActualizadoPor = auditoria.ActualizadoPor;
                dato.FechaActualizacion = auditoria.FechaActualizacion;
            }
            return dato;
        }

        /// <summary>
        /// Grades and averages are doubles, counts integers, attendance a bool (absent) for
        /// DetalleInasistencia and "absent|justification" for AsistenciaJustificacion.
        /// </summary>
        static object Valor(Grupo grupo, EstudianteGrupo estudiante, Columna columna)
        {
            switch (columna.Definicion.Tipo)
            {
                case "Indice":
                    return grupo.Estudiantes.IndexOf(estudiante) + 1;
                case "Estudiante":
                    return estudiante.Informacion.per_nombre_completo;
                case "InasistenciasAcumuladas":
                    return Ausencias(grupo, estudiante);
                case "ParametroEvaluacion":
                case "PromedioParametro":
                    return NotaParametro(estudiante, columna.Parametro);
                case "Observaciones":
                    return estudiante.Observaciones;
                case "Promedio":
                    return Promedio(grupo, estudiante);
                case "DetalleInasistencia":
                    var registro = estudiante.Asistencia.GetValueOrDefault(columna.Clave);
                    return registro == null ? null : Ausente(registro);
                default:
                    return estudiante.Asistencia.GetValueOrDefault(columna.Clave);
            }
        }

        static InformacionEstudiante Informacion(Grupo grupo, EstudianteGrupo estudiante)
        {
            var informacion = estudiante.Informacion;
            informacion.matpla_porcentaje_inasistencia = PorcentajeInasistencia(grupo, Ausencias(grupo, estudiante));
            informacion.asipro_intensidad_horaria = grupo.asipro_intensidad_horaria;
            informacion.propen_porcentaje_inasistencia = grupo.propen_porcentaje_inasistencia;
            informacion.propen_consecutivoP = grupo.propen_consecutivoP;
            return informacion;
        }

        static double? NotaParametro(EstudianteGrupo estudiante, Parametro parametro)
        {
            if (parametro.Hijos.Count == 0)
                return estudiante.Notas.GetValueOrDefault(parametro.Id.ToString());
            return Ponderado(parametro.Hijos.Select(h => (NotaParametro(estudiante, h), h.Porcentaje)));
        }

        static double? Promedio(Grupo grupo, EstudianteGrupo estudiante)
        {
            return Ponderado(grupo.Parametros.Select(p => (NotaParametro(estudiante, p), p.Porcentaje)));
        }

        static double? Ponderado(IEnumerable<(double? Nota, float Peso)> notas)
        {
            var presentes = notas.Where(n => n.Nota.HasValue).ToList();
            var peso = presentes.Sum(n => n.Peso);
            return peso > 0 ? Math.Round(presentes.Sum(n => n.Nota.Value * n.Peso) / peso, 2) : null;
        }

        /// <summary>
        /// The absences, or only those without a justification, which count toward the limit.
        /// </summary>
        static int Ausencias(Grupo grupo, EstudianteGrupo estudiante, bool sinJustificar = false)
        {
            var registros = grupo.Clases.Select(c => estudiante.Asistencia.GetValueOrDefault(c.Id.ToString()));
            return grupo.Informacion.InasistenciaDetallada
                ? registros.Count(r => sinJustificar ? SinJustificar(r) : Ausente(r))
                : estudiante.Inasistencias;
        }

        static bool Ausente(string registro)
        {
            return registro != null && registro.StartsWith("true", StringComparison.OrdinalIgnoreCase);
        }

        static bool SinJustificar(string registro)
        {
            return Ausente(registro) && string.IsNullOrWhiteSpace(registro.Split('|', 2).ElementAtOrDefault(1));
        }

        static float PorcentajeInasistencia(Grupo grupo, int ausencias)
        {
            return (float)Math.Round(ausencias * 100.0 / grupo.asipro_intensidad_horaria, 2);
        }

        static double? LeerNota(Grupo grupo, JToken valor)
        {
            if (valor.Type == JTokenType.Null)
                return null;
            if (valor.Type != JTokenType.Float && valor.Type != JTokenType.Integer)
                throw new SolicitudInvalidaException(400, "La nota debe ser un número.");
            var nota = (double)valor;
            if (nota < grupo.NotaMinima || nota > grupo.NotaMaxima)
                throw new SolicitudInvalidaException(400, $"La nota debe estar entre {grupo.NotaMinima:0.0} y {grupo.NotaMaxima:0.0}.");
            if (Math.Round(nota, grupo.NumeroDecimalesNota) != nota)
                throw new SolicitudInvalidaException(400, "La nota admite máximo " + grupo.NumeroDecimalesNota + " decimal(es).");
            return nota;
        }

        /// <summary>
        /// Reads "true|text", "false|" or a bool into the stored "absent|justification" form; the
        /// justification is kept only for an absence in a class that takes one. Null clears it.
        /// </summary>
        static string LeerAsistencia(JToken valor, bool conJustificacion)
        {
            if (valor.Type == JTokenType.Null)
                return null;
            var texto = valor.Type == JTokenType.Boolean ? ((bool)valor ? "true|" : "false|") : (string)valor;
            var partes = texto.Split('|', 2);
            if (!bool.TryParse(partes[0], out var ausente))
                throw new SolicitudInvalidaException(400, "El valor de asistencia no es válido.");
            var justificacion = conJustificacion && ausente && partes.Length > 1 ? partes[1].Trim() : "";
            if (justificacion.Length > 500)
                throw new SolicitudInvalidaException(400, "La justificación admite máximo 500 caracteres.");
            return ausente ? "true|" + justificacion : "false|";
        }
    }
}
