/*
 * Plain data for a novedad: its id and name, its class id and name, and a free observacion text.
 */
namespace myOrder.Domain
{
    public class Novedad
    {
        public int idNovedad { get; set; }

        public string nameNovedad { get; set; }

        public int idClaseNovedad { get; set; }

        public string nameClaseNovedad { get; set; }

        public string observacion { get; set; }
    }
}
