/*
 * Code-behind for a Xamarin.Forms page whose content comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HabsInitPage : ContentPage
    {
        public HabsInitPage()
        {
            // Builds the XAML-declared elements; named elements are null before this call.
            InitializeComponent();
        }
    }
}
