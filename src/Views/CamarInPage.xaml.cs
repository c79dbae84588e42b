/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CamarInPage : ContentPage
    {
        public CamarInPage()
        {
            // Builds the XAML-defined controls, which stay unset until this runs.
            InitializeComponent();
        }
    }
}
