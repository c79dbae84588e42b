/*
 * A billing screen's view model: at construction it loads rooms and payment forms from the API,
 * and selecting a room fetches that room's pending total for the order id held on MainViewModel.
 * The user builds CsPagos, one row per payment form, where choosing a form already listed adds to
 * that row; after each change ValuePayTotal and ValueChange are recomputed. Saving runs Validation
 * and then ValidationPayments, asks for confirmation, posts a BillingModel whose payments come
 * from ConvertPayments, clears the shared order id, resets state through Instance and closes the
 * modal page. SetPagoDefault is a shortcut that fills the payments and starts billing once the
 * pending total is covered.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Models;
using myOrder.Repository;
using myOrder.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    /// <summary>
    /// Every API call reads its base address from the "APISecurity" application resource, and every
    /// handler shows any exception in an alert instead of letting it propagate.
    /// </summary>
    public class FacturacionViewModel : BaseViewModel
    {
        #region Attributes
        /// <summary>
        /// Picks the payment form id in the complete mode of SetPagoDefault: when true, which
        /// Instance sets by default, the row uses the parameter's AlterId, otherwise its Id.
        /// </summary>
        private bool _SiCredito;
        private string _Suite;
        private string _ValuePending;
        private string _ValuePaid;
        private string _DateIn;
        /// <summary>
        /// Holds ValuePayTotal minus ValuePendingTotal, so it is negative while payments fall
        /// short; with 100 pending and 120 paid it is 20.
        /// </summary>
        private decimal _ValueChange;
        private decimal _NewValuePay;
        private decimal _ValuePayTotal;
        private decimal _ValuePendingTotal;

        /// <summary>
        /// Created in Instance, which must run before GetRooms, GetDataRoom or GetPaymentForms use
        /// it.
        /// </summary>
        ApiServices ApiServices;

        private KeyValueModel _RoomSelected;
        private KeyValueModel _PaymentSelected;
        private FacturaPagosViewModel _ItemPaymentSelected;
        private ObservableCollection<KeyValueModel> _CsRooms;
        private ObservableCollection<KeyValueModel> _CsPaymentsFroms;
        private ObservableCollection<FacturaPagosViewModel> _CsPagos;
        #endregion

        #region Constructor
        /// <summary>
        /// IdRoom is stored before Instance runs because GetRooms reads it to preselect a room once
        /// the list has loaded; 0 or less means no preselection.
        /// </summary>
        public FacturacionViewModel(int IdRoom)
        {
            this.IdRoom = IdRoom;
            Instance();
        }
        #endregion

        #region Properties
        public int IdRoom { get; set; }
        public int IdBill { get; set; }
        public string IdOrdenPedido { get; set; }

        public string DateIn
        {
            get => this._DateIn;
            set => SetValue(ref _DateIn, value);
        }
        public string Suite
        {
            get => this._Suite;
            set => SetValue(ref _Suite, value);
        }
        public decimal NewValuePay
        {
            get => this._NewValuePay;
            set => SetValue(ref _NewValuePay, value);
        }
        public string ValuePending
        {
            get => this._ValuePending;
            set => SetValue(ref _ValuePending, value);
        }
        public string ValuePaid
        {
            get => this._ValuePaid;
            set => SetValue(ref _ValuePaid, value);
        }
        public decimal ValuePendingTotal
        {
            get => this._ValuePendingTotal;
            set => SetValue(ref _ValuePendingTotal, value);
        }
        public decimal ValueChange
        {
            get => this._ValueChange;
            set => SetValue(ref _ValueChange, value);
        }
        public decimal ValuePayTotal
        {
            get => this._ValuePayTotal;
            set => SetValue(ref _ValuePayTotal, value);
        }
        public bool SiCredito
        {
            get => this._SiCredito;
            set => SetValue(ref _SiCredito, value);
        }
        /// <summary>
        /// Every assignment, including null, calls GetDataRoom, which only queries the API when the
        /// room has an id above 0.
        /// </summary>
        public KeyValueModel RoomSelected
        {
            get => this._RoomSelected;
            set
            {
                SetValue(ref _RoomSelected, value);
                GetDataRoom();
            }
        }
        public KeyValueModel PaymentSelected
        {
            get => this._PaymentSelected;
            set => SetValue(ref _PaymentSelected, value);
        }
        public FacturaPagosViewModel ItemPaymentSelected
        {
            get => this._ItemPaymentSelected;
            set => SetValue(ref _ItemPaymentSelected, value);
        }
        public ObservableCollection<KeyValueModel> CsRooms
        {
            get => this._CsRooms;
            set => SetValue(ref _CsRooms, value);
        }
        public ObservableCollection<KeyValueModel> CsPaymentsFroms
        {
            get => this._CsPaymentsFroms;
            set => SetValue(ref _CsPaymentsFroms, value);
        }
        public ObservableCollection<FacturaPagosViewModel> CsPagos
        {
            get => this._CsPagos;
            set => SetValue(ref _CsPagos, value);
        }
        #endregion

        #region commands
        /// <summary>
        /// Each read builds a new RelayCommand around the handler; the commands have no can-execute
        /// check, so the handlers do their own validation.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(BeginBilling);
            }
        }
        public ICommand AddPaymentFormCommand
        {
            get
            {
                return new RelayCommand(AddPaymentForm);
            }
        }
        public ICommand DeletePaymentFormCommand
        {
            get
            {
                return new RelayCommand(DeletePaymentForm);
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(Cancel);
            }
        }
        //Soporte de pagos autom
        public ICommand Command
        {
            get
            {
                return new RelayCommand<CmdParameterModel>(SetPagoDefault);
            }
        }
        #endregion

        #region commandsMethods
        /// <summary>
        /// Resets all billing state and reloads both lists; it also runs after a successful save.
        /// GetRooms and GetPaymentForms are async void and are not awaited, so they load
        /// concurrently, and this catch only sees errors thrown before their first await.
        /// </summary>
        public async void Instance()
        {
            try
            {
                IdBill = 0;

                ApiServices = new ApiServices();
                CsPagos = new ObservableCollection<FacturaPagosViewModel>();
                CsRooms = new ObservableCollection<KeyValueModel>();
                CsPaymentsFroms = new ObservableCollection<KeyValueModel>();

                SiCredito = true;
                // IdOrdenPedido is cleared here but is read again from MainViewModel each time
                // GetDataRoom runs.
                IdOrdenPedido = Suite = ValuePending = DateIn = String.Empty;
                ValuePayTotal = ValueChange = ValuePendingTotal = 0;

                GetRooms();
                GetPaymentForms();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación Instance", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Loads the rooms that can be billed; on an API failure it shows the message and pops the
        /// current page.
        /// </summary>
        private async void GetRooms()
        {
            try
            {
                // Replaces the collection from Instance with a new one, so bindings receive a
                // change notification before the rows are added.
                CsRooms = new ObservableCollection<KeyValueModel>();

                string UrlService = Application.Current.Resources["APISecurity"].ToString();
                Response responses = await ApiServices.GetList<KeyValue>(UrlService, "/api/GetRoomsBilling");

                if (!responses.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-RoomsBilling", responses.Message, Languages.Accept);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }

                foreach (var item in (List<KeyValue>)responses.Result)
                {
                    CsRooms.Add(new KeyValueModel { id = item.id, name = item.name, AlterId = item.idAux });
                }

                // If IdRoom is not in the list, FirstOrDefault gives null and the RoomSelected
                // setter then skips the data query.
                if (IdRoom > 0)
                {
                    RoomSelected = CsRooms.FirstOrDefault(x => x.id == IdRoom);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación GetRooms", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Fetches the selected room's suite name, entry time and pending total for the current
        /// order id; the totals are zeroed first so a failed or empty reply leaves no stale
        /// amounts.
        /// </summary>
        public async void GetDataRoom()
        {
            try
            {
                if (RoomSelected != null && RoomSelected.id > 0)
                {
                    IdOrdenPedido = MainViewModel.GetInstance().gOrdenPedido;

                    ValuePayTotal = ValueChange = ValuePendingTotal = 0;

                    string UrlService = Application.Current.Resources["APISecurity"].ToString();
                    Response responses = await ApiServices.GetList<BillingModel>(UrlService, "/api/GetDataRoom?IdRoom=" + RoomSelected.id.ToString() + "&IdOrdenPedido=" + IdOrdenPedido);

                    if (!responses.IsSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error A-DataRoom" + RoomSelected.id.ToString(), responses.Message, Languages.Accept);
                        await Application.Current.MainPage.Navigation.PopAsync();
                        return;
                    }

                    // Each row overwrites the previous values, so with several rows the last one
                    // wins; with none, Suite and DateIn keep what they held.
                    foreach (var item in (List<BillingModel>)responses.Result)
                    {
                        Suite = item.Suite;
                        // Formats as two-digit day, abbreviated month name from the current
                        // culture, two-digit year and 24-hour time.
                        DateIn = item.Entrada.ToString("dd/MMM/yy HH:mm");
                        ValuePendingTotal = item.TotalPendiente;
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación GetDataRoom", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Loads the payment forms; on an API failure it shows the message and pops the page.
        /// </summary>
        private async void GetPaymentForms()
        {
            try
            {
                CsPaymentsFroms = new ObservableCollection<KeyValueModel>();

                string UrlService = Application.Current.Resources["APISecurity"].ToString();
                Response responses = await ApiServices.GetList<KeyValue>(UrlService, "/api/GetPaymentForms");

                if (!responses.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-PaymentForms", responses.Message, Languages.Accept);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }

                foreach (var item in (List<KeyValue>)responses.Result)
                {
                    CsPaymentsFroms.Add(new KeyValueModel
                    {
                        id = item.id,
                        name = item.name,
                        AlterId = item.idAux,
                        SiCambio = item.valDefecto.Value,
                    });
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación GetPaymentForms", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Adds NewValuePay under the selected form, merging with an existing row for the same
        /// form; for example 50 and then 30 in the same form give one row of 80.
        /// </summary>
        private async void AddPaymentForm()
        {
            try
            {
                if (NewValuePay > 0 && PaymentSelected != null && PaymentSelected.id > 0)
                {
                    var ExisPay = CsPagos.FirstOrDefault(x => x.PaymentSelected.id == PaymentSelected.id);

                    if (ExisPay == null)
                    {
                        FacturaPagosViewModel Pago = new FacturaPagosViewModel(PaymentSelected.id);
                        Pago.Name = PaymentSelected.name;
                        Pago.Valor = NewValuePay;
                        CsPagos.Add(Pago);
                    }
                    else
                    {
                        ExisPay.Valor += NewValuePay;
                    }

                    // Clearing the inputs after a successful add readies the entry fields for the
                    // next payment.
                    NewValuePay = 0;
                    PaymentSelected = null;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Ingrese un valor y seleccione una forma de pago.", Languages.Accept);
                }

                // Runs even when the input was rejected, so the totals always match CsPagos.
                ValuePayTotal = CsPagos.Sum(x => x.Valor);
                ValueChange = ValuePayTotal - ValuePendingTotal;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación AddPaymentForm", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Removes every row whose form id matches the selected row; a row without a Name is
        /// treated as not selected.
        /// </summary>
        private async void DeletePaymentForm()
        {
            try
            {
                if (ItemPaymentSelected != null && !string.IsNullOrEmpty(ItemPaymentSelected.Name))
                {
                    List<FacturaPagosViewModel> newItems = new List<FacturaPagosViewModel>();

                    foreach (FacturaPagosViewModel item in CsPagos)
                    {
                        if (item.PaymentSelected.id != ItemPaymentSelected.PaymentSelected.id)
                        {
                            newItems.Add(item);
                        }
                    }

                    // The rows are removed and re-added into the same collection instance, so
                    // views bound to CsPagos keep their reference and see the changes through
                    // collection notifications.
                    CsPagos.Clear();

                    foreach (FacturaPagosViewModel item in newItems)
                    {
                        CsPagos.Add(item);
                    }

                    ItemPaymentSelected = null;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Seleccione un pago.", Languages.Accept);
                }

                ValuePayTotal = CsPagos.Sum(x => x.Valor);
                ValueChange = ValuePayTotal - ValuePendingTotal;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación DeletePaymentForm", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Saves the bill only after Validation passes and the user confirms; an API failure leaves
        /// the page open with its data for another try.
        /// </summary>
        private async void BeginBilling()
        {
            try
            {
                if (await Validation())
                {
                    if (await Application.Current.MainPage.DisplayAlert("", "¿Facturar?", "Si", "No"))
                    {
                        BillingModel billing = new BillingModel
                        {
                            IdHabitacion = RoomSelected.id,
                            IdMaquina = MainViewModel.GetInstance().MyApp.IdMaquina,
                            IdApp = MainViewModel.GetInstance().MyApp.IdApp,
                            Usuario = MainViewModel.GetInstance().MyApp.NameUser,
                            IdOrdenPedido = IdOrdenPedido,
                            TotalPendiente = ValuePendingTotal,
                            TotalPago = ValuePayTotal,
                            CsFrmPagos = ConvertPayments()
                        };

                        string UrlService = Application.Current.Resources["APISecurity"].ToString();
                        // The base address, the "/api" prefix and the "/PostBilling" path are
                        // passed separately to PostBool.
                        Response responses = await ApiServices.PostBool<BillingModel>(UrlService, "/api", "/PostBilling", billing);

                        if (!responses.IsSuccess)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error AP-Billing", responses.Message, Languages.Accept);
                            return;
                        }

                        await Application.Current.MainPage.DisplayAlert("", "Guardado correctamente", Languages.Accept);

                        // The shared order id is cleared before Instance so that the reset state
                        // does not carry the billed order.
                        MainViewModel.GetInstance().gOrdenPedido = string.Empty;

                        Instance();
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación BeginBilling", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Two modes: without IfComplete it adds cmdParameter.Value to the row of that form, or
        /// replaces all rows with a single new row when the form is not yet listed; with IfComplete
        /// it replaces all rows with one row for the whole pending total.
        /// </summary>
        private async void SetPagoDefault(CmdParameterModel cmdParameter)
        {
            try
            {
                var ExisPay = CsPagos.FirstOrDefault(x => x.PaymentSelected.id == cmdParameter.Id);

                if (!cmdParameter.IfComplete)
                {
                    if (ExisPay == null)
                    {
                        CsPagos.Clear();
                        CsPagos.Add(new FacturaPagosViewModel(cmdParameter.Id)
                        {
                            Valor = cmdParameter.IfComplete ? ValuePendingTotal : cmdParameter.Value
                        });
                    }
                    else
                    {
                        ExisPay.Valor += cmdParameter.Value;
                    }
                }
                else //IfComplete
                {
                    CsPagos.Clear();
                    CsPagos.Add(new FacturaPagosViewModel(!SiCredito ? cmdParameter.Id : cmdParameter.AlterId)
                    {
                        Valor = cmdParameter.IfComplete ? ValuePendingTotal : cmdParameter.Value
                    });
                }

                // Billing starts as soon as the rows cover the debt; with 100 pending, an existing
                // row of 60 and a Value of 50, the sum 110 reaches 100 and BeginBilling runs.
                if (cmdParameter.IfComplete || CsPagos.Sum(x => x.Valor) >= ValuePendingTotal)
                {
                    // BeginBilling is async void and is not awaited, so the totals below are set
                    // while its validation and confirmation are still pending; ValidationPayments
                    // computes the total again itself.
                    BeginBilling();
                }

                ValuePayTotal = CsPagos.Sum(x => x.Valor);
                ValueChange = ValuePayTotal - ValuePendingTotal;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación SetPagoDefault", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Requires a room, at least one payment row, and on each row a value above 0 and a form id
        /// above 0; the first failing row is reported with its 1-based row number and stops the
        /// check. Only then does ValidationPayments run.
        /// </summary>
        private async Task<bool> Validation()
        {
            bool response = false;
            string payments = string.Empty;
            int NumRow = 1;

            if (RoomSelected != null && RoomSelected.id > 0)
            {
                if(CsPagos.Count > 0)
                {
                    foreach (FacturaPagosViewModel item in CsPagos)
                    {
                        if(item.Valor > 0)
                        {
                            if(item.PaymentSelected != null && item.PaymentSelected.id > 0)
                            {
                                response = true;
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Ingrese formas de pago.", "Seleccione forma de pago, fila -> " + NumRow.ToString(), Languages.Accept);
                                response = false;
                                break;
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Ingrese formas de pago.", "Ingrese valor, fila -> " + NumRow.ToString(), Languages.Accept);
                            response = false;
                            break;
                        }

                        NumRow++;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Ingrese pagos.", "Ingrese pagos.", Languages.Accept);
                    response = false;
                }

                if (response && payments != string.Empty)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Las forma(s) de pago requiere(n) autorización.", Languages.Accept);
                }

                if (response)
                {
                    response = await ValidationPayments();
                }
            }
            else
            {
                // The word for the missing selection comes from MainViewModel.gContextLabel.
                await Application.Current.MainPage.DisplayAlert("", "Seleccione " + MainViewModel.GetInstance().gContextLabel + ".", Languages.Accept);
                response = false;
            }

            return response;
        }

        /// <summary>
        /// Accepts payments only if they cover the pending total and any change can come from forms
        /// with SiCambio. With 100 pending, 50 cash that allows change and 70 card that does not,
        /// the total is 120 and the change is 20, which the 50 covers, so ValueChange becomes 20;
        /// with 10 cash and 110 card the 10 cannot return 20 and it is rejected.
        /// </summary>
        private async Task<bool> ValidationPayments()
        {
            bool response = false;

            ValueChange = 0;
            ValuePayTotal = CsPagos.Sum(x => x.Valor);

            decimal cambio = ValuePayTotal - ValuePendingTotal;//deberia devolver Cambio o Saldo

            decimal pagosCambio = CsPagos.Where(x => x.PaymentSelected.SiCambio == true).Sum(x => x.Valor);
            decimal pagosNoCambio = CsPagos.Where(x => x.PaymentSelected.SiCambio == false).Sum(x => x.Valor);

            if(ValuePayTotal >= ValuePendingTotal)
            {
                if(pagosCambio >= cambio)
                {
                    ValueChange = cambio;
                    response = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Los pagos establecidos no permiten retornar cambio.", Languages.Accept);
                    response = false;
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", "Los pagos no cubren el valor pendiente.", Languages.Accept);
                response = false;
            }

            return response;
        }

        /// <summary>
        /// Maps each row to the payload sent to the API, using the form's AlterId rather than its
        /// id and sending SiCambio as valDefecto; if a row throws, the rows already converted are
        /// returned.
        /// </summary>
        private List<BillingPaymentsModel> ConvertPayments()
        {
            List<BillingPaymentsModel> lsPagos = new List<BillingPaymentsModel>();

            try
            {
                foreach (FacturaPagosViewModel pago in CsPagos)
                {
                    lsPagos.Add(new BillingPaymentsModel
                    {
                        FrmPago = new KeyValue
                        {
                            id = pago.PaymentSelected.AlterId,
                            name = pago.PaymentSelected.name,
                            valDefecto = pago.PaymentSelected.SiCambio
                        },
                        Valor = pago.Valor
                    });
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Facturación ConvertPayments", ex.ToString(), "Ok");
            }

            return lsPagos;
        }

        /// <summary>
        /// Clears the shared order id so a later billing screen does not reuse it, then closes the
        /// modal page.
        /// </summary>
        private async void Cancel()
        {
            try
            {
                MainViewModel.GetInstance().gOrdenPedido = string.Empty;

                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Facturación Cancel", ex.ToString(), "Ok");
            }
        }
        #endregion
    }
}
