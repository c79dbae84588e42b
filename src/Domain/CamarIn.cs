/*
 * Plain data of the ids for mesa, camarera, labor and app, plus a user name.
 */
namespace myOrder.Domain
{
    public class CamarIn
    {
        public int idMesa { get; set; }

        public int idCamarera { get; set; }

        public int idLabor { get; set; }

        public int idApp { get; set; }

        public string user { get; set; }
    }
}
