/*
 * Bindable id and name pair with an AlterId, a SiCambio flag and a ready Xamarin.Forms image
 * source.
 */
namespace myOrder.Models
{
    using Xamarin.Forms;

    public class KeyValueModel
    {
        public int id { get; set; }

        public string name { get; set; }

        public int AlterId { get; set; }

        public bool SiCambio { get; set; }

        public ImageSource Imagen { get; set; }
    }
}
