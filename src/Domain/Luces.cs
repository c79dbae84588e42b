/*
 * Carries only a numHab number as plain data.
 */
namespace myOrder.Domain
{
    public class Luces
    {
        public int numHab { get; set; }
    }
}
