/*
 * One menu entry: an option id, an icon, the label text and the Type held in TargetType.
 */
namespace myOrder.Models
{
    using System;

    public class MasterDetailModel
    {
        public int IdOpcion { get; set; }

        public string Icon { get; set; }

        public string ItemMenu { get; set; }

        public Type TargetType { get; set; }
    }
}
