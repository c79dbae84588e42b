/*
 * A Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FacturacionPage : ContentPage
	{
		public FacturacionPage()
		{
			InitializeComponent();
		}
	}
}
