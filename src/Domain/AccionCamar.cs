/*
 * Plain data pairing an action id with its name.
 */
namespace myOrder.Domain
{
    public class AccionCamar
    {
        public int IdAccion { get; set; }

        public string NameAccion { get; set; }
    }
}
