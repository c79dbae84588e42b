using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocksPage : ContentPage
    {
        public StocksPage()
        {
            // Bound to Main.StocksInfo, which the order page sets before pushing this page.
            InitializeComponent();
        }
    }
}
