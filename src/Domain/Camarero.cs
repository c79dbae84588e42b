/*
 * Plain data pairing a camarero id with its name.
 */
namespace myOrder.Domain
{
    public class Camarero
    {
        public int IdCamarero { get; set; }

        public string NameCamarero { get; set; }
    }
}
