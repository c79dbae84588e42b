/*
 * Plain data of server settings: main and alternate ports, ServerFamily2, host, report path and
 * alternate printer. It also has the InProduction, InFactura, IsHotel, IsMotel, IsSpa and
 * UseMyCash flags, and a ContextLabel string.
 */
namespace myOrder.Domain
{
    public class Parametros
    {
        public int ServerPort { get; set; }

        public int AlterPort { get; set; }

        public int ServerFamily2 { get; set; }

        public string ServerHost { get; set; }

        public string PathReports { get; set; }

        public string AlterPrinter { get; set; }

        public bool InProduction { get; set; }

        public bool InFactura { get; set; }

        public bool IsHotel { get; set; }

        public bool IsMotel { get; set; }

        public bool IsSpa { get; set; }

        public bool UseMyCash { get; set; }

        public string ContextLabel { get; set; }
    }
}
