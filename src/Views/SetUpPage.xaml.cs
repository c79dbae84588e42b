/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled and loaded on construction.
 */
using myOrder.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetUpPage : ContentPage
	{
        public SetUpPage()
        {
            // Builds the XAML-declared controls; without this call the page shows nothing.
            InitializeComponent();
        }
	}
}
