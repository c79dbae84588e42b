/*
 * Display row of labor: a camarera name, the IdMesas as one string, suite and labor type names,
 * and entry and exit dates kept as text.
 */
namespace myOrder.Domain
{
    public class TraceabilityWaiterModel
    {
        public string NameCamarera { get; set; }

        public string IdMesas { get; set; }

        public string NameSuite { get; set; }

        public string NameTipoLabor { get; set; }

        public string FecIngreso { get; set; }

        public string FecSalida { get; set; }
    }
}
