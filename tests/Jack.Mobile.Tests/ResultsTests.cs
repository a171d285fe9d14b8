/*
 * Signs in as fixture students whose data selects each branch of the results flow and checks the
 * screen text that comes back. Several programmes lead to a list first, while a single one opens
 * its results directly. Numeric programmes show term grades and averages, competency programmes
 * show modules with percentages, and other evaluation types end in an alert. Term loads depend on
 * the network, and two tests cover what happens when it is off. Ad cards are placed at random, so
 * one test reloads terms until an ad appears.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// A student's results on the device: the programme gate, the terms, the subject and module
    /// cards, the ads among them and the module detail.
    /// </summary>
    public class ResultsTests : DeviceTest
    {
        [Fact]
        public void A_pending_notice_shows_in_place_of_the_grades()
        {
            // With a single programme, signing in lands directly on the results screen.
            var screen = SignIn("sofia.mendez");

            // In arrears and with a pending data update: the arrears notice comes first.
            Assert.Contains("== ResultsActivity: \"Resultados\"", screen);
            Assert.Contains("results_empty (TextView) \"Estimado estudiante actualmente presenta días en mora", screen);
            // When a notice is shown, the results list is not rendered at all.
            Assert.DoesNotContain("results_list", screen);
        }

        [Fact]
        public void Without_a_student_state_the_grades_load()
        {
            SignIn("andrea.rojas");

            // The programa argument is JSON giving the programme's consecutive, its name and the
            // evaluation type, here "2", which loads the grades.
            var screen = device.Run("start ResultsActivity programa={\"matpro_consecutivoP\":301,\"pro_nombre\":\"Ingeniería de Sistemas\",\"matpro_tipo_evaluacion\":\"2\"}");
            Assert.Contains("== ResultsActivity: \"Ingeniería de Sistemas\"", screen);
            Assert.Contains("results_text_period (TextView) \"3.86\"", screen);
        }

        [Fact]
        public void Several_programmes_are_listed_and_a_tap_opens_one_up_returns_to_the_list()
        {
            var screen = SignIn("daniel.ortiz");
            // A student with several programmes gets a list first; row 1 is the second programme.
            Assert.Contains("android:list#1 (TextView) \"Técnico Laboral en Cocina\"", screen);

            screen = device.Run("item android:list 1");
            Assert.Contains("== ResultsActivity: \"Técnico Laboral en Cocina\"", screen);
            Assert.Contains("item_nombre#0 (TextView) \"Cocina colombiana\"", screen);

            // Up from the results returns to the programme list, not to the home.
            Assert.Contains("== ResultsProgramsActivity: \"Resultados\"", device.Run("up"));
        }

        [Fact]
        public void A_student_with_no_programme_gets_the_error_toast()
        {
            var screen = SignIn("tomas.vargas");

            // With no programme, only the error toast shows and the list stays empty.
            Assert.Contains("toast: Ocurrió un error al consultar los programas", screen);
            Assert.DoesNotContain("android:list#0", screen);

            Assert.Contains("== MainActivityAlternate", device.Run("up"));
        }

        [Fact]
        public void Numeric_grades_show_the_first_term_and_the_cumulative_average_for_all_terms()
        {
            var screen = SignIn("andrea.rojas");

            Assert.Contains("== ResultsActivity: \"Ingeniería de Sistemas\"", screen);
            Assert.Contains("results_spinner_periodo (Spinner) \"2023-1\" of 4: Todos | 2023-1 | 2023-2 | 2024-1", screen);
            Assert.Contains("results_text_period (TextView) \"3.86\"", screen);
            Assert.Contains("item_estado#0 (TextView) \"Aprobada\" background drawable/badge_aprobada", screen);
            Assert.Contains("item_docente#0 (TextView) \"Pedro Gómez Ríos\"", screen);
            Assert.Contains("txtInasistencia#0 (TextView) \"Inasistencias: 2\"", screen);
            // A low passing grade gets its own badge and colour, distinct from the high-pass ones.
            Assert.Contains("item_nota_container#0 (LinearLayout) background drawable/badge_nota_aprobado_bajo", screen);
            Assert.Contains("item_nota#0 (TextView) \"3.8\" color #FFF9A825", screen);
            Assert.Contains("row_nota_nombre#2 (TextView) \"Examen final\"", screen);
            // The homologated and the remedial subject show no breakdown: 5 rows for 2 subjects.
            Assert.Contains("row_nota_valor#4", screen);
            Assert.DoesNotContain("row_nota_valor#5", screen);

            screen = device.Run("select results_spinner_periodo Todos");
            Assert.Contains("results_text_gpa (TextView) \"3.76\"", screen);
            Assert.DoesNotContain("results_text_period", screen);
            Assert.Contains("\"Estructuras de Datos\"", screen);
        }

        [Fact]
        public void Competency_modules_show_their_state_and_percentage_and_a_tap_opens_the_units()
        {
            var screen = SignIn("camilo.torres");

            // Competency programmes show their term result as a percentage.
            Assert.Contains("results_text_period (TextView) \"68.67%\"", screen);
            Assert.Contains("item_estado#2 (TextView) \"Reprobada\" background drawable/badge_reprobada", screen);
            // Competency modules show absences with their percentage next to the count.
            Assert.Contains("txtInasistencia#1 (TextView) \"Inasistencias: 3 (7.5%)\"", screen);
            Assert.Contains("item_nota#0 (TextView) \"Logro 87%\" color #FF2E7D32", screen);

            // Tapping a module's name opens its units.
            screen = device.Run("click item_nombre#0");
            Assert.Contains("== ResultsDetailActivity: \"Higiene y manipulación de alimentos\"", screen);
            Assert.Contains("unidadTitle#1 (TextView) \"Buenas prácticas\"", screen);
        }

        [Fact]
        public void Another_evaluation_type_gives_the_alert_and_closes_the_screen()
        {
            var screen = SignIn("paula.gil");
            // An evaluation type other than the two handled ones ends in this alert, and Aceptar
            // returns to the home.
            Assert.Contains("dialog: \"No disponible\" El tipo de evaluación no se encuentra disponible aún", screen);

            Assert.Contains("== MainActivityAlternate", device.Run("dialog Aceptar"));
        }

        [Fact]
        public void An_ad_card_among_the_subjects_opens_its_address()
        {
            SignIn("andrea.rojas");
            // Each load places ads at random among the 13 subjects of all terms; reload until one shows.
            string screen = null;
            // Alternating two selections makes every try a change; the loop stops at 20 tries or
            // as soon as an ad shows.
            for (var i = 0; i < 20 && (screen == null || !screen.Contains("ads_text")); i++)
                screen = device.Run("select results_spinner_periodo " + (i % 2 == 0 ? "Todos" : "2023-2"));
            // Group 1 captures the optional "#0" suffix, since a lone ad may be rendered without
            // one; group 2 captures the ad's text.
            var text = Regex.Match(screen, @"ads_text(#0)? \(TextView\) ""([^""]*)""");
            var row = text.Groups[1].Value;

            screen = device.Run("click ads_text" + row);
            // How the ad's text begins decides which of the two addresses the click must open.
            Assert.Contains(text.Groups[2].Value.StartsWith("Prestigio")
                ? "opened: " + "VIEW http://www.school-suite.example"
                : "opened: " + "VIEW https://www.facebook.com/pages/Atelier-Luna/100000000000", screen);
        }

        [Fact]
        public void The_module_detail_is_an_accordion_of_units_with_badged_evidences()
        {
            SignIn("camilo.torres");
            // Selects the 2024-1 term, whose first module is the one opened below.
            device.Run("select results_spinner_periodo 2024-1");

            var screen = device.Run("click item_nombre#0");
            // The first unit starts expanded, shown by the header arrow.
            Assert.Contains("indicator_evidence#0 (ImageView) [drawable/header_arrow]", screen);
            // The badge is the same one the module card shows for "Aprobado-Alto".
            Assert.Contains("evidenciaScoreLabel#0 (TextView) \"Aprobada - 88%\" color #FF2E7D32 background drawable/badge_nota_aprobado_alto", screen);
            // An evidence not graded yet has no style: no colour, no badge.
            Assert.Contains("evidenciaScoreLabel#1 (TextView) \"Pendiente - -\"\n", screen);

            // Opening the second unit collapses the first: its evidence disappears and its arrow
            // turns to point right.
            screen = device.Run("click unidadHeader#1");
            Assert.Contains("evidenciaNameLabel (TextView) \"Receta estandarizada\"", screen);
            Assert.DoesNotContain("Sustentación de la receta", screen);
            Assert.Contains("indicator_evidence#0 (ImageView) [drawable/arrow_right]", screen);

            // Up returns to the results of the same programme.
            Assert.Contains("== ResultsActivity: \"Técnico Laboral en Cocina\"", device.Run("up"));
        }

        [Fact]
        public void Terms_that_cannot_load_close_the_screen_with_the_connection_message()
        {
            SignIn("daniel.ortiz");
            device.Run("network off");

            // Offline, the terms cannot load, so the screen closes back to the programme list with
            // the connection toast.
            var screen = device.Run("item android:list 0");
            Assert.Contains("== ResultsProgramsActivity", screen);
            Assert.Contains("toast: No se pudo establecer conexión a internet", screen);
        }

        [Fact]
        public void A_term_that_cannot_load_leaves_the_terms_to_pick_again()
        {
            SignIn("andrea.rojas");
            device.Run("network off");

            var screen = device.Run("select results_spinner_periodo 2024-1");
            Assert.Contains("toast: No se pudo establecer conexión a internet", screen);
            // The spinner stays on the failed term, so another one can be picked.
            Assert.Contains("results_spinner_periodo (Spinner) \"2024-1\"", screen);

            device.Run("network on");
            // Once back online, another term loads normally and the progress bar is gone.
            screen = device.Run("select results_spinner_periodo 2023-2");
            Assert.Contains("\"Cálculo Integral\"", screen);
            Assert.DoesNotContain("progress (ProgressBar)", screen);
        }
    }
}
