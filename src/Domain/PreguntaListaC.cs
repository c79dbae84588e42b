/*
 * One question tied to a suite id, with a cumple flag and three counts: cantidadB, cantidadM and
 * cantidadA.
 */
namespace myOrder.Domain
{
    public class PreguntaListaC
    {
        public int id { get; set; }

        public string name { get; set; }

        public int idSuite { get; set; }

        public bool cumple { get; set; }

        public int cantidadB { get; set; }

        public int cantidadM { get; set; }

        public int cantidadA { get; set; }
    }
}
