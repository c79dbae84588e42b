namespace myOrder.Domain
{
    using System.Collections.Generic;

    /// <summary>
    /// The order posted for a room; its lines are added to the room's open order.
    /// </summary>
    public class Pedido
    {
        public int idMesa { get; set; }

        public string nOrdenPedido { get; set; }

        public int idApp { get; set; }

        public int idMaquina { get; set; }

        public string nameUsu { get; set; }

        public List<DetallePedido> detalle { get; set; }
    }

    /// <summary>
    /// A line of the order; the server prices it from its product.
    /// </summary>
    public class DetallePedido
    {
        public int idProducto { get; set; }

        public int cant { get; set; }

        public string aclaracion { get; set; }
    }
}
