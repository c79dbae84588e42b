/*
 * Tests the order page, which is the start page right after login as the default user. The tests
 * cover charging an order to a room's open order, searching and printing warehouse stocks,
 * filtering products by class, and how totals follow each change.
 */
using System.Linq;
using Xunit;

namespace myOrder.Tests
{
    /// <summary>Take an order and check stocks, from the order page after login.</summary>
    public class OrderStocksTests
    {
        static DeviceSession OrderPage()
        {
            var s = new DeviceSession();
            s.Login();
            return s;
        }

        [Fact]
        public void AnOrderOfTwoProductsIsChargedToTheRoomsOpenOrder()
        {
            using var s = OrderPage();
            s.Run("pick 1 Torre B");
            s.Run("pick 2 202");
            // The number in a class header is its visible product count, and tapping the header
            // expands the class.
            s.Run("tap Bebidas (2)");
            s.Run("tap Agua Agregar");
            s.Run("tap Snacks (2)");
            Assert.Contains("== NewProductPage", s.Run("tap Maní"));
            s.Run("type 1 sin sal");
            s.Run("tap Agregar al pedido");
            s.Run("answer Si");
            var screen = s.Run("tap GUARDAR");

            Assert.Contains("ALERT : ¿Desea guardar el pedido de Habitación 202 ?", screen);
            Assert.Contains("ALERT Guardado: Guardado correctamente", screen);
            // Lines keep the order they were added, each with quantity 1. With no note, Agua's
            // text ends in a space.
            Assert.Equal(new[] { "Agua 1 ", "Maní 1 sin sal" },
                s.State.OpenOrderOf(202).Lines.Select(l => $"{l.Name} {l.Quantity} {l.Note}"));
            // Noche in the Presidencial suite (150000) plus the two lines.
            Assert.Contains("\"TotalPendiente\":160000", s.Get("/api/GetDataRoom?IdRoom=202&IdOrdenPedido="));
        }

        [Fact]
        public void StocksOfAWarehouseAreSearchedAndPrinted()
        {
            using var s = OrderPage();
            s.Run("tap Carrito");
            // Searching is refused until a warehouse is picked.
            Assert.Contains("ALERT : Debe seleccionar una bodega", s.Run("tap Buscar"));
            s.Run("pick Bodega Minibar");
            var screen = s.Run("tap Buscar");
            s.Run("tap Imprimir");

            Assert.Contains("row: Agua | 10", screen);
            Assert.Contains("row: Papas fritas | 15", screen);
            // Printing sends exactly one print command, with target 2.
            Assert.Equal(2, s.State.Commands.Single(c => c.Kind == "Imprimir").Target);
        }

        [Fact]
        public void ExpandedClassesShowTheirProductsMatchingTheFilter()
        {
            using var s = OrderPage();
            // Classes start collapsed, so no product rows show until a header is tapped.
            Assert.DoesNotContain("row: Agua", s.Run("show"));
            Assert.Contains("row: Gaseosa", s.Run("tap Bebidas (2)"));
            // "AGU" matches "Agua", so the filter ignores case. The header counts follow the
            // filter, down to Snacks (0).
            var screen = s.Run("type Buscar producto AGU");
            Assert.Contains("group: Bebidas (1)", screen);
            Assert.Contains("row: Agua", screen);
            Assert.DoesNotContain("row: Gaseosa", screen);
            Assert.Contains("group: Snacks (0)", screen);
            // Tapping an expanded header collapses it again.
            Assert.DoesNotContain("row: Agua", s.Run("tap Bebidas (1)"));
        }

        [Fact]
        public void TotalsFollowEveryChangeAndTheSaveRefusesNoRoomOrNoLines()
        {
            using var s = OrderPage();
            Assert.Contains("ALERT : Seleccione Habitación.", s.Run("tap GUARDAR"));
            s.Run("pick 2 103");
            Assert.Contains("ALERT : No hay productos en el pedido.", s.Run("tap GUARDAR"));
            s.Run("tap Bebidas (2)");
            s.Run("tap Agua Agregar");
            s.Run("tap Agua Agregar");
            s.Run("tap Gaseosa Agregar");
            // Worked prices: 2 Agua + 1 Gaseosa = 13000, and one more Gaseosa makes 18000, so
            // Gaseosa costs 5000 and Agua 4000. \D* skips the currency sign, and "." matches any
            // thousands separator.
            Assert.Matches(@"Generar cargo 3 item\(s\)\s+label: \D*13.000", s.Run("tap VER ITEMS"));

            Assert.Matches(@"Generar cargo 4 item\(s\)\s+label: \D*18.000", s.Run("tap Gaseosa ic_mas"));
            // One Agua less gives 1×4000 + 2×5000 = 14000. The trash icon then removes all Gaseosa
            // units, leaving 4000.
            Assert.Matches(@"Generar cargo 3 item\(s\)\s+label: \D*14.000", s.Run("tap Agua ic_menos"));
            var screen = s.Run("tap Gaseosa ic_basura");
            Assert.Matches(@"Generar cargo 1 item\(s\)\s+label: \D*4.000", screen);
            Assert.DoesNotContain("Gaseosa", screen);
            screen = s.Run("tap Agua ic_menos");
            Assert.Matches(@"Generar cargo 0 item\(s\)\s+label: \D*0", screen);
            Assert.DoesNotContain("row:", screen);
            Assert.Contains("ALERT : No hay productos en el pedido.", s.Run("tap Generar cargo 0 item(s)"));
            // The refused save charged nothing to room 103.
            Assert.Empty(s.State.OpenOrderOf(103).Lines.Where(l => l.Name == "Gaseosa"));
        }
    }
}
