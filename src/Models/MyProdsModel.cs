/*
 * A product as the server sends it, with two commands that act on the order page. plusOrderCommand
 * adds one unit with no note to MainViewModel.LlenaPedido. SelectProductCommand stores a
 * NewProductViewModel for this product in MainViewModel, then opens NewProductPage as a modal
 * page.
 */
namespace myOrder.Models
{
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;
    using myOrder.ViewModels;
    using myOrder.Views;
    using Xamarin.Forms;

    /// <summary>
    /// A product of the list on the order page, as the server sends it.
    /// </summary>
    public class MyProdsModel
    {
        #region Properties
        public int IdProducto { get; set; }

        public int IdClase { get; set; }

        public string NameClase { get; set; }

        public string ShortNameClase { get; set; }

        public string NameProducto { get; set; }

        public string Descrip { get; set; }

        public decimal Costo { get; set; }

        public byte[] Imagen { get; set; }

        public bool ExistenciaStock { get; set; }
        #endregion

        #region Commands
        public ICommand plusOrderCommand
        {
            get { return new RelayCommand(plusOrder); }
        }

        public ICommand SelectProductCommand
        {
            get { return new RelayCommand(SelectProduct); }
        }
        #endregion

        #region Methods
        private void plusOrder()
        {
            // Goes through AddItem, so repeated taps raise the quantity of the same no-note line
            // instead of adding new lines.
            MainViewModel.GetInstance().LlenaPedido.AddItem(this, 1, string.Empty);
        }

        private async void SelectProduct()
        {
            // Stored in MainViewModel before the page is pushed, replacing any earlier NewProduct.
            MainViewModel.GetInstance().NewProduct = new NewProductViewModel(this);
            await Application.Current.MainPage.Navigation.PushModalAsync(new NewProductPage());
        }
        #endregion
    }
}
