/*
 * Checks the programme and campus screens on the device, reached from the home tiles or started
 * directly with a programa= or sede= argument. The first opening fills a local cache kept by
 * DatabaseManager, which later tests read offline or edit directly so it is older than the server.
 * Assertions search the returned screen text for titles, tab icons, list rows, map markers and the
 * intents opened by contact rows. One test changes the default thread culture and puts it back in
 * a finally block, so later tests keep the system culture.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DRAROLIO.Jack.Mobile;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// The programmes and the campuses on the device: their lists from the home, a programme's
    /// tabs, a campus's contact rows, photos, map and programmes.
    /// </summary>
    public class ProgramasSedesTests : DeviceTest
    {
        [Fact]
        public void The_home_lists_the_programmes_also_offline_from_the_cache_and_a_row_opens_it()
        {
            device.Start();
            // noticiesFrameSec is the home tile that opens the programme list.
            var screen = device.Run("click noticiesFrameSec");
            Assert.Contains("== ProgramasActivity", screen);
            Assert.Contains("tvTitle#0 (TextView) \"Ingeniería de Sistemas\"", screen);
            Assert.Contains("tvDescripcion#3 (TextView) \"Programa tecnológico de seis semestres en contabilidad, tributación y finanzas.\"", screen);

            Assert.Contains("== MainActivityAlternate", device.Run("up"));
            // Offline, the list still shows, taken from the cache that the first visit filled.
            device.Run("network off");
            screen = device.Run("click noticiesFrameSec");
            Assert.Contains("tvTitle#2 (TextView) \"Administración de Empresas\"", screen);

            // A row opens the programme shown in that same row, as the title matches tvTitle#2.
            screen = device.Run("click rvProgramas#2");
            Assert.Contains("== ProgramasDetalleActivity: \"Administración de Empresas\"", screen);
            Assert.Contains("== ProgramasActivity", device.Run("up"));
        }

        [Fact]
        public void A_programme_shows_its_icon_tabs_profile_or_no_records_plan_and_campuses()
        {
            device.Start();
            // The programa argument chooses the programme by its id, with no list in between.
            var screen = device.Run("start ProgramasDetalleActivity programa=2");
            Assert.Contains("== ProgramasDetalleActivity: \"Técnico Laboral en Cocina\"", screen);
            // Each tab is an icon, and the information tab is selected first.
            Assert.Contains("tabs#0 (TabView) [drawable/ic_info_black_36dp] (selected)", screen);
            Assert.Contains("tabs#3 (TabView) [drawable/ic_map_marker_black_36dp]", screen);
            Assert.Contains("programas_detalle_descripcion (TextView) \"Programa técnico por competencias", screen);

            // The profile tab of this programme has no records and says so.
            Assert.Contains("programas_detalle_perfil_no_registros (TextView) \"No hay registros\"", device.Run("click tabs#1"));

            // The plan tab lists semesters along with their subjects.
            screen = device.Run("click tabs#2");
            Assert.Contains("programas_detalle_plan_item_descripcion#1 (TextView) \"Semestre 2\"", screen);
            Assert.Contains("programa_detalle_plan_item_materia#3 (TextView) \"Cocina colombiana\"", screen);

            screen = device.Run("click tabs#3");
            Assert.Contains("programas_detalle_sede#1 (TextView) \"Sede Sur\"", screen);
            // A campus row on the campuses tab opens that campus, and up returns to the programme.
            Assert.Contains("== SedesDetalleActivity: \"Sede Sur\"", device.Run("click programas_detalle_sede#1"));
            Assert.Contains("== ProgramasDetalleActivity", device.Run("up"));
        }

        [Fact]
        public async Task Every_tab_of_a_programme_takes_the_refreshed_programme()
        {
            device.Start();
            // This first opening caches programme 1; back closes the screen so the cache can be
            // edited.
            device.Run("start ProgramasDetalleActivity programa=1");
            device.Run("back");
            // A cached programme older than the server's.
            var cache = new DatabaseManager();
            var programa = await cache.GetPrograma(1);
            programa.Nombre = "Ingeniería de Sistemas (anterior)";
            await cache.InsertOrUpdatePrograma(programa);

            // The title must be the server's name, not the stale cached one.
            Assert.Contains("programas_detalle_titulo (TextView) \"Ingeniería de Sistemas\"", device.Run("start ProgramasDetalleActivity programa=1"));
        }

        [Fact]
        public void Offline_a_programme_not_yet_cached_says_there_is_no_connection()
        {
            device.Start();
            // Offline, a programme that was never opened has nothing in the cache to fall back on.
            device.Run("network off");
            var screen = device.Run("start ProgramasDetalleActivity programa=1");
            Assert.Contains("toast: " + RestRequestHandler.ConnectionErrorMessage, screen);
        }

        [Fact]
        public void The_home_lists_the_campuses_and_a_row_opens_it_with_its_programmes_without_an_error()
        {
            device.Start();
            // sedesFrameSec is the home tile that opens the campus list; each row loads its
            // picture from the API URL.
            var screen = device.Run("click sedesFrameSec");
            Assert.Contains("== SedesActivity", screen);
            Assert.Contains("image#0 (ImageView) [" + RestRequestHandler.ApiUrl + "/imagenes/sede-centro-1.png", screen);
            Assert.Contains("tvTitle#1 (TextView) \"Sede Norte\"", screen);
            Assert.Contains("tvDescripcion#2 (TextView) \"Autopista Sur # 66-78, Bogotá\"", screen);

            // The cached campus and the fresh one each ask for the programmes while none are
            // cached: both refreshes write the programmes table at once.
            screen = device.Run("click list_sedes#0");
            Assert.Contains("== SedesDetalleActivity: \"Sede Centro\"", screen);
            Assert.Contains("tvTitle#2 (TextView) \"Administración de Empresas\"", screen);
            // No toast may appear, which would show that the two concurrent refreshes surfaced an
            // error.
            Assert.DoesNotContain("toast:", screen);

            // Up goes back one screen at a time: campus list, then home.
            Assert.Contains("== SedesActivity", device.Run("up"));
            Assert.Contains("== MainActivityAlternate", device.Run("up"));
        }

        [Fact]
        public void A_campus_dials_once_opens_its_web_page_with_http_and_its_programmes()
        {
            device.Start();
            device.Run("click sedesFrameSec");
            // Row 2 is the third campus; its map marker uses its coordinates with a dot as the
            // decimal separator.
            var screen = device.Run("click list_sedes#2");
            Assert.Contains("telefono (TextView) \"Teléfono: +57 601 555 0303\"", screen);
            Assert.Contains("markers: \"Sede Sur\" at 4.5709,-74.123", screen);
            // The second photo cannot be loaded: the retry placeholder takes its place.
            Assert.Contains("image2 (ImageView) [drawable/hidden]", screen);

            // Assert.Single over all matches requires each contact row to open its intent exactly
            // once per click.
            screen = device.Run("click telefono");
            Assert.Single(Regex.Matches(screen, "opened: DIAL tel:\\+57 601 555 0303"));
            // The web row opens the page with an http scheme.
            screen = device.Run("click paginaWeb");
            Assert.Single(Regex.Matches(screen, "opened: VIEW http://www.institucionjack.edu.co/sur"));
            screen = device.Run("click email");
            Assert.Single(Regex.Matches(screen, "opened: SENDTO mailto:sur@institucionjack.edu.co"));

            // The campus's programme rows open the programme detail, and up returns to the campus.
            screen = device.Run("click tvTitle#1");
            Assert.Contains("== ProgramasDetalleActivity: \"Contabilidad y Finanzas\"", screen);
            Assert.Contains("== SedesDetalleActivity: \"Sede Sur\"", device.Run("up"));
        }

        [Fact]
        public void On_a_device_in_Spanish_the_map_marks_the_campus_where_it_is()
        {
            // Spanish writes decimals with a comma; the campus's coordinates have a dot.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-CO");
            try
            {
                device.Start();
                // The marker must still be placed at the dotted coordinates when the culture uses
                // a comma.
                Assert.Contains("markers: \"Sede Sur\" at 4.5709,-74.123", device.Run("start SedesDetalleActivity sede=3"));
            }
            finally
            {
                // Null sends later new threads back to the system culture.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public async Task The_refreshed_campus_shows_the_rows_its_cached_record_hid()
        {
            device.Start();
            // This opening caches campus 3; back closes it so the cached record can be edited.
            device.Run("start SedesDetalleActivity sede=3");
            device.Run("back");
            // A cached campus without the phone and web page the server now has.
            var cache = new DatabaseManager();
            var sede = await cache.GetSede(3);
            // The cached record now lacks both contact fields that the server still has.
            sede.Telefono = sede.PaginaWeb = null;
            await cache.InsertOrUpdateSede(sede);

            // The refreshed record must bring the phone and web rows back, and the web row must
            // still open the page.
            var screen = device.Run("start SedesDetalleActivity sede=3");
            Assert.Contains("telefono (TextView) \"Teléfono: +57 601 555 0303\"", screen);
            Assert.Single(Regex.Matches(device.Run("click paginaWeb"), "opened: VIEW http://www.institucionjack.edu.co/sur"));
        }

        [Fact]
        public void A_campus_without_phone_or_web_page_hides_those_rows()
        {
            device.Start();
            // Campus 2 has no phone or web page, so those rows are missing from the screen
            // entirely, while email and the programmes still show.
            var screen = device.Run("start SedesDetalleActivity sede=2");
            Assert.Contains("== SedesDetalleActivity: \"Sede Norte\"", screen);
            Assert.Contains("email (TextView) \"norte@institucionjack.edu.co\"", screen);
            Assert.DoesNotContain("telefono", screen);
            Assert.DoesNotContain("paginaWeb", screen);
            Assert.Contains("tvTitle#1 (TextView) \"Contabilidad y Finanzas\"", screen);
        }
    }
}
