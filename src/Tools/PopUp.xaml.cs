/*
 * Code-behind for a popup page whose content and layout come from its compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Tools
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUp : PopupPage
	{
		public PopUp ()
		{
			InitializeComponent ();
		}
	}
}
