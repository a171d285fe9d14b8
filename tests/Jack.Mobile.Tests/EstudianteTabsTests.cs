/*
 * Tests one student's grade and attendance tabs, reached through a group's per-student screen and
 * a spinner of that group's students. Tab 0 holds the grades and tab 1 the attendance. The grades
 * tab shows each evaluation group as a row with its grades inside. An id such as vNotaDetalle#1 is
 * the first grade of group 1, and #1.1 is the next grade in that group. Tests that save restore
 * the value afterwards. The restored figures matter to other tests: an overall average of 3.39 is
 * asserted both here and after a restore.
 */
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// One student's grade and attendance tabs, signed in as marta.quintero, mostly on students
    /// other than the first. Tests that save put the value back, so the data stays as it was.
    /// </summary>
    public class EstudianteTabsTests : DeviceTest
    {
        /// <summary>
        /// Opens "Notas e inasistencias por estudiante" of the group at the given row and picks the
        /// student at the given position of the picker.
        /// </summary>
        string Estudiante(int grupo, int estudiante)
        {
            SignIn("marta.quintero");
            device.Run("item listaCursos " + grupo);
            device.Run("dialog Notas e inasistencias por estudiante");
            // The spinner is chosen by index, and the returned screen is the one for that student.
            return device.Run("select spinnerEstudiantes " + estudiante);
        }

        [Fact]
        public void The_picker_lists_the_students_and_another_choice_shows_its_tabs()
        {
            var screen = Estudiante(0, 0);
            // The spinner lists all five students of the group, and the first is selected at the
            // start.
            Assert.Contains("spinnerEstudiantes (Spinner) \"Laura Álvarez Ruiz\" of 5: Laura Álvarez Ruiz | Carlos Andrés Benítez Gómez | Julián Castro Pérez | Valentina Díaz Morales | Santiago Escobar López", screen);
            Assert.Contains("tabs#0 (TabView) \"Notas\" (selected)", screen);
            Assert.Contains("observaciones (TextView) \"Participa activamente en clase.\"", screen);

            // A spinner can also be selected by its text.
            screen = device.Run("select spinnerEstudiantes Julián Castro Pérez");
            Assert.Contains("observaciones (TextView) \"Tiene tres inasistencias; está a una del límite.\"", screen);
            // The overall average is shown with two decimals, while group averages show one.
            Assert.Contains("promedio (TextView) \"3.39\" color #FF3C763D", screen);
            screen = device.Run("click tabs#1");
            Assert.Contains("inasistenciasInasistencias (TextView) \"3\"", screen);
            // Attendance row 1 holds the justified absence.
            Assert.Contains("evTextJust#1 (TextView) \"Incapacidad médica\"", screen);
        }

        [Fact]
        public void A_grade_saved_in_the_tab_redraws_the_cell_its_group_and_the_average()
        {
            // Each group is a row of the list, with its grades inside it.
            var screen = Estudiante(0, 2);
            Assert.Contains("notas_lst#1 (LinearLayout)", screen);
            Assert.Contains("vConceptoDetalle#1 (TextView) \"Segundo corte \"", screen);
            Assert.Contains("vNotaAgrup#1 (TextView) \"3.1\"", screen);
            // vNotaDetalle#1, the first grade of group 1, is Quiz 2.
            Assert.Contains("editarNotaTvName (TextView) \"Quiz 2\"", device.Run("click vNotaDetalle#1"));
            device.Run("type editarNotaEdtNota 4.2");
            screen = device.Run("click dialogBtnGuardar");
            Assert.Contains("vNotaDetalle#1 (TextView) \"4.2\"", screen);
            // The other grade in the group stays at 3.0.
            Assert.Contains("vNotaDetalle#1.1 (TextView) \"3.0\"", screen);
            // The group average moves from 3.1 to 3.6, and the overall average from 3.39 to 3.64.
            Assert.Contains("vNotaAgrup#1 (TextView) \"3.6\"", screen);
            Assert.Contains("promedio (TextView) \"3.64\"", screen);

            device.Run("click vNotaDetalle#1");
            device.Run("type editarNotaEdtNota 3.2");
            // Restoring 3.2 brings the overall average back to 3.39, the value the picker test
            // expects.
            Assert.Contains("promedio (TextView) \"3.39\"", device.Run("click dialogBtnGuardar"));
        }

        [Fact]
        public void Back_on_the_grades_tab_each_grade_shows_once_and_a_locked_one_says_why()
        {
            Estudiante(0, 1);
            device.Run("click tabs#1");
            // Going to the attendance tab and back redraws the grades tab.
            var screen = device.Run("click tabs#0");
            Assert.Contains("vConceptoDetalle#0.2 (TextView) \"Taller 1 \"", screen);
            // The absence of #0.3 means group 0 still shows exactly three grades, none listed
            // twice.
            Assert.DoesNotContain("vConceptoDetalle#0.3", screen);
            Assert.Contains("vConceptoDetalle#1 (TextView) \"Segundo corte \"", screen);
            Assert.Contains("vNotaDetalle#0.1 (TextView) \"2.5\" color #FFA94442\n", screen);
            // A locked grade gives the same toast as in the pager.
            Assert.Contains("toast: La nota del taller está en revisión por coordinación académica.", device.Run("click vNotaDetalle#0.1"));
        }

        [Fact]
        public void Observations_and_the_absence_total_save_from_the_tab()
        {
            var screen = Estudiante(1, 2);
            // The third student of the second group starts with 0 absences.
            Assert.Contains("inasistencias (TextView) \"0\"", screen);
            device.Run("click evaluacion_observaciones_editar");
            device.Run("type editarObsEdtNota Excelente desempeño.");
            Assert.Contains("observaciones (TextView) \"Excelente desempeño.\"", device.Run("click dialogBtnGuardar"));
            device.Run("click evaluacion_observaciones_editar");
            device.Run("type editarObsEdtNota ");
            // The observation is cleared again, so the student is left as found.
            Assert.Contains("observaciones (TextView) \"\"", device.Run("click dialogBtnGuardar"));

            device.Run("click evaluacion_tab_inasistencias");
            // The absence total has to be a whole number.
            Assert.Contains("dialogMsg (TextView) \"El valor debe ser un número entero\"", device.Run("type editarNotaEdtNota 1.5"));
            device.Run("type editarNotaEdtNota 1");
            Assert.Contains("inasistencias (TextView) \"1\"", device.Run("click dialogBtnGuardar"));
            device.Run("click evaluacion_tab_inasistencias");
            device.Run("type editarNotaEdtNota 0");
            // The total is saved as 1 and then put back to 0.
            Assert.Contains("inasistencias (TextView) \"0\"", device.Run("click dialogBtnGuardar"));

            device.Run("select spinnerEstudiantes 3");
            // For the fourth student of this group the absence total cannot be edited, and a toast
            // says so.
            Assert.Contains("toast: Inasistencia no modificable", device.Run("click evaluacion_tab_inasistencias"));
        }

        [Fact]
        public void A_justification_is_edited_removed_and_added_from_the_attendance_tab()
        {
            Estudiante(0, 0);
            device.Run("click tabs#1");
            // The options of attendance row 2 open a popup with Editar and Eliminar.
            Assert.Contains("popup menu: [Editar] [Eliminar]", device.Run("click evBtnOptions#2"));
            device.Run("dialog Editar");
            device.Run("type edit_observacion_msg ");
            // An empty edit is refused just as an empty new justification is.
            Assert.Contains("toast: El campo de justificación es requerido", device.Run("click edit_observacion_btn"));
            device.Run("type edit_observacion_msg Cita médica de control");
            Assert.Contains("evTextJust#2 (TextView) \"Cita médica de control\"", device.Run("click edit_observacion_btn"));

            device.Run("click evBtnOptions#2");
            var screen = device.Run("dialog Eliminar");
            Assert.Contains("evBtnJust#2 (TextView) \"Agregar justificación\"", screen);
            // Deleting the justification keeps the absence itself, so the count stays at 1 and the
            // add link comes back.
            Assert.Contains("inasistenciasInasistencias (TextView) \"1\"", screen);

            device.Run("click evBtnJust#2");
            device.Run("type edit_observacion_msg Cita médica");
            // Adding the justification again restores the text the row had at the start.
            Assert.Contains("evTextJust#2 (TextView) \"Cita médica\"", device.Run("click edit_observacion_btn"));
        }

        [Fact]
        public void Deleting_a_justification_that_would_cancel_asks_and_declining_keeps_the_student()
        {
            // Julián's justified absence is the one that keeps him under the limit.
            Estudiante(0, 2);
            device.Run("click tabs#1");
            device.Run("click evBtnOptions#1");
            // Deleting this justification would cancel the student, so a confirmation is shown
            // first.
            Assert.Contains("dialog: \"Cancelación por Inasistencia\"", device.Run("dialog Eliminar"));
            // Cancelar keeps the justification in place.
            Assert.Contains("evTextJust#1 (TextView) \"Incapacidad médica\"", device.Run("dialog Cancelar"));

            // A later present mark is not taken as the declined cancellation.
            var screen = device.Run("check evSwitchAsis#4 on");
            Assert.Contains("evTextAsis#4 (TextView) \"Asistió\"", screen);
            Assert.DoesNotContain("Cancelado por inasistencia", screen);
            // Row 4 is set back to absent to restore the data.
            device.Run("check evSwitchAsis#4 off");
        }

        [Fact]
        public void An_absence_that_would_cancel_asks_first_and_declining_keeps_the_student()
        {
            Estudiante(0, 2);
            device.Run("click tabs#1");
            var screen = device.Run("check evSwitchAsis#2 off");
            // With 3 absences one more would cancel, so the dialog appears before anything is
            // saved.
            Assert.Contains("dialog: \"Cancelación por Inasistencia\" Al ingresar esta inasistencia se le cancelará el curso al estudiante ¿Desea Continuar?", screen);
            screen = device.Run("dialog Cancelar");
            Assert.Contains("evSwitchAsis#2 (SwitchCompat) on", screen);
            // Declining turns the switch back on, and the count stays at 3.
            Assert.Contains("inasistenciasInasistencias (TextView) \"3\"", screen);

            // A later save after declining does not mark the student cancelled.
            screen = device.Run("check evSwitchAsis#4 on");
            // Marking row 4 present drops the count to 2.
            Assert.Contains("inasistenciasInasistencias (TextView) \"2\"", screen);
            Assert.Contains("evTextAsis#4 (TextView) \"Asistió\"", screen);
            Assert.DoesNotContain("Cancelado por inasistencia", screen);

            screen = device.Run("check evSwitchAsis#4 off");
            // Going from 2 back to 3 absences does not reach the limit, so no dialog appears and
            // the data returns to its starting state.
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("inasistenciasInasistencias (TextView) \"3\"", screen);
        }

        [Fact]
        public void A_cancelled_student_shows_cancelado_por_inasistencia_and_no_switches()
        {
            var screen = Estudiante(0, 3);
            // A cancelled student's average shows as 0.00.
            Assert.Contains("promedio (TextView) \"0.00\" color #FFA94442", screen);
            screen = device.Run("click tabs#1");
            Assert.Contains("evTextJust#0 (TextView) \"Cancelado por inasistencia\"", screen);
            // The attendance tab shows no switches for a cancelled student, so nothing can be
            // changed there.
            Assert.DoesNotContain("evSwitchAsis", screen);
        }
    }
}
