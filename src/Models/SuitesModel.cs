namespace myOrder.Models
{
    using System.Collections.Generic;

    public class SuitesModel
    {
        public int id { get; set; }

        public byte[] Imagen { get; set; }

        public List<byte[]> Imagenes { get; set; }
    }
}
