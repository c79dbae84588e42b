namespace myOrder.ViewModels
{
    using System.Linq;
    using myOrder.Models;

    /// <summary>
    /// One payment row of a bill: its payment form, found by id among the app's payment forms,
    /// and its value.
    /// </summary>
    public class FacturaPagosViewModel : BaseViewModel
    {
        #region Attributes
        private string _Name;
        private decimal _Valor;
        #endregion

        #region Properties
        public KeyValueModel PaymentSelected { get; set; }

        public string Name
        {
            get { return this._Name; }
            set { SetValue(ref this._Name, value); }
        }

        public decimal Valor
        {
            get { return this._Valor; }
            set { SetValue(ref this._Valor, value); }
        }
        #endregion

        #region Constructors
        public FacturaPagosViewModel(int id)
        {
            this.PaymentSelected = MainViewModel.GetInstance().CsPaymentForms.FirstOrDefault(x => x.id == id);
            this.Name = this.PaymentSelected?.name;
        }
        #endregion
    }
}
