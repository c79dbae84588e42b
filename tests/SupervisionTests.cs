/*
 * Runs the supervision screens end to end through a scripted DeviceSession, whose text commands
 * ("tap", "pick", "toggle", "answer") return the rendered screen. Assertions check both the screen
 * text and the session's room state. A fit room ends Free with a lights command, a failed item
 * sends it back Dirty with that item as cause, and a reported incident puts it in Maintenance. The
 * traceability search is also covered. The last test drives the view model's random checklist draw
 * directly, without a session.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using IntranetStub;
using myOrder.Domain;
using myOrder.ViewModels;
using Xunit;

namespace myOrder.Tests
{
    /// <summary>Supervise a room and look up traceability, from Supervisión.</summary>
    public class SupervisionTests
    {
        /// <summary>
        /// Builds a logged-in session on the Supervisión menu; any room ids passed are first put in
        /// the Supervision state too, so they can be supervised alongside 204.
        /// </summary>
        static DeviceSession Supervision(params int[] alsoWaiting)
        {
            var s = new DeviceSession();
            // The rooms change under a lock on s.State, and before Login, so they are already
            // waiting when the menu opens.
            lock (s.State) foreach (var id in alsoWaiting) s.State.Room(id).State = RoomState.Supervision;
            s.Login();
            s.Run("menu Supervisión");
            return s;
        }

        [Fact]
        public void AFitRoomIsFreedAfterItsLightsWentOn()
        {
            using var s = Supervision();
            var screen = s.Run("tap 204 Supervisar");
            // The checklist for 204 shows three question rows, counted by the "\n  row: " prefix.
            Assert.Equal(3, Regex.Matches(screen, @"\n  row: ").Count);
            // Picking the first row's own question again is rejected with an already-in-list
            // alert, so the checklist keeps its three questions.
            Assert.Contains("ALERT Alerta: La pregunta ya está en la lista",
                s.Run("pick 1 " + Regex.Match(screen, @"\n  row: (.+)\r?\n").Groups[1].Value.Trim()));
            s.Run("answer Si");

            Assert.Contains("ALERT Guardado correctamente", s.Run("tap GUARDAR"));
            Assert.Equal(RoomState.Free, s.State.Room(204).State);
            Assert.Contains(s.State.Commands, c => c.Kind == "Luces" && c.Room == 204);
        }

        [Fact]
        public void ARoomFailingAnItemComesBackReturnedWithItsCause()
        {
            using var s = Supervision();
            // Captures the question text on the row just above "switch 3", which is the item
            // failed below.
            var item = Regex.Match(s.Run("tap 204 Supervisar"), @"\n  row: (.+)\r?\n\s+switch 3").Groups[1].Value.Trim();
            s.Run("toggle 3");
            s.Run("answer Si");
            s.Run("tap GUARDAR");
            var screen = s.Run("menu Camarería");

            // Camarería lists 204 for a touch-up ("Retoque") with the failed item as its cause.
            Assert.Matches($"row: 204 \\| Presidencial \\| Retoque .*\\| {item}", screen);
            Assert.Equal((RoomState.Dirty, true, item), (s.State.Room(204).State, s.State.Room(204).Devuelta, s.State.Room(204).CauDevuelta));
        }

        [Fact]
        public void AptaOffFailsTheRoomAndMaintenanceGoesOnToItsIncidents()
        {
            // Room 104 is waiting as well, so one run can fail 104 and then send 204 to
            // maintenance.
            using var s = Supervision(104);
            s.Run("tap 104 Supervisar");
            // Toggling the first switch on 104 fails the whole room; the cause recorded is "No
            // apta".
            s.Run("toggle 1");
            s.Run("answer Si");
            s.Run("tap GUARDAR");
            s.Run("tap 204 Supervisar");
            s.Run("toggle 2");
            s.Run("answer Si");
            // Failing the second item on 204 opens the incident page instead of saving straight
            // away.
            Assert.Contains("== NovedadPage", s.Run("tap GUARDAR"));
            s.Run("pick 2 Bombillo fundido");
            s.Run("type 1 Sin luz");
            s.Run("tap +");
            s.Run("answer Si");

            Assert.Contains("ALERT Guardado correctamente", s.Run("tap GUARDAR"));
            Assert.Equal((RoomState.Dirty, "No apta"), (s.State.Room(104).State, s.State.Room(104).CauDevuelta));
            Assert.Equal(RoomState.Maintenance, s.State.Room(204).State);
            Assert.Equal("Bombillo fundido", s.State.Room(204).Novedades.Single().nameNovedad);
        }

        [Fact]
        public void TraceabilityListsTheDaysCleaningsAndSaysWhenThereAreNone()
        {
            using var s = Supervision();
            s.Run("tab Trazabilidad");
            s.Run("pick 1 Ana Gómez");
            var screen = s.Run("tap Buscar");

            Assert.Contains("row: Ana Gómez | 101 | Estándar | Limpieza", screen);
            Assert.Contains("row: Ana Gómez | 204 | Presidencial | Limpieza", screen);
            // Only the chosen person's cleanings are listed.
            Assert.DoesNotContain("Luis Pérez |", screen);
            // A date range with no cleanings makes Buscar show the no-records alert.
            s.Run("date 1 2020-01-01");
            s.Run("date 2 2020-01-02");
            Assert.Contains("ALERT : No se encontraron registros en las fechas seleccionadas", s.Run("tap Buscar"));
        }

        [Fact]
        public void TheChecklistDrawTakesTheLevelsCountOrTheWholeSmallerPool()
        {
            // Only question 1 is marked as met (cumple), so the assertions can tell whether that
            // flag survives the draw.
            List<PreguntaListaC> Pool(int n) => Enumerable.Range(1, n).Select(i => new PreguntaListaC { id = i, name = "P" + i, cumple = i == 1 }).ToList();
            // Per-level draw sizes: 2 for level 1, 3 for level 2, 5 for level 3.
            var counts = new List<PreguntaListaC> { new PreguntaListaC { cantidadB = 2, cantidadM = 3, cantidadA = 5 } };
            SupervisionViewModel Draw(List<PreguntaListaC> pool, double nivel)
            {
                // Creates the view model without running its constructor; the two private fields
                // and MyNivel are then set by hand through reflection.
                var vm = (SupervisionViewModel)RuntimeHelpers.GetUninitializedObject(typeof(SupervisionViewModel));
                foreach (var (name, value) in new (string, object)[] { ("lstPreguntas", pool), ("lsPregXNivel", counts) })
                    typeof(SupervisionViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, value);
                vm.MyNivel = nivel;
                return vm;
            }

            foreach (var (nivel, size) in new[] { (1, 2), (2, 3), (3, 5) })
            {
                var drawn = Draw(Pool(10), nivel).PreguntasRandom;
                Assert.Equal(size, drawn.Select(p => p.id).Distinct().Count());
                // With a pool of 10, every drawn question has cumple false.
                Assert.All(drawn, p => Assert.False(p.cumple));
            }
            // When the pool (2) is smaller than the level's count (5), the whole pool comes back
            // in order with its flags kept.
            Assert.Equal(new[] { "1 True", "2 False" }, Draw(Pool(2), 3).PreguntasRandom.Select(p => $"{p.id} {p.cumple}"));
            // A level of 2.5 matches none of 1, 2 or 3, so no list is drawn.
            Assert.Null(Draw(Pool(10), 2.5).PreguntasRandom);
        }
    }
}
