/*
 * Code-behind for a page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LlenaPedidoPage : ContentPage
	{
		public LlenaPedidoPage ()
		{
			// Builds the XAML-declared controls; named elements stay null before this call.
			InitializeComponent ();
		}
	}
}
