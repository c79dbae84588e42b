/*
 * Defines a Xamarin.Forms content page whose XAML is compiled at build time.
 */
namespace myOrder.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NovedadPage : global::Xamarin.Forms.ContentPage {
        
        public NovedadPage() {
            // Builds the layout declared in XAML; named elements stay unset until this call.
            this.InitializeComponent();
        }
    }
}
