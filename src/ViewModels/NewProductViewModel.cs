/*
 * Holds a product being added to the order. The quantity starts at 1 and the total price follows
 * it. The save command hands product, quantity and note to the shared order in MainViewModel, then
 * closes the modal page. Name, price and description are read from the wrapped MyProdsModel on
 * each access.
 */
namespace myOrder.ViewModels
{
    using System;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;
    using myOrder.Models;
    using Xamarin.Forms;

    /// <summary>
    /// A product chosen on the order page: quantity and note before it goes into the order.
    /// </summary>
    public class NewProductViewModel : BaseViewModel
    {
        #region Attributes
        private MyProdsModel producto;
        private int _Cant;
        private string _Aclaracion;
        #endregion

        #region Constructors
        public NewProductViewModel(MyProdsModel producto)
        {
            this.producto = producto;
            // Converted once here; ImagenSource is a plain property, so setting it later raises no
            // change notification.
            this.ImagenSource = MainViewModel.GetInstance().ConvertImage(producto.Imagen);
            this.Cant = 1;
        }
        #endregion

        #region Properties
        public ImageSource ImagenSource { get; set; }

        public string NameProducto
        {
            get { return producto.NameProducto; }
        }

        public decimal ValorUnit
        {
            get { return producto.Costo; }
        }

        public string Descripcion
        {
            get { return producto.Descrip; }
        }

        public int Cant
        {
            get { return _Cant; }
            set
            {
                SetValue(ref _Cant, value);
                // ValorTotal is computed rather than stored, so its change is announced by hand;
                // with Costo 2.50, setting Cant to 3 shows 7.50.
                OnPropertyChanged(nameof(ValorTotal));
            }
        }

        public decimal ValorTotal
        {
            get { return Cant * ValorUnit; }
        }

        public string Aclaracion
        {
            get { return _Aclaracion; }
            set { SetValue(ref _Aclaracion, value); }
        }
        #endregion

        #region Commands
        public ICommand plusOrderCommand
        {
            // No upper limit; each tap adds one and updates the total through the Cant setter.
            get { return new RelayCommand(() => Cant++); }
        }

        public ICommand minusOrderCommand
        {
            // Keeps the quantity at least 1: at Cant 1, Math.Max(1, 0) leaves it at 1.
            get { return new RelayCommand(() => Cant = Math.Max(1, Cant - 1)); }
        }

        public ICommand grabaItemCommand
        {
            get { return new RelayCommand(grabaItem); }
        }
        #endregion

        #region Methods
        private async void grabaItem()
        {
            try
            {
                // The item is added before the modal is popped, so if AddItem throws, the page
                // stays open and the exception text is shown.
                MainViewModel.GetInstance().LlenaPedido.AddItem(producto, Cant, Aclaracion);
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("NewProduct grabaItem", ex.ToString(), "Ok");
            }
        }
        #endregion
    }
}
