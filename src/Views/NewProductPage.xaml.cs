/*
 * Code-behind for a Xamarin.Forms page with XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewProductPage : ContentPage
    {   
        public NewProductPage()
        {
            // Builds the controls declared in the XAML; without it the page shows nothing.
            InitializeComponent();
            
        }
    }
}
