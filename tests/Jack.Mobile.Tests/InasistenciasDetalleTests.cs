/*
 * Exercises the attendance-by-class screen by sending text commands to the device and searching
 * the returned screen text for widget id, type and content. Row widgets are named by id, then the
 * Fila suffix, then a zero-based index, while the justification views use only "#" and the index.
 * Most tests begin with Abrir, so they work on page 4 of 5 rather than the page the screen opens
 * on. Tests that change attendance either switch it back or decline the cancellation dialog, so
 * the shared server data stays as the next test expects.
 */
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// Attendance by class of group 501, signed in as marta.quintero; it opens on its last class,
    /// and the tests use the one before it (Mié 14/02). Saves are put back, and Julián, one
    /// absence from the limit, is only ever declined.
    /// </summary>
    public class InasistenciasDetalleTests : DeviceTest
    {
        /// <summary>
        /// Suffix that row widgets carry before their index; for example "swAsistencia" + Fila +
        /// "2" names the switch of the third row.
        /// </summary>
        const string Fila = "DetalleInasistencia#";

        /// <summary>
        /// Opens the group's classes and steps back to the 14/02 class.
        /// </summary>
        string Abrir()
        {
            // The screen opens on the last class (page 5 of 5), so the single back-arrow click
            // below lands on page 4; the caller gets that page's screen text.
            SignIn("marta.quintero");
            // Picks the first group in the list, then chooses the attendance entry in the dialog
            // that the group opens.
            device.Run("item listaCursos 0");
            device.Run("dialog Asistencia por clase");
            return device.Run("click imgBackButtonDetalleInasistencia");
        }

        [Fact]
        public void The_classes_are_pages_reached_by_the_arrows_and_the_spinner()
        {
            SignIn("marta.quintero");
            device.Run("item listaCursos 0");
            var screen = device.Run("dialog Asistencia por clase");
            Assert.Contains("== InasistenciasDetalleActivity: \"Matemáticas Básicas - Grupo 01\"", screen);
            // The spinner text ends in "of 5", which matches the page count; on the last page the
            // next arrow is not rendered at all.
            Assert.Contains("page 5 of 5", screen);
            Assert.Contains("spinnerCurso (Spinner) \"Lun 19/02/2024 7:00 a. m. (laboratorio)\" of 5", screen);
            Assert.DoesNotContain("imgNextDetalleInasistencia", screen);

            screen = device.Run("click imgBackButtonDetalleInasistencia");
            Assert.Contains("page 4 of 5", screen);
            Assert.Contains("imgNextDetalleInasistencia", screen);

            // Choosing spinner index 0 jumps straight to page 1, where the back arrow disappears
            // in turn; the spinner and the arrows move through the same five classes.
            screen = device.Run("select spinnerCurso 0");
            Assert.Contains("page 1 of 5", screen);
            Assert.Contains("spinnerCurso (Spinner) \"Lun 05/02/2024 7:00 a. m.\"", screen);
            Assert.DoesNotContain("imgBackButtonDetalleInasistencia", screen);
        }

        [Fact]
        public void A_class_lists_its_students_with_number_state_and_justification()
        {
            var screen = Abrir();
            // The row index is zero-based, but the number shown to the user starts at one.
            Assert.Contains("tvIndiceEstudiante" + Fila + "0 (TextView) \"1\"", screen);
            Assert.Contains("tvNombreEstudiante" + Fila + "0 (TextView) \"Laura Álvarez Ruiz\"", screen);
            Assert.Contains("swAsistencia" + Fila + "0 (SwitchCompat) on", screen);
            Assert.Contains("tvEstadoAsistencia" + Fila + "0 (TextView) \"Asistió\"", screen);
            Assert.Contains("tvEstadoAsistencia" + Fila + "4 (TextView) \"No asistió\"", screen);
            // An absent row without a justification offers the add link in its place.
            Assert.Contains("tvAgregarMotivoInasistencia#4 (TextView) \"Agregar justificación\"", screen);
            // Valentina is cancelled: no switch, only the notice.
            Assert.Contains("tvMotivoInaistenciaDetalle#3 (TextView) \"Cancelado por inasistencia\"", screen);
            Assert.DoesNotContain("swAsistencia" + Fila + "3", screen);
        }

        [Fact]
        public void A_group_without_students_says_so()
        {
            // This account's first group has no active students, yet the pager still reports one
            // page, which holds the message.
            SignIn("elena.rios");
            device.Run("item listaCursos 0");
            var screen = device.Run("dialog Asistencia por clase");
            Assert.Contains("page 1 of 1", screen);
            Assert.Contains("labelMessage (TextView) \"El curso actual no tiene estudiantes activos en el momento\"", screen);
        }

        [Fact]
        public void Toggling_saves_and_declining_the_cancellation_puts_the_switch_back()
        {
            Abrir();
            // Turning row 0 off saves at once and turns the row into an absent one with an
            // add-justification link; turning it back on restores the original state.
            var screen = device.Run("check swAsistencia" + Fila + "0 off");
            Assert.Contains("tvEstadoAsistencia" + Fila + "0 (TextView) \"No asistió\"", screen);
            Assert.Contains("tvAgregarMotivoInasistencia#0", screen);
            screen = device.Run("check swAsistencia" + Fila + "0 on");
            Assert.Contains("tvEstadoAsistencia" + Fila + "0 (TextView) \"Asistió\"", screen);

            // Turning off row 2 would reach the absence limit, so the app asks for confirmation
            // before saving, and Cancelar leaves the switch on.
            screen = device.Run("check swAsistencia" + Fila + "2 off");
            Assert.Contains("dialog: \"Cancelación por Inasistencia\"", screen);
            Assert.Contains("swAsistencia" + Fila + "2 (SwitchCompat) on", device.Run("dialog Cancelar"));
            // A second attempt is dismissed with back instead of a button; this must also put the
            // switch back and close the dialog.
            device.Run("check swAsistencia" + Fila + "2 off");
            screen = device.Run("back");
            Assert.Contains("swAsistencia" + Fila + "2 (SwitchCompat) on", screen);
            Assert.DoesNotContain("dialog:", screen);
        }

        [Fact]
        public void A_present_mark_after_a_declined_cancellation_is_not_taken_as_one()
        {
            Abrir();
            // A cancellation is declined first; the next present mark must not be handled as if
            // that cancellation had been accepted.
            device.Run("check swAsistencia" + Fila + "2 off");
            device.Run("dialog Cancelar");
            device.Run("network off");
            // A cancellation would reload every page, which fails offline and closes the screen.
            var screen = device.Run("check swAsistencia" + Fila + "4 on");
            // The screen is still open and only the ordinary save failure shows, so no reload was
            // attempted.
            Assert.Contains("== InasistenciasDetalleActivity", screen);
            Assert.Contains("toast: No se pudo establecer conexión a internet", screen);
        }

        [Fact]
        public void After_an_accepted_cancellation_fails_to_save_the_next_absence_still_asks()
        {
            // AlertCancel is also the one student's attendance tab's listener.
            SignIn("marta.quintero");
            device.Run("item listaCursos 0");
            // Uses the per-student screen: spinner index 2 picks the student, and tab 1 holds the
            // attendance switches.
            device.Run("dialog Notas e inasistencias por estudiante");
            device.Run("select spinnerEstudiantes 2");
            device.Run("click tabs#1");
            device.Run("check evSwitchAsis#2 off");
            device.Run("network off");
            // Accepting while offline makes the cancellation's save fail; the network comes back
            // before the next check.
            device.Run("dialog Aceptar");
            device.Run("network on");

            // Another absence on the same tab must raise the dialog again, and Cancelar must
            // restore that switch.
            var screen = device.Run("check evSwitchAsis#3 off");
            Assert.Contains("dialog: \"Cancelación por Inasistencia\"", screen);
            Assert.Contains("evSwitchAsis#3 (SwitchCompat) on", device.Run("dialog Cancelar"));
        }

        [Fact]
        public void A_justification_is_added_edited_and_deleted()
        {
            Abrir();
            // The link opens an edit dialog whose text field and button save the justification to
            // row 4.
            device.Run("click tvAgregarMotivoInasistencia#4");
            device.Run("type edit_observacion_msg Cita odontológica");
            var screen = device.Run("click edit_observacion_btn");
            Assert.Contains("tvMotivoInaistenciaDetalle#4 (TextView) \"Cita odontológica\"", screen);

            // Editing goes through the row's more-options menu and reuses the same text field and
            // button.
            device.Run("click btnMoreOpsInasistenciasDetalle#4");
            device.Run("dialog Editar");
            device.Run("type edit_observacion_msg Calamidad familiar");
            Assert.Contains("tvMotivoInaistenciaDetalle#4 (TextView) \"Calamidad familiar\"", device.Run("click edit_observacion_btn"));

            // Marked present, the row drops the justification; absent again, it has none.
            screen = device.Run("check swAsistencia" + Fila + "4 on");
            Assert.DoesNotContain("tvMotivoInaistenciaDetalle#4", screen);
            Assert.DoesNotContain("btnMoreOpsInasistenciasDetalle#4", screen);
            // The justification is added again so that deletion can be tested on a row that has
            // one.
            device.Run("check swAsistencia" + Fila + "4 off");
            device.Run("click tvAgregarMotivoInasistencia#4");
            device.Run("type edit_observacion_msg Cita odontológica");
            device.Run("click edit_observacion_btn");

            device.Run("click btnMoreOpsInasistenciasDetalle#4");
            // After deletion the row shows the add link again.
            screen = device.Run("dialog Eliminar");
            Assert.DoesNotContain("tvMotivoInaistenciaDetalle#4", screen);
            Assert.Contains("tvAgregarMotivoInasistencia#4 (TextView) \"Agregar justificación\"", screen);
        }

        [Fact]
        public void Deleting_a_justification_that_would_cancel_asks_first()
        {
            Abrir();
            // Spinner index 1 moves to the second class, where row 2 is justified; deleting that
            // justification would count the absence and lead to a cancellation.
            device.Run("select spinnerCurso 1");
            device.Run("click btnMoreOpsInasistenciasDetalle#2");
            Assert.Contains("dialog: \"Cancelación por Inasistencia\"", device.Run("dialog Eliminar"));
            // Cancelar leaves the justification in place.
            Assert.Contains("tvMotivoInaistenciaDetalle#2 (TextView) \"Incapacidad médica\"", device.Run("dialog Cancelar"));
        }

        [Fact]
        public void Back_and_up_return_to_the_groups()
        {
            Abrir();
            // Back leaves the screen, so it is opened again to check the toolbar's up action as
            // well.
            Assert.Contains("== CursosActivity", device.Run("back"));
            device.Run("item listaCursos 0");
            device.Run("dialog Asistencia por clase");
            Assert.Contains("== CursosActivity", device.Run("up"));
        }
    }
}
