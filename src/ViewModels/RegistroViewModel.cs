/*
 * Drives a modal form that registers a table: it loads services, vehicle types, enabled cards and
 * the current suite's images from web APIs and from MainViewModel, and keeps the user's choices in
 * bindable properties. When the user confirms, it posts a Registro built from those choices. The
 * constructor only creates empty collections. idMesa and idSuite need to be set before
 * GetServices, GetPhotos and GetCardsEnable run, because the service URL, the image filter and the
 * card preselection read them. The loaders share isClosed so that a failed load closes the modal
 * only once, and isProcessing stops Registry from running twice at the same time. After a
 * successful post, control moves to the order page, to the invoicing page, or back.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Models;
using myOrder.Services;
using myOrder.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class RegistroViewModel : BaseViewModel

    {
        #region Atributos
        /// <summary>
        /// Created in Instance and used by every loader and by Registry; each call passes a base
        /// URL read from application resources.
        /// </summary>
        private ApiServices apiService;
        private int _idMesa;
        private int? _idSuite;
        private string _nameMesa;
        private bool isProcessing;
        private bool isClosed;
        private bool _cardsVisible;
        /// <summary>
        /// Free text bound to the form and copied unchanged into RegistroSave.identifica when
        /// registering.
        /// </summary>
        private string _identifica;

        /// <summary>
        /// Reused across attempts: Registry overwrites its fields on each run instead of creating a
        /// new Registro, except for a fresh Habita in mesa.
        /// </summary>
        private Registro _registro;
        private MyCard _SelectedCard;
        private KeyValue _myServicio;
        private KeyValue _myVehiculo;

        /// <summary>
        /// Raw lists returned by the API; Servicios and Vehiculos are rebuilt from them as sorted
        /// copies.
        /// </summary>
        private List<KeyValue> lstServicios;
        private List<KeyValue> lstVehiculos;
        private List<SuitesModel> lstSuites;

        private ObservableCollection<MyCard> _Cards;
        private ObservableCollection<KeyValue> _Servicios;
        private ObservableCollection<KeyValue> _Vehiculos;
        private bool _defecto;
        private ObservableCollection<SuitesModel> _Suites;

        #endregion


        #region Propiedades
        public int idMesa
        {
            get { return _idMesa; }
            set { SetValue(ref _idMesa, value);}
        }
        public int? idSuite
        {
            get { return _idSuite; }
            set { SetValue(ref _idSuite, value); }
        }
        public string nameMesa
        {
            get { return _nameMesa; }
            set { SetValue(ref _nameMesa, value); }
        }
        public string identifica
        {
            get { return _identifica; }
            set { SetValue(ref _identifica, value); }
        }
        /// <summary>
        /// Any assignment, true or false, resets myServicio and myVehiculo to the first items
        /// marked valDefecto, or to null when none is marked; the bool itself is only stored.
        /// </summary>
        public bool defecto
        {
            get { return _defecto; }
            set
            {
                SetValue(ref _defecto, value);
                try
                {
                    myServicio = Servicios.FirstOrDefault(x => x.valDefecto == true);
                    myVehiculo = Vehiculos.FirstOrDefault(x => x.valDefecto == true);
                }
                catch(Exception ex)
                {
                    Application.Current.MainPage.DisplayAlert("Registro defecto(prop)", ex.ToString(), "Ok");
                }
            }
        }
        public bool CardsVisible
        {
            get { return _cardsVisible; }
            set { SetValue(ref _cardsVisible, value); }
        }
        public Registro RegistroSave
        {
            get { return _registro; }
            set { SetValue(ref _registro, value); }
        }

        public MyCard SelectedCard
        {
            get { return _SelectedCard; }
            set { SetValue(ref _SelectedCard, value); }
        }
        /// <summary>
        /// Registry goes ahead only when this is non-null with a nonzero id; its idAux is sent as
        /// idAlquiler.
        /// </summary>
        public KeyValue myServicio
        {
            get { return _myServicio; }
            set { SetValue(ref _myServicio, value); }
        }
        public KeyValue myVehiculo
        {
            get { return _myVehiculo; }
            set { SetValue(ref _myVehiculo, value); }
        }
 
        public ObservableCollection<MyCard> Cards
        {
            get { return _Cards; }
            set { SetValue(ref _Cards, value); }
        }

        public ObservableCollection<KeyValue> Servicios
        {
            get { return _Servicios; }
            set { SetValue(ref _Servicios, value); }
        }
        public ObservableCollection<KeyValue> Vehiculos
        {
            get { return _Vehiculos; }
            set { SetValue(ref _Vehiculos, value); }
        }

        public ObservableCollection<SuitesModel> Suites
        {
            get { return _Suites; }
            set { SetValue(ref _Suites, value); }
        }

        #endregion

        #region Eventos
        public RegistroViewModel()
        {
            Instance();
        }
        #endregion

        #region Comandos
        /// <summary>
        /// Each read builds a new RelayCommand around Registry with no CanExecute condition, so
        /// only isProcessing inside Registry holds off repeated taps.
        /// </summary>
        public ICommand regCommand
        {
            get
            {
                return new RelayCommand(Registry);
            }
        }
        public ICommand cancelCommand
        {
            get
            {
                return new RelayCommand(Cancel);
            }
        }
       #endregion

        #region Metodos
        /// <summary>
        /// Runs from the constructor so that the bindings and the defecto setter find non-null,
        /// empty collections before any loader has run; the card picker starts visible until
        /// GetCardsEnable decides otherwise.
        /// </summary>
        private async void Instance()
        {
            try
            {
                apiService = new ApiServices();
                RegistroSave = new Registro();
                Cards = new ObservableCollection<MyCard>();
                Suites = new ObservableCollection<SuitesModel>();
                Servicios = new ObservableCollection<KeyValue>();
                Vehiculos = new ObservableCollection<KeyValue>();
                CardsVisible = true;
            }
            catch(Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Registro Instance", ex.ToString(), "Ok");
            }
        }

        public void GetPhotos()
        {
            try
            {
                // Suites is replaced with a new collection instead of being filled, so the view
                // sees a single property change.
                Suites = new ObservableCollection<SuitesModel>(toObsSuites());
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Registro GetPhotos", ex.ToString(), "Ok");
            }
        }

        public async void GetServices()
        {
            try
            {
                var urlBase = (Application.Current.Resources["APISecurity"]).ToString();

                // A null idSuite is concatenated as an empty string, giving
                // "/api/GetServicios?idSuite="; with idSuite 3 the path is
                // "/api/GetServicios?idSuite=3".
                var response = await apiService.GetList<KeyValue>(urlBase, "/api/GetServicios?idSuite=" + idSuite, "");

                if (!response.IsSuccess)
                {
                    // On failure the previous Servicios stay in place, and unlike the vehicle and
                    // card loaders this path leaves the modal open.
                    await Application.Current.MainPage.DisplayAlert("Error A-Servicios", response.Message, Languages.Accept);
                    return;
                }

                lstServicios = (List<KeyValue>)response.Result;
  
                Servicios = new ObservableCollection<KeyValue>(toObsServicios());
                // Preselects the first service marked valDefecto; if none is marked the result is
                // null, and Registry refuses to go ahead until the user picks one.
                myServicio = Servicios.FirstOrDefault(x => x.valDefecto == true);

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Registro GetServices", ex.ToString(), "Ok");
            }
        }

        public async void GetCardsEnable()
        {
            try
            {
                // Cards apply only when MainViewModel's gUseMyCash is set; otherwise the picker is
                // hidden and Cards stays empty.
                if (MainViewModel.GetInstance().gUseMyCash)
                {
                    var urlBase = (Application.Current.Resources["APIMyCash"]).ToString();
                    var response = await apiService.GetList<MyCard>(urlBase, "/api/GetCardsEnabled", "");

                    if (!response.IsSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error AMyCash-CardsEnabled", response.Message, Languages.Accept);
                        // isClosed means that only the first failing loader pops the modal, so a
                        // second failure does not pop again.
                        if (!isClosed) { isClosed = true; await Application.Current.MainPage.Navigation.PopModalAsync(); }
                        return;
                    }

                    // Each returned card is copied field by field into a new MyCard and added to
                    // whatever Cards already holds.
                    foreach (var item in (List<MyCard>)response.Result)
                    {
                        Cards.Add(new MyCard
                        {
                            IdConsec = item.IdConsec,
                            CodeCard = item.CodeCard,
                            DateEnabled = item.DateEnabled,
                            State = item.State,
                            IdMesa = item.IdMesa
                        });
                    }
                    // Preselects the card already tied to this table, for example the one whose
                    // IdMesa equals idMesa 12; with no match SelectedCard is null and Registry
                    // sends an empty IdTarjeta.
                    SelectedCard = Cards.FirstOrDefault(x => x.IdMesa == idMesa);
                }
                else
                {
                    CardsVisible = false;
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Registro GetCardsEnable", ex.Message, "Ok");
            }


        }

        public async void GetVehicles()
        {
            try
            {
                var urlBase = (Application.Current.Resources["APISecurity"]).ToString();

                var response = await apiService.GetList<KeyValue>(urlBase, "/api/GetVehiculos", "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Vehiculos", response.Message, Languages.Accept);
                    if (!isClosed) { isClosed = true; await Application.Current.MainPage.Navigation.PopModalAsync(); }
                    return;
                }

                lstVehiculos = (List<KeyValue>)response.Result;

                Vehiculos = new ObservableCollection<KeyValue>(toObsVehiculos());
                // As with services, the first vehicle marked valDefecto is preselected; if none is
                // marked myVehiculo stays null, which Registry accepts and sends as 0.
                myVehiculo = Vehiculos.FirstOrDefault(x => x.valDefecto == true);

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Registro GetVehicles", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Flattens the suite images held by MainViewModel: only suites whose id equals idSuite are
        /// kept, and each byte image becomes its own SuitesModel with that id, so one suite with
        /// three images yields three items.
        /// </summary>
        private ObservableCollection<SuitesModel> toObsSuites()
        {
            ObservableCollection<SuitesModel> ObsSuites = new ObservableCollection<SuitesModel>();

            try
            {
                //Del observable se filtra el id igual al actual
                foreach (SuitesModel mySuite in MainViewModel.GetInstance().CsImageSuites.OrderBy(s => s.id)
                            .Where(s => s.id == idSuite))
                {
                    foreach (var byteImage in mySuite.Imagenes)
                    {
                        var x = new SuitesModel();
                        x.id = mySuite.id;
                        x.Imagen = byteImage;
                        ObsSuites.Add(x);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is reported, and any items added before it are still returned.
                Application.Current.MainPage.DisplayAlert("Registro toObsSuites", ex.ToString(), "Ok");
            }
 
            return ObsSuites;

        }

        /// <summary>
        /// Returns a lazy query over lstServicios ordered by id; it runs only when the
        /// ObservableCollection constructor enumerates it, and it throws there if lstServicios is
        /// null.
        /// </summary>
        private IEnumerable<KeyValue> toObsServicios()
        {
            return lstServicios.OrderBy(h => h.id)
                       .Select(h => new KeyValue
                       {
                           id = h.id,
                           idAux = h.idAux,
                           name = h.name,
                           valDefecto = h.valDefecto,
                       });
        }

        /// <summary>
        /// Same as toObsServicios but without idAux, so vehicle items keep the default idAux.
        /// </summary>
        private IEnumerable<KeyValue> toObsVehiculos()
        {
            return lstVehiculos.OrderBy(h => h.id)
                       .Select(h => new KeyValue
                       {
                           id = h.id,
                           name = h.name,
                           valDefecto = h.valDefecto
                       });
        }

        private async void Registry()
        {
            try
            {
                // A tap while a registration is already under way does nothing.
                if (!isProcessing)
                {
                    // The flag is set before the confirmation, and answering No clears it again.
                    isProcessing = true;
                    if (!await Application.Current.MainPage.DisplayAlert("", "¿Desea registrar " + MainViewModel.GetInstance().gContextLabel + " " + idMesa + " ?", "Si", "No"))
                    {
                        isProcessing = false;
                        return;
                    }

                    // A missing service, or one with id 0, counts as no selection; the flag is
                    // cleared so that the user can try again.
                    if (myServicio == null || myServicio.id == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Seleccione un servicio.", "Ok");
                        isProcessing = false;
                        return;
                    }


                    // Card and vehicle are optional: with no selected card an empty string is
                    // sent, and with no vehicle 0 is sent.
                    RegistroSave.IdTarjeta = SelectedCard == null ? string.Empty : SelectedCard.CodeCard;
                    RegistroSave.idServicio = myServicio.id;
                    RegistroSave.idAlquiler = myServicio.idAux;
                    RegistroSave.idTipoCar = myVehiculo == null ? 0 : myVehiculo.id;
                    RegistroSave.nameUsu = MainViewModel.GetInstance().MyApp.NameUser;
                    RegistroSave.idMaquina = MainViewModel.GetInstance().MyApp.IdMaquina;
                    RegistroSave.idApp = MainViewModel.GetInstance().MyApp.IdApp;
                    RegistroSave.identifica = identifica;
                    // A new Habita carries the current table and suite ids on each attempt.
                    RegistroSave.mesa = new Habita();
                    RegistroSave.mesa.idMesa = idMesa;
                    RegistroSave.mesa.idSuite = idSuite;
                    RegistroSave.nOrdenPedido = MainViewModel.GetInstance().gOrdenPedido;

                    var urlBase = (Application.Current.Resources["APISecurity"]).ToString();
                    // The base URL, "/api" and "/PostRegistro" are passed to PostBool as separate
                    // arguments.
                    var response = await apiService.PostBool(urlBase, "/api", "/PostRegistro", RegistroSave);

                    if (!response.IsSuccess)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error AP-Registro", response.Message, Languages.Accept);
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                        return;
                    }

                    await Application.Current.MainPage.DisplayAlert("Guardado", "Guardado correctamente", Languages.Accept);
                    // The response text is parsed as a KeyValue, and its name is kept in
                    // gOrdenPedido, which the next registration sends as nOrdenPedido.
                    var ObjResponse = JsonConvert.DeserializeObject<KeyValue>(response.Result.ToString());
                    MainViewModel.GetInstance().gOrdenPedido = ObjResponse.name;

                    // Asks HabsInit to reload its list once the registration has been saved.
                    MainViewModel.GetInstance().HabsInit.loadHabDisponibles();
                    if (await Application.Current.MainPage.DisplayAlert("", "¿Desea agregar cargos?", "Si", "No"))
                    {
                        // The order view model is set on MainViewModel before this modal is popped
                        // and the order page is pushed in its place.
                        MainViewModel.GetInstance().LlenaPedido = new LlenaPedidoViewModel(idMesa);
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                        await Application.Current.MainPage.Navigation.PushModalAsync(new LlenaPedidoPage2());
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                        // Without charges, gInFactura decides what happens next: invoicing opens
                        // for this table, or gOrdenPedido is cleared so the next registration
                        // sends an empty order number.
                        if (MainViewModel.GetInstance().gInFactura)
                        {
                            MainViewModel.GetInstance().FacturacionViewModel = new FacturacionViewModel(idMesa);
                            await Application.Current.MainPage.Navigation.PushModalAsync(new FacturacionPage());
                        }
                        else
                        {
                            MainViewModel.GetInstance().gOrdenPedido = string.Empty;
                        }
                    }
                    // Cleared only after the whole flow, so taps during the later dialogs and
                    // navigation are still ignored.
                    isProcessing = false;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Registro Registry", ex.ToString(), "Ok");
                // Clearing the flag here lets the user retry after an unexpected error.
                isProcessing = false;
            }
        }
        private async void Cancel()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        #endregion
    }
}
