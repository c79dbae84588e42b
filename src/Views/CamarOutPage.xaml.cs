/*
 * Code-behind that only loads the page's XAML, where its content and bindings are defined.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CamarOutPage : ContentPage
    {
        public CamarOutPage()
        {
            InitializeComponent();
        }
    }
}
