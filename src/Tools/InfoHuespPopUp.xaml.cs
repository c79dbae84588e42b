/*
 * A popup page from Rg.Plugins.Popup whose content is defined only in its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Tools {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoHuespPopUp : PopupPage {
        public InfoHuespPopUp() {
            // Builds the XAML-declared controls; without this call the popup shows nothing.
            InitializeComponent();
        }
    }
}
