/*
 * Plain data joining a Habita to the idServicio, idAlquiler and idTipoCar ids, the app and machine
 * ids, the IdTarjeta and identifica strings, the user name and an nOrdenPedido.
 */
namespace myOrder.Domain
{
    public class Registro
    {
        public Habita mesa { get; set; }

        public int idServicio { get; set; }

        public int idAlquiler { get; set; }

        public int idTipoCar { get; set; }

        public string IdTarjeta { get; set; }

        public string identifica { get; set; }

        public int idApp { get; set; }

        public int idMaquina { get; set; }

        public string nameUsu { get; set; }

        public string nOrdenPedido { get; set; }
    }
}
