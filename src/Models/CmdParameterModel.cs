/*
 * Plain parameter row: an Id, an AlterId, a name, a decimal value and an IfComplete flag.
 */
namespace myOrder.Models
{
    public class CmdParameterModel
    {
        public int Id { get; set; }

        public int AlterId { get; set; }

        public string Name { get; set; }

        public decimal Value { get; set; }

        public bool IfComplete { get; set; }
    }
}
