/*
 * Drives the app screen by screen through the device from DeviceTest: each Run takes a text
 * command and returns the resulting screen as text, and assertions search that text for rendered
 * lines such as an id, a widget type and its quoted text. Each test starts the app and then issues
 * commands in sequence, often using back to return home before the next step. Some tests reach
 * past the screens: they call NewsService, rewrite the DatabaseManager cache, read PushClient's
 * registration id and edit the "push_client" preferences. This lets them set the server or cache
 * state before checking what the app shows.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DRAROLIO.Jack.Mobile;
using DRAROLIO.Jack.Mobile.Droid.WebServices;
using PushSharp.Client;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// The home screens, sign-in, about, news and push notifications on the stand-in device.
    /// </summary>
    public class ShellTests : DeviceTest
    {
        [Fact]
        public void A_later_start_with_the_network_off_opens_home_from_the_cached_customization()
        {
            // The first start caches the customization. After the network is turned off, the
            // second start must still build the home screen from that cache.
            device.Start();
            device.Run("network off");

            var screen = device.Start();

            Assert.Contains("== MainActivityAlternate", screen);
            Assert.Contains("title02 (TextView) \"Mis notas\"", screen);
        }

        [Fact]
        public void The_home_shows_the_customization_and_each_section_opens_its_screen()
        {
            // The color and header image come from the server's customization, and the header is
            // loaded from the fixture's address.
            var screen = device.Start();
            Assert.Contains("defaultTextView (TextView) \"Jack\" color #FF1B5E20", screen);
            Assert.Contains("header_image (ImageView) [http://127.0.0.1:", screen);
            Assert.Contains("title01 (TextView) \"Sedes\"", screen);

            // The frame ids don't match their screens: noticiesFrameSec opens programs and
            // eventsFrameSec opens news.
            Assert.Contains("== ProgramasActivity", device.Run("click noticiesFrameSec"));
            device.Run("back");
            Assert.Contains("== SedesActivity", device.Run("click sedesFrameSec"));
            device.Run("back");
            Assert.Contains("== NewsActivity", device.Run("click eventsFrameSec"));
            device.Run("back");
            Assert.Contains("== AboutActivity", device.Run("click aboutFrame"));
            device.Run("back");
            // The contact frame opens a send-mail intent using the server's contact address and
            // subject.
            Assert.Contains("opened: SEND type=message/rfc822 EMAIL=[contacto@institucionjack.edu.co] SUBJECT=Contacto móvil", device.Run("click commsFrameSec"));
        }

        [Fact]
        public void The_main_menu_opens_its_screens_and_its_badge_counts_messages_until_the_news_open()
        {
            device.Start();
            // Two messages arrive before MainActivity opens, so its badge reads 2.
            device.Run("push title=Aviso description=Mañana no hay clases");
            device.Run("push title=Aviso description=Tampoco el jueves");

            Assert.Contains("tvGoodAvatar (TextView) \"2\"", device.Run("start MainActivity"));
            Assert.Contains("== SedesActivity", device.Run("click btnSedes"));
            device.Run("back");
            Assert.Contains("== ProgramasActivity", device.Run("click btnProgramas"));
            device.Run("back");
            Assert.Contains("== MomentosActivity", device.Run("click btnMomentos"));
            device.Run("back");
            // Without a session, results open the sign-in form.
            Assert.Contains("txtUsuario", device.Run("click btnResultados"));
            device.Run("back");
            Assert.Contains("== NewsActivity", device.Run("click btnNoticias"));
            var screen = device.Run("back");
            Assert.Contains("== MainActivity:", screen);
            // Opening the news clears the count, so the badge is gone once back on the main
            // screen.
            Assert.DoesNotContain("tvGoodAvatar", screen);
        }

        [Fact]
        public void A_wrong_password_shows_the_servers_message_and_a_teacher_gets_the_courses_until_sign_out()
        {
            device.Start();
            device.Run("click resultsFrameSec");
            // With only the user typed, the button stays disabled.
            Assert.Contains("btnLogin (Button) \"Ingresar\" (disabled)", device.Run("type txtUsuario marta.quintero"));
            device.Run("type txtContrasena malaclave");
            // The server's message is shown in a dialog, which must be dismissed before typing
            // again.
            Assert.Contains("dialog: \"Mensaje\" El usuario o la contraseña son incorrectos.", device.Run("click btnLogin"));
            device.Run("dialog Aceptar");
            device.Run("type txtContrasena jack123");

            var screen = device.Run("click btnLogin");
            Assert.Contains("== CursosActivity", screen);
            Assert.Contains("Matemáticas Básicas - Grupo 01", screen);
            // Back from the courses shows the menu offering sign-out. Confirming it swaps the menu
            // to sign-in.
            Assert.Contains("menu: [Cerrar sesión]", device.Run("back"));
            Assert.Contains("¿Está seguro que desea cerrar sesión?", device.Run("menu Cerrar sesión"));
            Assert.Contains("menu: [Iniciar sesión]", device.Run("dialog Aceptar"));
        }

        [Fact]
        public void Both_roles_give_the_chooser_and_no_known_role_gives_no_disponible()
        {
            // An account with no known role gets the not-available dialog. The same form is then
            // reused with a user holding both roles.
            Assert.Contains("\"No Disponible\" Próximamente", SignIn("luis.fernandez"));
            device.Run("dialog Aceptar");
            device.Run("type txtUsuario jorge.salazar");

            Assert.Contains("items: [Docente] [Estudiante]", device.Run("click btnLogin"));
            Assert.Contains("== ResultsActivity", device.Run("dialog Estudiante"));
        }

        [Fact]
        public void About_opens_the_site_and_the_terms_link_from_the_server()
        {
            device.Start();
            device.Run("click aboutFrame");

            Assert.Contains("opened: VIEW http://www.school-suite.example", device.Run("click versionAppLabel"));
            // The port varies with the fixture, so the terms URL is matched by pattern.
            Assert.Matches("opened: VIEW http://127.0.0.1:\\d+/terminos", device.Run("menu Términos y Privacidad"));
        }

        [Fact]
        public void The_news_page_through_all_items_with_ads_whose_tap_opens_the_ad()
        {
            device.Start();
            // Up to five openings are tried, since the test expects an ad card in at least one of
            // them.
            for (int i = 0; i < 5; i++)
            {
                var screen = device.Run("click eventsFrameSec");
                Assert.Contains("tvTitle#0 (TextView) \"Cierre del primer semestre\"", screen);
                // All 23 news items are on the list, newest at #0. The ad's index selects the list
                // row to tap.
                Assert.Equal(23, Regex.Matches(screen, "tvTitle#").Count);
                var ad = Regex.Match(screen, "textViewDescriptionAds#(\\d+)");
                if (ad.Success)
                {
                    Assert.Contains("opened: VIEW http", device.Run("click rvNews#" + ad.Groups[1].Value));
                    return;
                }
                device.Run("back");
            }
            Assert.Fail("no ad card in five lists");
        }

        [Fact]
        public async Task A_stale_cached_page_gives_way_to_the_servers_news_each_once()
        {
            // The first opening fills the cache. It is then replaced by the server's items 2 to
            // 11, Skip(1) dropping the newest.
            device.Start();
            device.Run("click eventsFrameSec");
            device.Run("back");
            // The cache as it was before the server's newest item came: its items 2 to 11.
            var servidor = await new NewsService(ServerFixture.Aplent).GetNews(1, 11);
            var cache = new DatabaseManager();
            await cache.DeleteAllNews();
            await cache.InsertOrUpdateNews(servidor.Skip(1).ToList());

            var titulos = Regex.Matches(device.Run("click eventsFrameSec"), "tvTitle#\\d+ \\(TextView\\) (.*)").Select(m => m.Groups[1].Value).ToList();
            Assert.Equal("\"" + servidor[0].Title + "\"", titulos[0]);
            // Reopening must put the server's newest title first, and every title must appear only
            // once.
            Assert.Equal(titulos.Distinct(), titulos);
        }

        [Fact]
        public void Opened_from_a_notification_the_news_skip_the_cache_and_ask_the_server()
        {
            device.Start();
            device.Run("click eventsFrameSec");
            device.Run("back");
            // With the cache filled and no network, a plain start still lists cached news.
            device.Run("network off");

            Assert.Contains("tvTitle#0", device.Run("start NewsActivity"));
            device.Run("back");
            // Started from a notification, the news ask the server directly. So nothing is listed
            // and the connection toast appears.
            var screen = device.Run("start NewsActivity notification=true");
            Assert.DoesNotContain("tvTitle#0", screen);
            Assert.Contains("toast: No se pudo establecer conexión a internet", screen);
        }

        [Fact]
        public void The_device_registers_for_push_and_a_message_notifies_and_opens_the_news()
        {
            device.Start();
            // The server knows the device: it can unregister it once, and not twice.
            var push = new PushNotificationsService("/api/clientes");
            var id = PushClient.GetRegistrationId(null);
            // Starting the app registered this id, so unregistering it succeeds once and throws
            // the second time.
            push.UnregisterClient(id).Wait();
            Assert.ThrowsAny<System.Exception>(() => push.UnregisterClient(id).Wait());

            var screen = device.Run("push title=Cierre de notas description=Los docentes tienen plazo hasta el viernes para registrar las notas");
            // The description is cut with "..." in the notification line.
            Assert.Contains("notification 1: Cierre de notas - Los docentes tienen plazo hasta el viern...", screen);
            Assert.Contains("== NewsActivity", device.Run("notification 1"));
            // Back from news opened by a notification lands on the alternate home.
            Assert.Contains("== MainActivityAlternate", device.Run("back"));

            // A message without a description still notifies without a crash.
            screen = device.Run("push title=Aviso");
            Assert.Contains("notification 1: Aviso", screen);
            Assert.DoesNotContain("crash", screen);
        }

        [Fact]
        public void A_new_registration_id_is_sent_to_the_server()
        {
            device.Start();
            var anterior = PushClient.GetRegistrationId(null);
            // The push service gives the device a new id, as it may after an update of the app.
            StandIn.Prefs.Get("push_client").Edit().Remove("registration_id").Commit();
            device.Start();
            var id = PushClient.GetRegistrationId(null);

            Assert.NotEqual(anterior, id);
            // Unregistering the new id succeeds only if the restarted app sent it to the server.
            // The call also removes it from the server.
            new PushNotificationsService("/api/clientes").UnregisterClient(id).Wait();
        }
    }
}
