/*
 * Holds one order line with its quantity, unit price and note. Valor is quantity times unit price
 * and is re-announced whenever Cant changes. The three commands leave Cant alone and pass this
 * line with a quantity change to the shared order in MainViewModel.
 */
namespace myOrder.ViewModels
{
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;

    /// <summary>
    /// One line of the order: a product, its quantity and the note for the chef.
    /// </summary>
    public class subMyOrderViewModel : BaseViewModel
    {
        #region Attributes
        private int _Cant;
        private string _Aclaracion;
        #endregion

        #region Properties
        public int IdProducto { get; set; }

        public string Producto { get; set; }

        public byte[] Imagen { get; set; }

        public decimal ValorUnit { get; set; }

        public int Cant
        {
            get { return _Cant; }
            set
            {
                SetValue(ref _Cant, value);
                // Valor has no backing field, so it must be announced here; with ValorUnit 4, Cant
                // 2 gives 8.
                OnPropertyChanged(nameof(Valor));
            }
        }

        public decimal Valor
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
            get { return new RelayCommand(() => MainViewModel.GetInstance().LlenaPedido.ChangeItem(this, 1)); }
        }

        public ICommand minusOrderCommand
        {
            get { return new RelayCommand(() => MainViewModel.GetInstance().LlenaPedido.ChangeItem(this, -1)); }
        }

        public ICommand borrarItemOrderCommand
        {
            // Sends minus the current quantity to bring the line to zero; at Cant 4 it sends -4.
            get { return new RelayCommand(() => MainViewModel.GetInstance().LlenaPedido.ChangeItem(this, -Cant)); }
        }
        #endregion
    }
}
