namespace myOrder.Domain
{
    /// <summary>
    /// An occupied room with its guest, for the order page.
    /// </summary>
    public class HabHuesp
    {
        public int idMesa { get; set; }

        public string NameMesa { get; set; }

        public int idZona { get; set; }

        public string NameTitular { get; set; }

        public string CheckInn { get; set; }

        public string CheckOut { get; set; }

        public string Gustos { get; set; }
    }
}
