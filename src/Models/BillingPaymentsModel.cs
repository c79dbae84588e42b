/*
 * One payment: the chosen KeyValue payment form and its decimal amount.
 */
namespace myOrder.Models
{
    using myOrder.Domain;

    public class BillingPaymentsModel
    {
        public KeyValue FrmPago { get; set; }

        public decimal Valor { get; set; }
    }
}
