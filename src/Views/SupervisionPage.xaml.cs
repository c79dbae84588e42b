/*
 * Page code-behind that loads its XAML layout and snaps a slider named slider to whole numbers
 * whenever it moves.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace myOrder.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupervisionPage : ContentPage
    {
        public SupervisionPage()
        {
            InitializeComponent();
        }

        void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Math.Round rounds halves to even, so 2.5 becomes 2; an already whole value rounds to
            // itself, ending any re-entry.
            slider.Value = System.Math.Round(slider.Value);
        }
    }
}
