/*
 * Drives the headless device through room check-in and billing, checking both the screen text that
 * each command returns and the stub server's state. CheckInPage builds a session in which the
 * hidden check-in option has been made visible through setup, the default user is logged in and
 * that page is open. BillingOf goes on from there: it registers one room with its default service
 * and fails at once unless the billing page opens. Each test owns its session through using, so
 * the server and device are stopped at the end. The tests give a confirmation answer before the
 * tap that raises the question.
 */
using System.Linq;
using IntranetStub;
using myOrder.ViewModels;
using Xunit;

namespace myOrder.Tests
{
    /// <summary>Room check-in and billing, with "Registro Habitación" made visible in setup.</summary>
    public class CheckInBillingTests
    {
        /// <summary>
        /// ShowOption logs in as the setup user, saves the option as visible, restarts the device
        /// and logs in as the default user. The menu command then opens the page. The caller must
        /// dispose the returned session.
        /// </summary>
        static DeviceSession CheckInPage()
        {
            var s = new DeviceSession();
            s.ShowOption("Registro Habitación");
            s.Run("menu Registro Habitación");
            return s;
        }

        /// <summary>Registers the room (Torre A) with its default service; billing opens for it.</summary>
        static DeviceSession BillingOf(string room)
        {
            var s = CheckInPage();
            s.Run("tap " + room + " ✔");
            s.Run("answer Si");
            // Because of this check, a failed registration stops the test here, before any of its
            // billing steps run.
            Assert.Contains("== FacturacionPage", s.Run("tap REGISTRAR"));
            return s;
        }

        [Fact]
        public void AFreeRoomIsRegisteredLeavesTheFreeListAndKeepsItsOrderNumber()
        {
            using var s = CheckInPage();
            Assert.Contains("row: 201 | Jacuzzi | [✔]", s.Run("swipe 1"));
            // With no default service, the service picker starts empty ("-"). That is what makes
            // the "Seleccione un servicio" refusal below reachable.
            s.State.Services.ForEach(x => x.IsDefault = false);
            var page = s.Run("tap 201 ✔");
            Assert.Contains("picker 1 \"Seleccione tipo de servicio\": - | items: Rato 3 horas $60000, Noche $110000", page);
            Assert.Contains("picker 2 \"Seleccione vehiculo\": Carro", page);
            Assert.Contains("carousel 1: position 0 of 2", page);
            Assert.Contains("picker 3 \"Seleccione Tarjeta\": - | items: TJ-0001, TJ-0002, TJ-0003", page);
            s.Run("answer Si");
            Assert.Contains("ALERT : Seleccione un servicio.", s.Run("tap REGISTRAR"));
            s.Run("pick Seleccione tipo de servicio Noche $110000");
            s.Run("answer Si");
            var screen = s.Run("tap REGISTRAR");

            // The screen shows both questions, so the registration was confirmed before the
            // charges question was asked.
            Assert.Contains("ALERT : ¿Desea registrar Habitación 201 ?", screen);
            Assert.Contains("ALERT : ¿Desea agregar cargos? [Si/No]", screen);
            Assert.Contains("picker 1 \"Habitación\": 201", screen);
            var order = s.State.OpenOrderOf(201);
            // The open order holds service 2 with the Noche price, 110000, as its total.
            Assert.Equal((2, 110000m), (order.Service, order.Total));
            // The app-wide MainViewModel instance must carry the same order number as the order in
            // the stub.
            Assert.Equal(order.No, MainViewModel.GetInstance().gOrdenPedido);
            Assert.DoesNotContain("row: 201", s.Run("tap Cancelar"));
            // The server's free-room query for zone 2 must also leave the room out, not just the
            // page's list.
            Assert.DoesNotContain("\"idMesa\":201", s.Get("/api/GetHabsDispo?idZona=2"));
        }

        [Fact]
        public void ARoomIsBilledWithCashAndCardAndThenWaitsForCleaning()
        {
            using var s = BillingOf("102");
            // Saving with no payment rows is refused before any amount check.
            Assert.Contains("ALERT Ingrese pagos.", s.Run("tap Guardar"));
            s.Run("pick Forma de pago Tarjeta débito");
            s.Run("type Valor 40000");
            s.Run("tap Agregar");
            // 40000 by debit card alone does not reach the pending value.
            Assert.Contains("ALERT : Los pagos no cubren el valor pendiente.", s.Run("tap Guardar"));
            s.Run("select Tarjeta débito");
            Assert.DoesNotContain("row: Tarjeta débito", s.Run("tap Eliminar"));
            // Bill10 adds 10000 in cash. C0 formats with the current culture and no decimals, so
            // the expected text follows whatever culture the test runs in.
            Assert.Contains($"row: Efectivo | {10000:C0}", s.Run("tap Bill10"));
            s.Run("pick Forma de pago Tarjeta débito");
            s.Run("type Valor 50000");
            s.Run("tap Agregar");
            // 10000 cash plus 50000 debit gives 60000, and this save is accepted.
            s.Run("answer Si");
            var screen = s.Run("tap Guardar");

            Assert.Contains("ALERT : Guardado correctamente", screen);
            Assert.Contains("== MasterDetailPage > HabsInitPage", screen);
            var order = s.State.Orders.Single(o => o.Room == 102);
            Assert.NotNull(order.Closed);
            // Payments are stored in the order they were added, as "form id, amount": 11 is cash
            // and 12 is debit.
            Assert.Equal(new[] { "11 10000", "12 50000" }, order.Payments.Select(p => $"{p.FrmPago.id} {p.Valor:0}"));
            // Closing the bill leaves the room dirty, and the server's dirty-room list for zone 1
            // includes it.
            Assert.Equal(RoomState.Dirty, s.State.Room(102).State);
            Assert.Contains("\"idMesa\":102", s.Get("/api/GetHabSucias?IdZona=1&IsAllRooms=false"));
        }

        [Fact]
        public void ChangeIsGivenOnlyFromFormsThatAllowIt()
        {
            using var s = BillingOf("101");
            s.Run("pick Forma de pago Tarjeta crédito");
            s.Run("type Valor 50000");
            s.Run("tap Agregar");
            // 50000 on the credit card alone is refused because that form cannot return change.
            // Split as 30000 by card and 20000 in cash, the same total is accepted, so the change
            // can come from the cash row.
            Assert.Contains("ALERT : Los pagos establecidos no permiten retornar cambio.", s.Run("tap Guardar"));
            s.Run("select Tarjeta crédito");
            s.Run("tap Eliminar");
            foreach (var (form, value) in new[] { ("Tarjeta crédito", 30000), ("Efectivo", 20000) })
            {
                s.Run("pick Forma de pago " + form);
                s.Run("type Valor " + value);
                s.Run("tap Agregar");
            }
            s.Run("answer Si");

            Assert.Contains("ALERT : Guardado correctamente", s.Run("tap Guardar"));
            // Payments are kept in the order they were added: 23 is the credit card and 11 is
            // cash.
            Assert.Equal(new[] { "23 30000", "11 20000" }, s.State.Orders.Single(o => o.Room == 101).Payments.Select(p => $"{p.FrmPago.id} {p.Valor:0}"));
        }

        [Fact]
        public void PaymentsOfOneFormKeepOneRow()
        {
            using var s = BillingOf("105");
            s.Run("pick Forma de pago Efectivo");
            s.Run("type Valor 5000");
            s.Run("tap Agregar");
            s.Run("pick Forma de pago Efectivo");
            s.Run("type Valor 20000");
            s.Run("tap Agregar");
            var screen = s.Run("tap Bill2");

            // A second cash amount merges into the existing cash row: 5000 + 20000, plus the 2000
            // from Bill2, gives 27000 in one row.
            Assert.Single(screen.Split('\n'), l => l.Contains("row: Efectivo"));
            Assert.Contains($"row: Efectivo | {27000:C0}", screen);
            // COMPLETO sets the single cash row to 45000.
            Assert.Contains($"row: Efectivo | {45000:C0}", s.Run("tap COMPLETO"));
        }
    }
}
