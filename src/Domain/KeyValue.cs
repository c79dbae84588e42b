/*
 * Generic id and name pair with an extra idAux, an optional valDefecto flag and optional image
 * bytes.
 */
namespace myOrder.Domain
{
    public class KeyValue
    {
        public int id { get; set; }

        public string name { get; set; }

        public int idAux { get; set; }

        public bool? valDefecto { get; set; }

        public byte[] Imagen { get; set; }
    }
}
