/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LlenaPedidoPage2 : ContentPage {

        public LlenaPedidoPage2() {
            // Builds the XAML-declared controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
