/*
 * Data of one bill: room id and order id, suite, entry time, and the pending and paid totals as
 * decimals. It also holds the app and machine ids, the user, and a list of payments.
 */
namespace myOrder.Models
{
    using System;
    using System.Collections.Generic;

    public class BillingModel
    {
        public int IdHabitacion { get; set; }

        public string IdOrdenPedido { get; set; }

        public string Suite { get; set; }

        public DateTime Entrada { get; set; }

        public decimal TotalPendiente { get; set; }

        public decimal TotalPago { get; set; }

        public int IdApp { get; set; }

        public int IdMaquina { get; set; }

        public string Usuario { get; set; }

        public List<BillingPaymentsModel> CsFrmPagos { get; set; }
    }
}
