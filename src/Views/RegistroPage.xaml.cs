/*
 * Code-behind for a XAML-defined page with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistroPage : ContentPage
    {
        public RegistroPage()
        {
            // Builds the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
