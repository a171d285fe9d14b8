/*
 * Runs the core's REST service clients against the in-process server from ServerFixture, which the
 * "server" collection shares with every test here. The clients keep their address and sign-in
 * token in static RestRequestHandler fields, so a test that changes ApiUrl restores it, and a test
 * that needs a user signs in first. Signing in as someone else replaces the token for every client
 * after it. Assertions rely on the server's seeded data: named accounts, group 501, 23 news items
 * and at least 20 moments. Since other tests add moments and change grades, checks are phrased to
 * hold whatever ran before.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRAROLIO.Jack.Mobile;
using DRAROLIO.Jack.Mobile.Droid.WebServices;
using Jack.Mobile.Shared;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// The core's REST clients against the server replacement.
    /// </summary>
    [Collection("server")]
    public class ServicesTests
    {
        /// <summary>
        /// Passed both to each client's constructor and as the third argument of Authenticate;
        /// A_wrong_app_id_is_refused shows that any other value gets an error.
        /// </summary>
        const string Aplent = ServerFixture.Aplent;

        /// <summary>
        /// Kept only for its Url, which restores ApiUrl and is the expected prefix of the terms
        /// link.
        /// </summary>
        readonly ServerFixture server;

        public ServicesTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A failed sign-in returns Success false rather than throwing, and leaves AuthToken unset.
        /// A successful one stores access_token in RestRequestHandler.AuthToken, so later calls in
        /// the same test run as that user.
        /// </summary>
        static Task<AuthenticationResult> SignIn(string user, string password = "jack123")
        {
            return new AuthenticationService(Aplent).Authenticate(user, password, Aplent);
        }

        [Fact]
        public async Task Personalizacion_gives_the_five_menu_sections()
        {
            var info = await new PersonalizacionService(Aplent).GetPersonalizaciones();

            // The codes are compared in order, so the server must also return the sections sorted.
            Assert.Equal(new[] { "01", "02", "03", "04", "05" }, info.Secciones.Select(s => s.Codigo));
            Assert.False(string.IsNullOrEmpty(info.EmailContacto));
        }

        [Fact]
        public async Task Programas_and_sedes_are_listed_and_read_one_by_one()
        {
            var programas = await new ProgramasService(Aplent).GetProgramas();
            // The list and the single read are checked against each other: the programa read by
            // the first listed Id must carry the same Nombre.
            var programa = await new ProgramasService(Aplent).GetPrograma(programas[0].Id);
            var sedes = await new SedesService(Aplent).GetSedes();
            // Reads the programa's first sede, which must appear in the sede list and point back
            // to the programa.
            var sede = await new SedesService(Aplent).GetSede(programa.Sedes[0]);

            Assert.Equal(programas[0].Nombre, programa.Nombre);
            Assert.NotEmpty(programa.PlanEstudio[0].Items);
            Assert.Contains(sede.Id, sedes.Select(s => s.Id));
            Assert.Contains(programa.Id, sede.Programas);
        }

        [Fact]
        public async Task An_error_answer_throws_the_servers_message_for_one_object_or_a_list()
        {
            // No programa has Id 999, so the server answers with an error. The thrown message must
            // be the server's own text, not the connection message checked below.
            var ex = await Assert.ThrowsAsync<Exception>(() => new ProgramasService(Aplent).GetPrograma(999));
            // The list endpoint needs a teacher's token, so one signs in before the second call.
            await SignIn("marta.quintero");
            var lista = await Assert.ThrowsAsync<Exception>(() => new EvaluacionesService(Aplent).GetEstudiantesNoFormalizados(999));

            Assert.DoesNotContain("conexión a internet", ex.Message);
            Assert.False(string.IsNullOrEmpty(ex.Message));
            Assert.Equal("El grupo no existe o no está asignado al docente.", lista.Message);
        }

        [Fact]
        public async Task An_unreachable_server_throws_the_connection_message()
        {
            // Moves the static address away from the fixture. The finally puts it back, since
            // every later test in the collection uses the same field.
            RestRequestHandler.ApiUrl = "http://127.0.0.1:9";
            try
            {
                var ex = await Assert.ThrowsAsync<Exception>(() => new SedesService(Aplent).GetSedes());
                Assert.Contains("conexión a internet", ex.Message);
            }
            finally
            {
                RestRequestHandler.ApiUrl = server.Url;
            }
        }

        [Fact]
        public async Task A_wrong_app_id_is_refused()
        {
            await Assert.ThrowsAsync<Exception>(() => new SedesService("OTRA").GetSedes());
        }

        [Fact]
        public async Task News_pages_are_cut_newest_first()
        {
            var service = new NewsService(Aplent);

            // Pages are 1-based and hold 10 items: 10 + 10 + 3 = 23 items in all, so page 3 holds
            // the last 3.
            var first = await service.GetNews(1, 10);
            var last = await service.GetNews(3, 10);

            Assert.Equal(10, first.Count);
            Assert.Equal(3, last.Count);
            // Newest first means the oldest item of page 1 is no older than the newest of page 3.
            Assert.True(first.Last().Date >= last.First().Date);
        }

        [Fact]
        public async Task A_failed_page_is_asked_again_and_a_failed_refresh_keeps_the_list()
        {
            // The lambda reads falla when called, so flipping it between calls switches the loader
            // from working to throwing. fromCache is ignored.
            var falla = false;
            var service = new PaginationService<News>(async (page, size, fromCache) =>
            {
                if (falla)
                    throw new Exception(RestRequestHandler.ConnectionErrorMessage);
                return await new NewsService(Aplent).GetNews(page, size);
            });

            // Page 1 loads. Then, with falla set, both loading page 2 and refreshing throw.
            await service.LoadMoreItems();
            falla = true;
            await Assert.ThrowsAsync<Exception>(() => service.LoadMoreItems());
            await Assert.ThrowsAsync<Exception>(() => service.Refresh());
            falla = false;
            await service.LoadMoreItems();

            // After the failures, one more load brings page 2. The list then equals the server's
            // first 20 items in order: the failed page was requested again, and the failed refresh
            // kept page 1.
            Assert.Equal((await new NewsService(Aplent).GetNews(1, 20)).Select(n => n.Id), service.LoadedItems.Select(n => n.Id));
        }

        [Fact]
        public async Task About_gives_the_terms_link()
        {
            var link = await new AboutService(Aplent).GetLinkTerminosCondiciones();

            Assert.StartsWith(server.Url, link);
        }

        [Fact]
        public async Task Push_clients_register_and_unregister_once()
        {
            // This client takes an endpoint path rather than the app id.
            var service = new PushNotificationsService("/api/clientes");

            await service.RegisterClient("dispositivo-1");
            await service.UnregisterClient("dispositivo-1");

            // After a successful unregister the server no longer knows the id, so a second
            // unregister throws.
            await Assert.ThrowsAsync<Exception>(() => service.UnregisterClient("dispositivo-1"));
        }

        [Fact]
        public async Task Sign_in_keeps_the_token_and_a_wrong_password_gives_the_servers_message()
        {
            // Cleared first, so the Null check below proves the failed sign-in set nothing.
            RestRequestHandler.AuthToken = null;

            var wrong = await SignIn("andrea.rojas", "otra");
            Assert.False(wrong.Success);
            Assert.Equal("El usuario o la contraseña son incorrectos.", wrong.error_description);
            Assert.Null(RestRequestHandler.AuthToken);

            var result = await SignIn("jorge.salazar");
            Assert.True(result.Success);
            // Roles arrive as one comma-separated string; this account holds two.
            Assert.Equal("1,2", result.roles);
            Assert.Equal(result.access_token, RestRequestHandler.AuthToken);
        }

        [Fact]
        public async Task Results_need_a_signed_in_student()
        {
            // Without a token the results endpoint refuses and the client throws.
            RestRequestHandler.AuthToken = null;

            await Assert.ThrowsAsync<Exception>(() => new ResultsService(Aplent).GetPrograms());
        }

        [Fact]
        public async Task A_students_numeric_results_by_term_and_cumulative()
        {
            await SignIn("andrea.rojas");
            var service = new ResultsService(Aplent);

            Assert.False((await service.GetDisponibilidadNotas()).EnMora);
            var programa = (await service.GetPrograms()).Single();
            // periodos[0] asks for one term; passing null instead of a term asks for the
            // cumulative results.
            var periodos = await service.GetPeriodos(programa);
            var porPeriodo = await service.GetResultadosCuantitativo(programa, periodos[0]);
            var acumulado = await service.GetResultadosCuantitativo(programa, null);

            // The program's evaluation type is a char: '2' here gives numeric grades, and '4' in
            // the next test gives competencies.
            Assert.Equal('2', programa.matpro_tipo_evaluacion);
            Assert.All(porPeriodo.Notas, n => Assert.Equal(periodos[0].per_nombre, n.Periodo));
            Assert.NotNull(porPeriodo.PromedioPeriodo);
            // A single term gives only the term average. The cumulative call gives the overall
            // average and more grades than one term.
            Assert.Null(porPeriodo.PromedioAcumulado);
            Assert.NotNull(acumulado.PromedioAcumulado);
            Assert.True(acumulado.Notas.Count > porPeriodo.Notas.Count);
        }

        [Fact]
        public async Task A_students_competencies_and_pending_notice()
        {
            await SignIn("camilo.torres");
            var service = new ResultsService(Aplent);
            var programa = (await service.GetPrograms()).Single();

            var resultado = await service.GetResultadosCompetencias(programa, null);

            Assert.Equal('4', programa.matpro_tipo_evaluacion);
            Assert.NotEmpty(resultado.Modulos[0].Unidades[0].Actividades[0].Evidencias);

            // The same service instance now answers for a different student, because only the
            // static token changed.
            await SignIn("sofia.mendez");
            Assert.True((await service.GetDisponibilidadNotas()).EnMora);
        }

        [Fact]
        public async Task A_teachers_groups_and_their_filters()
        {
            await SignIn("marta.quintero");
            var service = new EvaluacionesService(Aplent);

            // An empty filter returns all of the teacher's groups; 501 is the group the later
            // tests edit.
            var grupos = await service.GetGruposTrabajoDocente("");
            var sede = (await service.GetSedesJornadas()).First();
            var asignatura = (await service.GetAsignaturas(sede.sedjor_consecutivoP)).First();
            // Filtering by the first sede and its first subject must give a non-empty subset of
            // the unfiltered groups.
            var filtrados = await service.GetGruposTrabajo(sede.sedjor_consecutivoP, asignatura.asi_codigoP);

            Assert.Contains(501, grupos.Select(g => g.plaaca_consecutivoP));
            Assert.NotEmpty(filtrados);
            Assert.All(filtrados, g => Assert.Contains(g.plaaca_consecutivoP, grupos.Select(x => x.plaaca_consecutivoP)));
        }

        [Fact]
        public async Task A_saved_grade_is_read_back_with_its_recomputed_average()
        {
            await SignIn("marta.quintero");
            var service = new EvaluacionesService(Aplent);
            var estudiantes = await service.GetInfoEstudiante(501);
            var matricula = estudiantes[0].matpla_consecutivoP;
            // A new Guid opens an edit session. Its IdSesion is reused by both Guardar and the
            // read-back, so they work in the same session.
            var tabla = await service.GetDetalleTablaEvaluacion(501, "Inicial", matricula.ToString(), Guid.NewGuid());
            // FindIndex returns -1 when no editable ParametroEvaluacion column exists.
            var columna = tabla.Columnas.FindIndex(c => c.Tipo == "ParametroEvaluacion" && c.Editable);

            // One change row: data row 0, the column index, the old value, the new value 4.5 and
            // the enrolment. The returned Item1 rows name changed cells by column at index 1.
            var cambios = await service.Guardar(new[] { new object[] { 0, columna, tabla.Datos[0][columna].Valor, 4.5, matricula } }, 501, "Inicial", tabla.IdSesion);
            var releida = await service.GetDetalleTablaEvaluacion(501, "Inicial", matricula.ToString(), tabla.IdSesion);

            Assert.Equal(4.5, Convert.ToDouble(releida.Datos[0][columna].Valor));
            Assert.Contains(cambios.Item1, fila => Convert.ToInt32(fila[1]) == columna);
            // More than one changed cell means the saved grade came back along with at least one
            // other cell, the recomputed average.
            Assert.True(cambios.Item1.Count > 1);
            Assert.NotNull(releida.Datos[0][columna].ActualizadoPor);
        }

        [Fact]
        public async Task Attendance_tables_absence_limit_and_non_formalized_students()
        {
            await SignIn("marta.quintero");
            var service = new EvaluacionesService(Aplent);

            var asistencia = await service.GetTablaEvaluacion(501, "Asistencia", Guid.NewGuid());
            // The row index found in Estudiantes also indexes Datos, because the rows of both
            // lists line up.
            var fila = asistencia.Estudiantes.FindIndex(e => e.per_nombre_completo.StartsWith("Julián"));
            var cerca = asistencia.Estudiantes[fila];
            var lejos = asistencia.Estudiantes.First(e => e.per_nombre_completo.StartsWith("Laura"));
            // A class the student attended: marking it absent adds one absence.
            var clase = asistencia.Columnas.Where((c, i) => c.Tipo == "AsistenciaJustificacion" && asistencia.Datos[fila][i].Valor.ToString().StartsWith("false")).First();
            var noFormalizados = await service.GetEstudiantesNoFormalizados(501);

            // One more absence takes Julián to the absence limit, so the check gives true; Laura
            // stays under it and gets false.
            Assert.True(await service.ValidarPerdidaInasistencia(cerca.matpla_consecutivoP, clase.Id, cerca.matpla_estado, true));
            Assert.False(await service.ValidarPerdidaInasistencia(lejos.matpla_consecutivoP, clase.Id, lejos.matpla_estado, true));
            Assert.NotEmpty(noFormalizados);
        }

        [Fact]
        public async Task Moments_page_until_a_short_page_and_refresh_from_the_first()
        {
            var service = new MomentosService(Aplent);

            // A full first page of 10 leaves CanLoadMore true.
            await service.LoadMoreItems();
            Assert.Equal(10, service.LoadedItems.Count);
            Assert.True(service.CanLoadMore);

            // Other tests may have added moments: page until a short page ends it.
            for (var i = 0; i < 5 && service.CanLoadMore; i++)
                await service.LoadMoreItems();
            // The loop stops at the first short page, which turns CanLoadMore off. The distinct-id
            // check shows no moment came twice across pages.
            Assert.False(service.CanLoadMore);
            Assert.True(service.LoadedItems.Count > 10);
            Assert.Equal(service.LoadedItems.Count, service.LoadedItems.Select(m => m.mom_consecutivoP).Distinct().Count());

            // Refresh drops the loaded pages and loads only the first page again.
            await service.Refresh();
            Assert.Equal(10, service.LoadedItems.Count);
        }

        [Fact]
        public async Task An_added_moment_is_the_newest_with_the_moments_overlay()
        {
            var service = new MomentosService(Aplent);
            // Gives the hashtag appended to the description and the overlay URL.
            var info = await service.GetMomentosInfo();

            using (var file = new MemoryStream(new byte[] { 1, 2, 3 }))
                await service.AddMomento("Mi momento " + info.Hashtag, "momento_prueba.jpg", file);
            var last = await service.GetLastItem();

            Assert.False(string.IsNullOrEmpty(info.OverlayUrl));
            Assert.Equal("Mi momento " + info.Hashtag, last.mom_descripcion);
            // Downloading the new moment's image_url must return the three uploaded bytes
            // unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, await new System.Net.Http.HttpClient().GetByteArrayAsync(last.image_url));
        }
    }
}
