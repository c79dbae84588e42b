namespace myOrder.Services
{
    using System.Collections.ObjectModel;
    using myOrder.ViewModels;

    public class ExpandProdServices
    {
        public ObservableCollection<ClaseProdViewModel> UpdateListContent(string filter)
        {
            return new ObservableCollection<ClaseProdViewModel>();
        }
    }
}
