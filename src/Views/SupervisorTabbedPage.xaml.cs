/*
 * Code-behind for a tabbed page whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupervisorTabbedPage : Xamarin.Forms.TabbedPage
    {
        public SupervisorTabbedPage()
        {
            // Loads the children declared in XAML, so it must run before any code that uses them.
            InitializeComponent();
        }
    }
}
