/*
 * Plain data carrying a control id, a mesa id, an observa text, app and machine ids, the user and
 * an observable list of Novedad entries.
 */
namespace myOrder.Domain
{
    using System.Collections.ObjectModel;

    public class CamarOut
    {
        public int idCtrlCamar { get; set; }

        public int idMesa { get; set; }

        public string observa { get; set; }

        public int idApp { get; set; }

        public int idMaquina { get; set; }

        public string user { get; set; }

        public ObservableCollection<Novedad> novedadesSave { get; set; }
    }
}
