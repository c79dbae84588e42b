/*
 * A Xamarin.Forms content page whose layout comes from its paired XAML file, compiled ahead of
 * time.
 */
namespace myOrder.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MecanismosPage : global::Xamarin.Forms.ContentPage {
        
        public MecanismosPage() {
            // Builds the controls declared in XAML, so nothing may touch them before this call.
            InitializeComponent();
        }
    }
}
