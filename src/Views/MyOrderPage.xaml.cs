/*
 * Code-behind for a Xamarin.Forms page whose XAML-declared layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyOrderPage : ContentPage
    {
        public MyOrderPage()
        {
            // Builds the controls declared in XAML; without this call the page renders empty.
            InitializeComponent();
        }
    }
}
