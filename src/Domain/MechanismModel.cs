/*
 * Plain data linking a room id to a mechanism, its cause id and whether it is active.
 */
namespace myOrder.Domain
{
    public class MechanismModel
    {
        public int IdRoom { get; set; }

        public int IdMechanism { get; set; }

        public string NameMechanism { get; set; }

        public int IdCause { get; set; }

        public bool Active { get; set; }
    }
}
