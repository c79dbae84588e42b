/*
 * Tests login, the side menu and the setup page, each on a fresh session. Setup changes go to the
 * local database, which the next start reads. Restart reuses the same data folder, so saved
 * settings survive a restart. The setup tests check App.DatabaseSetUp directly after the restart.
 */
using System.Linq;
using Xunit;

namespace myOrder.Tests
{
    public class StartMenuSetupTests
    {
        [Fact]
        public void LoginRefusesEmptyFieldsThenOpensTheStartPage()
        {
            using (var session = new DeviceSession())
            {
                Assert.Contains("== LoginPage", session.Screen);
                Assert.Contains("button: Ingresar", session.Screen);
                // The login button is enabled from the start; empty fields are refused only when
                // it is tapped, user first, then password.
                Assert.DoesNotContain("Ingresar (disabled)", session.Screen);

                Assert.Contains("ALERT Error: Especifique un usuario", session.Run("tap Ingresar"));
                session.Run("type Usuario ana");
                Assert.Contains("ALERT Error: Especifique una clave", session.Run("tap Ingresar"));
                session.Run("type Clave clave");
                var screen = session.Run("tap Ingresar");

                Assert.Contains("== MasterDetailPage > LlenaPedidoPage2", screen);
                // The user is stored in upper case: "ana" becomes "ANA".
                Assert.Equal("ANA", myOrder.ViewModels.MainViewModel.GetInstance().MyApp.NameUser);

                // A server address without a port reaches no server but still starts the app.
                screen = session.Restart("127.0.0.1");
                Assert.Contains("== LoginPage", screen);
                Assert.DoesNotContain("ERROR", screen);
            }
        }

        [Fact]
        public void MenuListsVisibleOptionsOpensPagesAboutAndLogout()
        {
            using (var session = new DeviceSession())
            {
                session.Login();
                var menu = session.Run("menu");
                Assert.Contains("row: Registro Pedido", menu);
                Assert.Contains("row: Camarería", menu);
                // Mecanismos and Registro Habitación are hidden by default.
                Assert.DoesNotContain("row: Mecanismos", menu);
                Assert.DoesNotContain("row: Registro Habitación", menu);

                Assert.Contains("> MainCamarTabbedPage", session.Run("menu Camarería"));
                Assert.Contains("> SupervisorTabbedPage", session.Run("menu Supervisión"));
                // For a non-setup user, the configuration entry does not open SetUpPage.
                Assert.DoesNotContain("SetUpPage", session.Run("menu Configuración"));
                Assert.Contains("label: Versión 1.0.0", session.Run("menu Acerca de"));
                Assert.DoesNotContain("Versión", session.Run("tap Ok"));
                Assert.Contains("== LoginPage", session.Run("menu Cerrar Sesión"));

                session.Run("type Usuario luis");
                // After logout the password field is empty again, so only the user is typed here
                // and the password is refused as missing.
                Assert.Contains("ALERT Error: Especifique una clave", session.Run("tap Ingresar"));
                Assert.Contains("== MasterDetailPage > LlenaPedidoPage2", session.Login("luis"));
                Assert.Contains("> MainCamarTabbedPage", session.Run("menu Camarería"));
            }
        }

        [Fact]
        public void SetupRefusesNoneOrSeveralStartPagesThenSavesForTheNextStart()
        {
            using (var session = new DeviceSession())
            {
                session.Login("setupadmin", "<SETUP_PASSWORD>");
                Assert.Contains("== SetUpPage", session.Run("menu Configuración"));
                // Field 1 takes the place id 7, which reappears as IdLugar after the restart.
                session.Run("type 1 7");
                session.Run("pick 1 Camarería");
                session.Run("toggle 1");
                // Registro Pedido is already the start page, so turning switch 1 on for Camarería
                // makes two start pages. Turning both off afterwards leaves none.
                Assert.Contains("Hay establecidas varias paginas de inicio", session.Run("tap Grabar"));
                session.Run("pick 1 Registro Pedido");
                session.Run("toggle 1");
                session.Run("pick 1 Camarería");
                session.Run("toggle 1");
                Assert.Contains("Debe establecer una pagina de inicio", session.Run("tap Grabar"));
                session.Run("pick 1 Mecanismos");
                session.Run("toggle 1");
                // Mecanismos becomes the only start page through switch 1 and is made visible
                // through switch 2, so it shows in the menu after the restart.
                session.Run("toggle 2");
                Assert.Contains("ALERT MyOrder: Operación exitosa, reinicie la aplicación", session.Run("tap Grabar"));

                session.Restart();
                // .Result blocks on the async read.
                Assert.Equal(7, App.DatabaseSetUp.GetItemSetupAppAsync(1).Result.IdLugar);
                Assert.Equal("Mecanismos", App.DatabaseSetUp.GetMainAsync().Result.NameOption);
                session.Login();
                Assert.Contains("row: Mecanismos", session.Run("menu"));
            }
        }

        [Fact]
        public void SetupChoosingAnOptionOnlyShowsItsSwitchesAndEachToggleWrites()
        {
            using (var session = new DeviceSession())
            {
                session.Login("setupadmin", "<SETUP_PASSWORD>");
                session.Run("menu Configuración");
                var screen = session.Run("pick 1 Registro Pedido");
                Assert.Contains("switch 1: on", screen);
                Assert.Contains("switch 2: on", screen);
                // Switch values are kept per option while the picker moves between options.
                // Registro Habitación gets start and visible, and Registro Pedido loses start, so
                // exactly one start page remains and the save succeeds.
                session.Run("pick 1 Registro Habitación");
                session.Run("toggle 1");
                session.Run("toggle 2");
                session.Run("pick 1 Registro Pedido");
                session.Run("toggle 1");
                // Mecanismos was never toggled, so its visibility switch is still off and it stays
                // out of the menu.
                Assert.Contains("switch 2: off", session.Run("pick 1 Mecanismos"));
                Assert.Contains("Operación exitosa", session.Run("tap Grabar"));

                session.Restart();
                session.Login();
                var menu = session.Run("menu");
                Assert.Contains("row: Registro Habitación", menu);
                Assert.Contains("row: Registro Pedido", menu);
                Assert.DoesNotContain("row: Mecanismos", menu);
            }
        }
    }
}
