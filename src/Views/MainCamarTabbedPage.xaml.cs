/*
 * Tabbed page loaded from compiled XAML that swallows the device back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MainCamarTabbedPage : TabbedPage
    {
        public MainCamarTabbedPage()
        {
            InitializeComponent();
        }
		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the press as handled, so no page is popped.
			return true;
		}
    }
}
