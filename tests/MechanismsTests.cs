/*
 * Makes Mecanismos visible and works with two rooms. On free room 101, toggling a mechanism first
 * asks for a cause and leaves it OFF; after choosing a cause and answering No, it still stays OFF.
 * On occupied room 103, loading shows no action sheet. A confirmed toggle sends exactly one
 * mechanism command, and its ON state survives a refresh.
 */
using System.Linq;
using Xunit;

namespace myOrder.Tests
{
    public class MechanismsTests
    {
        [Fact]
        public void FreeRoomNeedsCauseAndOccupiedRoomMechanismStaysOnAfterRefresh()
        {
            using (var session = new DeviceSession())
            {
                session.ShowOption("Mecanismos");
                Assert.Contains("> MecanismosPage", session.Run("menu Mecanismos"));

                Assert.Contains("label: Libre", session.Run("pick 1 101"));
                var screen = session.Run("toggle 1");
                Assert.Contains("ALERT Alerta: Habitación libre, seleccione causa", screen);
                Assert.Contains("row: Luces | OFF", screen);
                session.Run("pick 2 Mantenimiento");
                // Answering No to the activation leaves the second mechanism OFF and sends no
                // command.
                session.Run("answer No");
                Assert.Contains("row: Aire acondicionado | OFF", session.Run("toggle 2"));

                // Luces of 103 is already on: loading it must not ask to activate it.
                screen = session.Run("pick 1 103");
                Assert.Contains("label: Ocupada", screen);
                Assert.DoesNotContain("ACTIONSHEET", screen);
                session.Run("answer Si");
                screen = session.Run("toggle 2");
                Assert.Contains("ACTIONSHEET ¿Activar Puerta garaje en habitación 103?", screen);
                Assert.Contains("ALERT : Activado Correctamente", screen);
                Assert.Contains("row: Puerta garaje | ON", session.Run("refresh"));
                // Only the 103 command is recorded, so the declined toggle on 101 reached the
                // server neither.
                Assert.Equal(new[] { "103:3" }, session.State.Commands.Where(c => c.Kind == "Mecanismo").Select(c => c.Room + ":" + c.Target));
            }
        }
    }
}
