/*
 * Creates the menu view model in the MainViewModel singleton and binds to it, then registers
 * itself as App.MasterDetailPage. It shows MainViewModel.MainDetailPage as the detail, wrapped in
 * a new NavigationPage, now and again each time that property changes.
 */
using myOrder.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPage : Xamarin.Forms.MasterDetailPage
    {
        public MasterDetailPage()
        {
            var main = MainViewModel.GetInstance();
            main.MasterDetailViewModel = new MasterDetailViewModel();
            this.BindingContext = main.MasterDetailViewModel;
            InitializeComponent();
            App.MasterDetailPage = this;
            // The start page is made by MainViewModel once the zones have arrived.
            ShowMainDetail();
            // Together with the call above, this covers both orders: a start page already made is
            // shown at once, and a later one arrives through this event. While it is null, the
            // detail is left as it is.
            main.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.MainDetailPage))
                    ShowMainDetail();
            };
        }

        private void ShowMainDetail()
        {
            if (MainViewModel.GetInstance().MainDetailPage != null)
                this.Detail = new NavigationPage(MainViewModel.GetInstance().MainDetailPage);
        }
    }
}
