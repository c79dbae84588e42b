/*
 * One stock row: a Bodega and a Producto, each given by id and name, with the quantity and total
 * cost as decimals.
 */
namespace myOrder.Domain
{
    public class StocksModel
    {
        public int BodegaId { get; set; }

        public string Bodega { get; set; }

        public int ProductoId { get; set; }

        public string Producto { get; set; }

        public decimal Cantidad { get; set; }

        public decimal CostoTotal { get; set; }
    }
}
