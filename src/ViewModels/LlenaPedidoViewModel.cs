namespace myOrder.ViewModels
{
    using System.Collections.ObjectModel;

    public class LlenaPedidoViewModel : BaseViewModel
    {
        public string Filter { get; set; }

        public ObservableCollection<ClaseProdViewModel> ProductosExpand { get; set; }

        public LlenaPedidoViewModel(int idMesa)
        {
        }
    }
}
