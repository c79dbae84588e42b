/*
 * Code-behind for a XAML-compiled page that does nothing beyond loading its markup.
 */
using myOrder.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmpleadoCovidView : ContentPage
    {
        public EmpleadoCovidView()
        {
            // Builds the controls declared in the XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
