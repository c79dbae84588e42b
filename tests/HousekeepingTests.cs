/*
 * Tests the housekeeping pages. Camareria gives a session logged in as the default user with
 * Camarería open. The first three tests drive the screens and check the stub's rooms, cleanings
 * and incidents. The last test works on CamarInViewModel directly: GetUninitializedObject skips
 * the constructor, Field sets a private list, and reflection calls the private LoadRoomActivity.
 * The test then checks how rows are merged per room and which state icon each row shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using IntranetStub;
using myOrder.Domain;
using myOrder.ViewModels;
using Xunit;

namespace myOrder.Tests
{
    /// <summary>Assign cleaning, report a room cleaned and log incidents, from Camarería.</summary>
    public class HousekeepingTests
    {
        static DeviceSession Camareria()
        {
            var s = new DeviceSession();
            s.Login();
            s.Run("menu Camarería");
            return s;
        }

        [Fact]
        public void ADirtyRoomGoesToAFreeHousekeeperAndABusyOneIsRefused()
        {
            using var s = Camareria();
            Assert.Contains("ALERT Habitacion sin asignar", s.Run("tap 104 Asignar"));
            s.Run("pick 3 Todos");
            Assert.Contains("ALERT Por favor, seleccione un camarero válido", s.Run("tap 104 Asignar"));
            s.Run("pick 3 Luis Pérez");
            Assert.Contains("ALERT Camarero ocupado", s.Run("tap 104 Asignar"));
            s.Run("pick 3 Ana Gómez");
            s.Run("answer Si");
            var screen = s.Run("tap 104 Asignar");

            Assert.Contains("ALERT Asignado correctamente", screen);
            Assert.DoesNotContain("row: 104", screen);
            var cleaning = s.State.OpenCleaningOf(104);
            // The open cleaning of room 104 records housekeeper 1 and labour 1.
            Assert.Equal((1, 1), (cleaning.Camarero, cleaning.Labor));
            Assert.Contains("row: 104 | Jacuzzi | Ana Gómez", s.Run("tab SALIDA"));
        }

        [Fact]
        public void AReportedRoomWaitsForSupervision()
        {
            using var s = Camareria();
            s.Run("tab SALIDA");
            // Filtering by the first housekeeper hides 203, so the room is assigned to the other
            // one.
            Assert.DoesNotContain("row: 203", s.Run("pick 1 Ana Gómez"));
            s.Run("pick 1 Luis Pérez");
            // Only one answer is given, so the report is confirmed but the incidents question
            // opens no page. The next test answers twice and reaches NovedadPage.
            s.Run("answer Si");
            var screen = s.Run("tap 203 Reportar");

            Assert.Contains("ALERT : ¿Desea registrar novedades? [Si/No]", screen);
            Assert.Contains("ALERT Guardado: Se asignó correctamente", screen);
            Assert.DoesNotContain("row: 203", screen);
            Assert.Equal(RoomState.Supervision, s.State.Room(203).State);
            Assert.Empty(s.State.Room(203).Novedades);
        }

        [Fact]
        public void TheListedIncidentsAreReportedWithTheRoom()
        {
            using var s = Camareria();
            s.Run("tab SALIDA");
            s.Run("answer Si");
            s.Run("answer Si");
            Assert.Contains("== NovedadPage", s.Run("tap 203 Reportar"));
            // The + button checks in order: first an incident type is needed, then an observation.
            Assert.Contains("seleccione una novedad", s.Run("tap +"));
            s.Run("pick 1 Daños");
            s.Run("pick 2 Bombillo fundido");
            Assert.Contains("proporcione una observación", s.Run("tap +"));
            // The second Grifo goteando entry has a different note but is still refused as
            // existing. A type can be listed only once, whatever its note.
            foreach (var (type, note) in new[] { ("Bombillo fundido", "Sin luz"), ("Grifo goteando", "Gotea"), ("Grifo goteando", "otra") })
            {
                s.Run("pick 2 " + type);
                s.Run("type 1 " + note);
                s.Run("tap +");
            }
            Assert.Contains("ALERT Novedad existente", s.Device.Alerts.Last());
            s.Run("pick 1 Faltantes");
            s.Run("pick 2 Falta toalla");
            s.Run("type 1 Solo una");
            s.Run("tap +");
            // The x on a row removes it, so only the bulb and towel incidents are saved, in the
            // order they were added.
            Assert.DoesNotContain("row: Grifo goteando", s.Run("tap Grifo goteando x"));
            s.Run("answer Si");

            Assert.Contains("ALERT Reportado", s.Run("tap GUARDAR"));
            Assert.Equal(RoomState.Supervision, s.State.Room(203).State);
            Assert.Equal(new[] { "Bombillo fundido Sin luz", "Falta toalla Solo una" },
                s.State.Room(203).Novedades.Select(n => n.nameNovedad + " " + n.observacion));
        }

        [Fact]
        public void RoomRowsAreOnePerRoomPreferringTheReturnedOneWithTheirStateIcon()
        {
            // The rows build timers through the platform, so a device runs meanwhile.
            using var s = new DeviceSession();
            // Every row gets an Actividad, so loading never meets a null activity.
            Habita Row(int mesa, bool? devuelta, string suite) =>
                new Habita { idMesa = mesa, devuelta = devuelta, NameSuite = suite, Actividad = new KeyValue { id = 1 } };
            // The constructor is skipped, so only the list set through Field is present.
            var camarIn = (CamarInViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CamarInViewModel));
            // Rooms 1 and 2 each appear twice, and room 3 has no returned flag.
            Field(camarIn, "lstHabSucias", new List<Habita>
            {
                Row(2, false, "a"), Row(1, false, "plain"), Row(1, true, "returned"), Row(2, false, "b"), Row(3, null, "new"),
            });
            typeof(CamarInViewModel).GetMethod("LoadRoomActivity", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(camarIn, null);

            // One row is kept per room, here ordered 1, 2, 3. For room 1 the returned row wins
            // over the plain one. For room 2, where neither is returned, the first listed row is
            // kept. Only the returned row gets viewDetail.
            Assert.Equal(new[] { "1 returned True", "2 a False", "3 new False" },
                camarIn.HabSucias.Select(h => $"{h.idMesa} {h.NameSuite} {h.viewDetail}"));
            Assert.True(camarIn.HabSucias[0].imgRetoque);
            var changed = new List<string>();
            ((INotifyPropertyChanged)camarIn.HabSucias[1]).PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            // selectEstado raises PropertyChanged for imgSucia, so bound icons refresh.
            camarIn.HabSucias[1].selectEstado();
            Assert.Contains(nameof(subCamarInViewModel.imgSucia), changed);

            var yesterday = DateTime.Now.AddDays(-1);
            string Icon(bool? devuelta, int estado, DateTime sale)
            {
                var h = new subCamarInViewModel { devuelta = devuelta, idEstado = estado, FechaSale = sale };
                h.selectEstado();
                // Flag order is Retoque, Arreglo, Sucia, CInn, COut, Mto. The " null" suffix would
                // show that devuelta stayed null. The second case expects no suffix, so
                // selectEstado replaces a null devuelta.
                var on = new[] { h.imgRetoque, h.imgArreglo, h.imgSucia, h.imgCInn, h.imgCOut, h.imgMto };
                return string.Join("", on.Select(b => b ? "1" : "0")) + (h.devuelta == null ? " null" : "");
            }
            // Traced results: a returned row gives Retoque; no returned flag with state 2 gives
            // CInn; state 3 today gives COut, but from yesterday gives Mto; state 4 from yesterday
            // gives Sucia.
            Assert.Equal("100000", Icon(true, 2, DateTime.Now));
            Assert.Equal("000100", Icon(null, 2, DateTime.Now));
            Assert.Equal("000010", Icon(false, 3, DateTime.Now));
            Assert.Equal("000001", Icon(false, 3, yesterday));
            Assert.Equal("001000", Icon(false, 4, yesterday));
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a wrong name ends in a
        /// NullReferenceException here.
        /// </summary>
        static void Field(object o, string name, object value) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }
}
