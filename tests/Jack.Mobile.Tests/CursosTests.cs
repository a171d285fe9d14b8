/*
 * Drives a teacher's group screens through typed device commands and asserts on the screen text
 * each command returns. A test signs in, opens a group row, picks one of the group's screens, and
 * then swipes, clicks, types or flips switches. Widgets are addressed by view id, with "#n" giving
 * the row. "dialog X" picks a choice in the open dialog, and "menu X" picks an options-menu item.
 * Changes persist on the server, so any test that edits a value must restore it for the tests that
 * come after it.
 */
using System;
using Xunit;

namespace Jack.Mobile.Tests
{
    /// <summary>
    /// A teacher's groups, the group's grades pager with its attendance view, and the edit dialogs,
    /// signed in as marta.quintero. Tests that save put the value back, so the data stays as it was.
    /// </summary>
    public class CursosTests : DeviceTest
    {
        /// <summary>
        /// Signs in as the teacher, opens the group at the given row of the list and picks a choice.
        /// </summary>
        string Abrir(int grupo, string opcion)
        {
            // After sign-in the groups list is shown, so the row index chooses among this
            // teacher's groups in list order.
            SignIn("marta.quintero");
            // Tapping the row opens the dialog of screen choices. Its screen is dropped because
            // only the result of the choice matters.
            device.Run("item listaCursos " + grupo);
            return device.Run("dialog " + opcion);
        }

        [Fact]
        public void A_teacher_sees_her_groups_and_each_offers_its_screens()
        {
            // SignIn returns the screen the login leads to, which for a teacher is the groups
            // list.
            var screen = SignIn("marta.quintero");
            Assert.Contains("== CursosActivity", screen);
            Assert.Contains("listaCursos#0 (TextView) \"Matemáticas Básicas - Grupo 01\\nMatemáticas Básicas\\nLunes y miércoles de 7:00 a. m. a 9:00 a. m.\"", screen);
            Assert.Contains("listaCursos#1 (TextView) \"Estadística Descriptiva - Grupo 02\\nEstadística Descriptiva\\nMartes de 6:00 p. m. a 10:00 p. m.\"", screen);

            // The first group offers all three screens.
            Assert.Contains("items: [Notas del curso] [Notas e inasistencias por estudiante] [Asistencia por clase]", device.Run("item listaCursos 0"));
            // Back closes the choice dialog so that the second row can be tapped.
            device.Run("back");
            // Without attendance per class there are no class sessions to open.
            var opciones = device.Run("item listaCursos 1");
            Assert.Contains("items: [Notas del curso] [Notas e inasistencias por estudiante]", opciones);
            Assert.DoesNotContain("[Asistencia por clase]", opciones);
            // The per-student screen takes the group's name as its title.
            Assert.Contains("== EvaluacionesInasistenciaActivity: \"Estadística Descriptiva - Grupo 02\"", device.Run("dialog Notas e inasistencias por estudiante"));
        }

        [Fact]
        public void The_grades_pager_pages_through_the_students_and_a_locked_grade_says_why()
        {
            var screen = Abrir(0, "Notas del curso");
            // The pager opens on the first of five students.
            Assert.Contains("page 1 of 5", screen);
            Assert.Contains("nombreEstudiante (TextView) \"Laura Álvarez Ruiz\"", screen);
            Assert.Contains("observaciones (TextView) \"Participa activamente en clase.\"", screen);
            // Each grade label carries its weight in percent.
            Assert.Contains("fNota#0 (TextView) \"Primer corte (30%)\"", screen);
            Assert.Contains("fNota#1 (TextView) \"Quiz 1 (40%)\"", screen);
            // Editable cells are drawn with the Editable background.
            Assert.Contains("vNota#0 (TextView) \"4.5\" background drawable/Editable", screen);
            // The audit line stays hidden until the menu item turns it on.
            Assert.DoesNotContain("Modificado por", screen);

            // A left swipe moves to the next student.
            screen = device.Run("swipe viewpagerEvaluaciones left");
            Assert.Contains("nombreEstudiante (TextView) \"Carlos Andrés Benítez Gómez\"", screen);
            // Below NotaMinimaAprobacion in red; the locked cell has no edit background.
            Assert.Contains("vNota#1 (TextView) \"2.5\" color #FFC62828\n", screen);
            // Clicking the locked cell shows the reason as a toast and opens no edit dialog.
            screen = device.Run("click vNota#1");
            Assert.Contains("toast: La nota del taller está en revisión por coordinación académica.", screen);
            Assert.DoesNotContain("dialog:", screen);

            // The Auditoría item toggles: the first use shows the line, and the second use hides
            // it again.
            screen = device.Run("menu Auditoría");
            Assert.Contains("auditoria (TextView) \"Modificado por Coordinación Académica el 28/02/2024 04:40 PM\"", screen);
            Assert.DoesNotContain("Modificado por", device.Run("menu Auditoría"));
        }

        [Fact]
        public void The_attendance_view_saves_an_absence_with_its_justification()
        {
            Abrir(0, "Notas del curso");
            device.Run("swipe viewpagerEvaluaciones left");
            // Tapping the absence count on the second student opens the attendance view.
            var screen = device.Run("click inasistencias");
            Assert.Contains("inasistenciasInasistencias (TextView) \"0\"", screen);
            Assert.Contains("fNota#1 (TextView) \"Mié 07/02/2024 7:00 a. m. \"", screen);
            // A class closed by the coordination cannot be changed.
            Assert.Contains("switchAsistencia#0 (SwitchCompat) on (disabled)", screen);

            // Turning a switch off records an absence, which moves the count from 0 to 1 and
            // offers a justification link.
            screen = device.Run("check switchAsistencia#1 off");
            Assert.Contains("inasistenciasInasistencias (TextView) \"1\"", screen);
            Assert.Contains("txtAsistencia#1 (TextView) \"No asistió\"", screen);
            Assert.Contains("linkJustificacion (TextView) \"Agregar justificación\"", screen);

            device.Run("click linkJustificacion");
            // An empty justification is refused and the dialog stays open.
            Assert.Contains("toast: El campo de justificación es requerido", device.Run("click edit_observacion_btn"));
            device.Run("type edit_observacion_msg Cita odontológica");
            screen = device.Run("click edit_observacion_btn");
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("txtJustificacion (TextView) \"Cita odontológica\"", screen);

            // Turning the switch back on removes the absence and leaves the data as it was found.
            screen = device.Run("check switchAsistencia#1 on");
            Assert.Contains("inasistenciasInasistencias (TextView) \"0\"", screen);
            Assert.Contains("txtAsistencia#1 (TextView) \"Asistió\"", screen);
            // Back returns to the grades.
            Assert.Contains("detalleNotas (LinearLayout)", device.Run("back"));
        }

        [Fact]
        public void Back_from_the_attendance_view_counts_the_recorded_absence()
        {
            Abrir(0, "Notas del curso");
            device.Run("swipe viewpagerEvaluaciones left");
            device.Run("click inasistencias");
            device.Run("check switchAsistencia#1 off");
            // Back on the grades page, the count shows the absence saved in the attendance view.
            Assert.Contains("inasistencias (TextView) \"1\"", device.Run("back"));

            // These steps restore the attendance so that the other tests find the count as before.
            device.Run("click inasistencias");
            device.Run("check switchAsistencia#1 on");
            device.Run("back");
        }

        [Fact]
        public void A_save_that_cancels_the_student_locks_her_cells_at_once()
        {
            // Isabella has 7 of the 8 absences that cancel; no other test uses her.
            Abrir(1, "Notas del curso");
            device.Run("swipe viewpagerEvaluaciones left");
            device.Run("click inasistencias");
            // Here the absence field takes the new total, not an increase.
            device.Run("type editarNotaEdtNota 8");
            var screen = device.Run("click dialogBtnGuardar");
            // After the save, the first grade cell takes the same color value used for the failing
            // grade, without reopening the page.
            Assert.Contains("vNota#0 (TextView) \"2.8\" color #FFC62828\n", screen);
            // Clicking the count again opens no dialog, because the student's cells are now
            // locked.
            Assert.DoesNotContain("dialog:", device.Run("click inasistencias"));
        }

        [Fact]
        public void A_group_without_students_closes_the_grades_pager()
        {
            // This teacher's first group has no active students.
            SignIn("elena.rios");
            device.Run("item listaCursos 0");
            var screen = device.Run("dialog Notas del curso");
            Assert.Contains("toast: El curso actual no tiene estudiantes activos en el momento", screen);
            // The pager closes, and the toast is shown over the groups list.
            Assert.Contains("== CursosActivity", screen);
        }

        [Fact]
        public void A_saved_grade_redraws_its_group_average_and_audit_line()
        {
            Abrir(0, "Notas del curso");
            device.Run("swipe viewpagerEvaluaciones left");
            device.Run("swipe viewpagerEvaluaciones left");
            // The audit line is switched on before the edit so that the new audit entry can be
            // checked after the save.
            device.Run("menu Auditoría");
            var screen = device.Run("click vNota#2");
            Assert.Contains("editarNotaTvName (TextView) \"Quiz 2\"", screen);
            // The edit dialog opens with the concept name and the current value already filled in.
            Assert.Contains("editarNotaEdtNota (EditText) [edit] \"3.2\"", screen);

            device.Run("type editarNotaEdtNota 4.2");
            screen = device.Run("click dialogBtnGuardar");
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("nombreEstudiante (TextView) \"Julián Castro Pérez\"", screen);
            Assert.Contains("vNota#2 (TextView) \"4.2\"", screen);
            // The average for group row 1 is recomputed: 3.6 after saving 4.2, and 3.1 after
            // restoring 3.2.
            Assert.Contains("promedio#1 (TextView) \"3.6\"", screen);
            // Only the day is compared, because the saved time of day cannot be known in advance.
            Assert.Contains("(TextView) \"Modificado por Marta Quintero López el " + DateTime.Now.ToString("dd/MM/yyyy"), screen);

            // The grade is put back to 3.2 so that the shared data stays as it was.
            device.Run("click vNota#2");
            device.Run("type editarNotaEdtNota 3.2");
            Assert.Contains("promedio#1 (TextView) \"3.1\"", device.Run("click dialogBtnGuardar"));
        }

        [Fact]
        public void A_grade_out_of_range_or_with_too_many_decimals_is_refused()
        {
            Abrir(0, "Notas del curso");
            device.Run("click vNota#0");
            // The range message appears as soon as the value is typed, before any save.
            Assert.Contains("dialogMsg (TextView) \"El valor debe estar entre 0.0 y 5.0\"", device.Run("type editarNotaEdtNota 5.5"));
            var screen = device.Run("click dialogBtnGuardar");
            // Saving an out-of-range value keeps the dialog open, and the cell keeps 4.5.
            Assert.Contains("dialogMsg (TextView) \"El valor debe estar entre 0.0 y 5.0\"", screen);
            Assert.Contains("vNota#0 (TextView) \"4.5\"", screen);
            // One decimal place is the most allowed, so 4.25 is refused in the same way.
            Assert.Contains("dialogMsg (TextView) \"La nota puede tener máximo 1 decimal\"", device.Run("type editarNotaEdtNota 4.25"));
            Assert.Contains("dialogMsg (TextView) \"La nota puede tener máximo 1 decimal\"", device.Run("click dialogBtnGuardar"));
        }

        [Fact]
        public void Observations_save_and_show_on_the_page()
        {
            Abrir(0, "Notas del curso");
            device.Run("swipe viewpagerEvaluaciones left");
            // A long student name is cut short with an ellipsis in the dialog title.
            Assert.Contains("editarObsTvName (TextView) \"Carlos Andrés Beníte...\"", device.Run("click btnObservaciones"));
            device.Run("type editarObsEdtNota Debe entregar el taller pendiente.");
            var screen = device.Run("click dialogBtnGuardar");
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("observaciones (TextView) \"Debe entregar el taller pendiente.\"", screen);

            device.Run("click btnObservaciones");
            // Typing nothing clears the observation, and an empty observation is saved as empty
            // text.
            device.Run("type editarObsEdtNota ");
            Assert.Contains("observaciones (TextView) \"\"", device.Run("click dialogBtnGuardar"));
        }

        [Fact]
        public void The_absence_total_takes_whole_numbers_only_and_saves()
        {
            var screen = Abrir(1, "Notas del curso");
            Assert.Contains("nombreEstudiante (TextView) \"Mateo García López\"", screen);
            // This student starts with 2 absences, and the test puts that value back at the end.
            Assert.Contains("inasistencias (TextView) \"2\"", screen);
            Assert.Contains("editarNotaTvName (TextView) \"Inasistencias\"", device.Run("click inasistencias"));
            Assert.Contains("dialogMsg (TextView) \"El valor debe ser un número entero\"", device.Run("type editarNotaEdtNota 2.5"));
            // Saving a non-integer leaves the dialog open.
            Assert.Contains("dialog:", device.Run("click dialogBtnGuardar"));

            device.Run("type editarNotaEdtNota 3");
            screen = device.Run("click dialogBtnGuardar");
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("inasistencias (TextView) \"3\"", screen);

            device.Run("click inasistencias");
            // The count is restored from 3 to 2.
            device.Run("type editarNotaEdtNota 2");
            Assert.Contains("inasistencias (TextView) \"2\"", device.Run("click dialogBtnGuardar"));
        }

        [Fact]
        public void The_non_formalized_students_of_a_group_are_listed_and_up_closes_them()
        {
            Abrir(0, "Notas del curso");
            // This menu item opens a separate list of the group's non-formalized students.
            var screen = device.Run("menu Estudiantes no formalizados");
            Assert.Contains("== EstudiantesNoFormalizadosActivity", screen);
            Assert.Contains("itemEstudianteNoFormalizado_Nombre#0 (TextView) \"Tomás Vargas Peña\"", screen);
            // Each row shows the document type and number, then two spaces, a dash and two more
            // spaces, then the code.
            Assert.Contains("itemEstudianteNoFormalizado_Id#0 (TextView) \"CC 1020456789  -  Cód. 20241050\"", screen);
            Assert.Contains("itemEstudianteNoFormalizado_Id#1 (TextView) \"TI 1098765432  -  Cód. 20241051\"", screen);
            // Up returns to the grades pager, not to the groups list.
            Assert.Contains("== EvaluacionesDetalleActivity", device.Run("up"));
        }
    }
}
