/*
 * Plain data of the app and its user: the mesero, app, place and machine ids, the IntranetOrder
 * and IntranetCash strings, the user's name and password, and the server host and port.
 */
namespace myOrder.Models
{
    public class AppData
    {
        public int IdMesero { get; set; }

        public int IdApp { get; set; }

        public int IdLugar { get; set; }

        public int IdMaquina { get; set; }

        public string IntranetOrder { get; set; }

        public string IntranetCash { get; set; }

        public string NameUser { get; set; }

        public string PassWord { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }
    }
}
