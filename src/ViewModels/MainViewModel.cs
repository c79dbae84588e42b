/*
 * Acts as the app-wide hub reached through GetInstance: it loads local settings, pulls reference
 * data from the order server and keeps the view models that pages share. Construction starts
 * ReadDataBase, which reads or seeds the local setup records, copies them into MyApp and publishes
 * the server base addresses as the APISecurity and APIMyCash resources. Instance fires the loaders
 * for version, zone and suite images, payment forms, server parameters and the start page without
 * awaiting them. GetMainDetail polls Login.IsEnabled, which GetImagesZones sets, before building
 * the start page.
 */
namespace myOrder.ViewModels
{
    using Domain;
    using Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Views;
    using Xamarin.Forms;
    using GalaSoft.MvvmLight.Command;
    using myOrder.DependencyServices;
    using myOrder.Models;
    using myOrder.Tools;
    using myOrder.Helpers;
    using Plugin.Connectivity;
    using Rg.Plugins.Popup.Services;

    public class MainViewModel : BaseViewModel
    {
        #region Attributes
        private ApiServices ApiService;

        private string _TextPopUp;

        public CamarIn camarInSave;
        public CamarOut camarOutSave;

        private Page _MainDetailPage;

        private ObservableCollection<ClaseProdViewModel> _claseProd;

        // Raised when replaced, so the start page built before login follows the one made there.
        private LlenaPedidoViewModel _LlenaPedido;

        private static MainViewModel instance;
        #endregion

        #region Commands
        public ICommand ClosePopUpCommand
        {
            get { return new RelayCommand(ClosePopUp); }
        }
        #endregion

        #region Properties

        public string TextPopUp
        {
            get { return _TextPopUp; }
            set { SetValue(ref _TextPopUp, value); }
        }

        /// <summary>
        /// Filled by GetVersion: gNumberVersionApp holds the version number, which the About popup
        /// shows, and gVersionApp the build number.
        /// </summary>
        public string gVersionApp { get; set; }
        public string gNumberVersionApp { get; set; }

        public string gOrdenPedido { get; set; }

        public Page MainDetailPage
        {
            get { return _MainDetailPage; }
            set { SetValue(ref _MainDetailPage, value); }
        }

        public SetupApp mySetUpApp { get; set; }
        public List<SetupMain> MySetUpMain { get; set; }

        /// <summary>
        /// Server parameters filled by ChargeData from the first row of /api/GetParameters; until
        /// it finishes they keep their defaults, and gContextLabel holds "Habitación".
        /// </summary>
        public int gServerPort { get; private set; }
        public int gAlterPort { get; private set; }
        public int gServerFamily2 { get; private set; }
        public string gServerHost { get; private set; }
        public string gPathReports { get; private set; }
        public string gAlterPrinter { get; private set; }
        public bool gInProduction { get; private set; }
        public bool gInFactura { get; private set; }
        public bool gIsHotel { get; private set; }
        public bool gIsMotel { get; private set; }
        public bool gUseMyCash { get; private set; }
        public bool gIsSpa { get; private set; }
        public string gContextLabel { get; private set; }
        public AppData MyApp { get; set; }
        /// <summary>
        /// The loaders clear these lists before refilling them, so running Instance again after
        /// logout replaces their entries instead of appending.
        /// </summary>
        public List<KeyValue> CsImageZones { get; set; }
        public List<SuitesModel> CsImageSuites { get; set; }

        public ObservableCollection<KeyValueModel> CsPaymentForms { get; set; }


        public ObservableCollection<ClaseProdViewModel> ProductosAll
        {
            get { return _claseProd; }
            set { SetValue(ref _claseProd, value); }
        }

        #endregion

        #region Contructor
        /// <summary>
        /// ReadDataBase is async void, so the constructor carries on past its first await and
        /// finishes before the setup records are read; until then mySetUpApp is the empty one made
        /// here and InsertDataMyApp has not yet written the API resources. Any exception here is
        /// swallowed.
        /// </summary>
        public MainViewModel()
        {
            try
            {
                this.MyApp = new AppData();
                this.mySetUpApp = new SetupApp();

                // Default label until ChargeData replaces it; the seeded menu entry name and
                // MasterDetailViewModel read it.
                this.gContextLabel = "Habitación";
                ReadDataBase();

                this.ApiService = new ApiServices();
                this.Login = new LoginViewModel();
                this.camarInSave = new CamarIn();
                this.camarInSave.idCamarera = -1;
                this.camarInSave.idLabor = -1;
                this.camarOutSave = new CamarOut();

                // Registers this object as the singleton. A GetInstance call made during
                // construction before this point, or after an exception above skipped it, builds a
                // second, separate MainViewModel.
                instance = this;
                this.MyApp.NameUser = "inicial";
                this.gOrdenPedido = string.Empty;
                this.CsImageZones = new List<KeyValue>();
                this.CsImageSuites = new List<SuitesModel>();
                this.CsPaymentForms = new ObservableCollection<KeyValueModel>();

            }
            catch (Exception)   { }

        }

        /// <summary>
        /// Reads setup record 1 and the menu list from the local database; when either is missing
        /// it seeds defaults through CrearRegInicial and reads again, then copies the settings into
        /// MyApp.
        /// </summary>
        async private void ReadDataBase()
        {
            this.mySetUpApp = await App.DatabaseSetUp.GetItemSetupAppAsync(1);
            if (this.mySetUpApp == null)
            {
                await CrearRegInicial(1);
                this.mySetUpApp = await App.DatabaseSetUp.GetItemSetupAppAsync(1);
            }

            // A null or an empty list both count as missing, so a fresh install gets the eight
            // default menu entries.
            this.MySetUpMain = await App.DatabaseSetUp.GetItemsSetupMainAsync();
            if (this.MySetUpMain == null || this.MySetUpMain.Count == 0)
            {
                await CrearRegInicial(2);
                this.MySetUpMain = await App.DatabaseSetUp.GetItemsSetupMainAsync();
            }

            InsertDataMyApp();
        }
        /// <summary>
        /// Seeds one kind of default record: 1 writes the app settings row, 2 writes the menu list,
        /// and any other id does nothing. A failed save shows an alert and is not rethrown, so
        /// ReadDataBase goes on to read again.
        /// </summary>
        private async Task CrearRegInicial(int id)
        {
            try
            {
                switch (id)
                {
                    case 1:     //---- Registros de la configuración de la app
                        SetupApp item = new SetupApp();
                        // Default ids plus the order and cash server addresses in host:port form;
                        // InsertDataMyApp splits the order address into Host and Port.
                        item.Id = 0;
                        item.IdApp = 33;
                        item.IdLugar = 1;
                        item.IdMaquina = 1;
                        item.IntranetOrder = "192.168.0.9:49300";
                       
                        item.IntranetCash = "192.168.0.9:52300";

                        await App.DatabaseSetUp.SaveItemAsync(item);
                        break;
                    case 2:     //---- Registros del setup principal
                        // The first entry's name uses gContextLabel as it stands when seeding
                        // runs; with the constructor's default that gives "Registro Habitación".
                        // Only the order entry is marked main, and the IdHabitacion and
                        // IdMechanism entries are hidden, so six of the eight show in the menu.
                        var datos = new List<SetupMain>()
                        {
                            new SetupMain { IdOption = (int)CsPage.IdHabitacion, NameOption = "Registro " + this.gContextLabel, Icon ="ic_habitacion_azul", IsMain= false,IsVisible = false },
                            new SetupMain { IdOption = (int)CsPage.IdOrder, NameOption = "Registro Pedido", IsMain= true, Icon ="Pedidos",IsVisible = true },
                            new SetupMain { IdOption = (int)CsPage.IdCamareras, NameOption = "Camarería", IsMain= false, Icon ="ic_camareria", IsVisible = true},
                             new SetupMain { IdOption = (int)CsPage.IdSupervision, NameOption = "Supervisión", IsMain= false, Icon ="Ic_supervisor", IsVisible = true   },
                            new SetupMain { IdOption = (int)CsPage.IdMechanism, NameOption = "Mecanismos", IsMain= false, Icon ="Ic_mecanismos", IsVisible = false   },
                            new SetupMain { IdOption = (int)CsGLobal.IdSetUp, NameOption = "Configuración", IsMain= false,Icon ="setUp", IsVisible = true},
                            new SetupMain { IdOption = (int)CsGLobal.IdAbout, NameOption = "Acerca de", IsMain= false, Icon="AcercaDe",IsVisible = true},
                             new SetupMain { IdOption = (int)CsGLobal.IdLogout, NameOption = "Cerrar Sesión", IsMain= false, Icon="Cerrar_Sesion",IsVisible = true},
                        };

                        await App.DatabaseSetUp.SaveListItemMainAsync(datos);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main RegInicial ->" + id.ToString(), ex.ToString(), "Ok");
            }
        }

        private void InsertDataMyApp()
        {
            this.MyApp.IdMesero = 1;
            this.MyApp.IdApp = this.mySetUpApp.IdApp;
            this.MyApp.IdLugar = this.mySetUpApp.IdLugar;
            this.MyApp.IdMaquina = this.mySetUpApp.IdMaquina;
            this.MyApp.IntranetCash = this.mySetUpApp.IntranetCash == null ? "" : this.mySetUpApp.IntranetCash;
            this.MyApp.IntranetOrder = this.mySetUpApp.IntranetOrder == null ? "" : this.mySetUpApp.IntranetOrder;

            Application.Current.Resources["APISecurity"] = "http://" + this.mySetUpApp.IntranetOrder;

            Application.Current.Resources["APIMyCash"] = "http://" + this.mySetUpApp.IntranetCash;

            string[] ipPort;
            // Splits the order address at colons: "server:49300" gives Host "server" and Port
            // 49300. Without a colon, Host and Port keep their previous values; a non-numeric port
            // makes Convert.ToInt32 throw.
            ipPort = this.MyApp.IntranetOrder.Split(':');
            if (ipPort.Length < 2) return;

            this.MyApp.Host = ipPort[0];
            this.MyApp.Port = Convert.ToInt32(ipPort[1]);
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Returns the shared instance, creating it on first use. The new object is not assigned
        /// here; its constructor stores itself in instance, so a constructor that fails before that
        /// point leaves instance null and the next call builds another.
        /// </summary>
        public static MainViewModel GetInstance()
        {
            if (instance == null)
            {
                return new MainViewModel();
            }

            return instance;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each loader is async void and handles its own errors, so they run side by side and
        /// finish in no fixed order. MasterDetailViewModel calls this again on logout to reload
        /// everything.
        /// </summary>
        async public void Instance()
        {
            try
            {
                GetVersion();
                GetImagesZones();
                GetImagesSuites();
                GetPaymentForms();
                ChargeData();
                GetMainDetail();
             
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main Instance", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Checks reachability in two steps: ApiService.CheckConnection first, then a reach test of
        /// MyApp.Host and Port from InsertDataMyApp with a 5000 millisecond timeout. Each failure
        /// shows an alert and returns false; the second also re-enables the login button.
        /// </summary>
        async private Task<bool> ValidateConnection()
        {
            var connection = await this.ApiService.CheckConnection();
            if (!connection.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", connection.Message, "Ok");
                return false;
            }
            if (!await CrossConnectivity.Current.IsRemoteReachable(this.MyApp.Host, this.MyApp.Port, 5000))
            {
                await Application.Current.MainPage.DisplayAlert("Error -> " + this.MyApp.Host + ":" + this.MyApp.Port.ToString(), connection.Message, "Ok");
                this.Login.IsEnabled = true;
                return false;
            }
            return true;
        }

        async private void GetVersion()
        {
            try
            {
                this.gNumberVersionApp = DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
                this.gVersionApp = DependencyService.Get<IAppVersionAndBuild>().GetBuildNumber();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error GetVersion", ex.ToString(), "Ok");
            }

        }
        /// <summary>
        /// Loads zone images from /api/GetImagesZones on the order server. This is the loader that
        /// enables the login button, after a failed response as well as after success, and
        /// GetMainDetail waits for that before building the start page.
        /// </summary>
        async private void GetImagesZones()
        {
            try
            {
                this.CsImageZones.Clear();

                var url = Application.Current.Resources["APISecurity"].ToString();
                var response = await this.ApiService.GetList<KeyValue>(url, "/api/GetImagesZones", "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-ImagesZonas", response.Message, Languages.Accept);
                    this.Login.IsEnabled = true;
                    return;
                }

               var  myList = (List<KeyValue>)response.Result;
                foreach (var item in myList)
                {
                    this.CsImageZones.Add(item);
                }
                this.Login.IsEnabled = true;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main GetImagesZones", ex.ToString(), "Ok");
            }

        }

        async private void GetImagesSuites()
        {
            try
            {
                this.CsImageSuites.Clear();

                var url = Application.Current.Resources["APISecurity"].ToString();
                var response = await this.ApiService.GetList<SuitesModel>(url, "/api/GetImagesSuites", "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-ImagesSuites", response.Message, Languages.Accept);
                    return;
                }

                var myList = (List<SuitesModel>)response.Result;
                foreach (var item in myList)
                {
                    this.CsImageSuites.Add(item);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main GetImagesSuites", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Public so the list can be reloaded; clearing it first keeps a reload from duplicating
        /// entries. Each KeyValue becomes a KeyValueModel, with idAux as AlterId and valDefecto as
        /// SiCambio.
        /// </summary>
        async public void GetPaymentForms()
        {
            try
            {
                this.CsPaymentForms.Clear();

                var url = Application.Current.Resources["APISecurity"].ToString();
                var response = await this.ApiService.GetList<KeyValue>(url, "/api/GetPaymentForms", "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-PaymentForms", response.Message, Languages.Accept);
                    return;
                }

                var myList = (List<KeyValue>)response.Result;
                foreach (var item in myList)
                {
                    this.CsPaymentForms.Add(new KeyValueModel
                    {
                        id = item.id,
                        name = item.name,
                        AlterId = item.idAux,
                        SiCambio = (bool)item.valDefecto,
                    });
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main GetPaymentForms", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// FromStream only stores the factory, so no MemoryStream is made here and a null array
        /// does not fail at this point; the null check then replaces the source with the named
        /// image "imagenNoDisponible". The method is synchronous, so the error alert is not
        /// awaited.
        /// </summary>
        public ImageSource ConvertImage(byte[] Image)
        {
            ImageSource imageSrc = null;

            try
            {
                imageSrc = ImageSource.FromStream(() => new MemoryStream(Image));
                if (Image == null)
                {
                    imageSrc = "imagenNoDisponible"; //! Image 
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Main ConvertImage", ex.ToString(), "Ok");
            }

            return imageSrc;
        
        }

        /// <summary>
        /// Takes the server parameters from the first row of /api/GetParameters and ignores the
        /// rest. An empty list or a failed response leaves every g value as it was, for example
        /// gContextLabel at "Habitación".
        /// </summary>
        async private void ChargeData()
        {
            try
            {
                var url = Application.Current.Resources["APISecurity"].ToString();
                var response = await this.ApiService.GetList<Parametros>(url, "/api/GetParameters", "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Parameters", response.Message, Languages.Accept);
                    return;
                }

                var myList = (List<Parametros>)response.Result;
                foreach (var item in myList)
                {
                    this.gServerPort   = item.ServerPort;
                    this.gAlterPort    = item.AlterPort;
                    this.gServerHost   = item.ServerHost;
                    this.gServerFamily2= item.ServerFamily2;
                    this.gPathReports  = item.PathReports;
                    this.gAlterPrinter = item.AlterPrinter;
                    this.gInProduction = item.InProduction;
                    this.gInFactura    = item.InFactura;
                    this.gIsHotel      = item.IsHotel;
                    this.gIsMotel      = item.IsMotel;
                    this.gIsSpa        = item.IsSpa;
                    this.gUseMyCash    = item.UseMyCash;
                    this.gContextLabel = item.ContextLabel;
                    break;
                }
                this.gContextLabel = this.gContextLabel;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main ChargeData", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Builds the start page only when the local database holds a main menu entry. Whatever
        /// option that entry has is replaced in memory with the order option, so the start page is
        /// always the order page, and the change is not saved here. The loop checks Login.IsEnabled
        /// every 500 milliseconds, so the page is made only after GetImagesZones or a login has
        /// enabled the button.
        /// </summary>
        async private void GetMainDetail()
        {
            try
            {
                SetupMain myMain = await App.DatabaseSetUp.GetMainAsync();
                if (myMain != null)
                {
                    myMain.IdOption = (int)CsPage.IdOrder;
                    do
                    {
                        await Task.Delay(500);
                    } while (!this.Login.IsEnabled);

                    var tipoPag = await GetTypePage(myMain.IdOption);
                    // Activator needs a parameterless constructor; a null type from GetTypePage
                    // makes it throw, and the catch below shows the error.
                    this.MainDetailPage = (Page)Activator.CreateInstance(tipoPag);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("MasterDetail MainDetail", ex.ToString(), "Ok");
            }
        }
        /// <summary>
        /// Maps a menu option to its page type and first puts fresh view models for that page on
        /// the singleton, mirroring the page cases of MasterDetailViewModel.OpenPage. IdNovedad,
        /// unknown options and exceptions all return null; unknown options and exceptions also show
        /// an alert.
        /// </summary>
        async private Task<Type> GetTypePage(int idOption)
        {
            try
            {
                switch (idOption)
                {
                    case (int)CsPage.IdHabitacion:
                        MainViewModel.GetInstance().HabsInit = new HabsInitViewModel();
                        return typeof(HabsInitPage);

                    case (int)CsPage.IdOrder:
                        MainViewModel.GetInstance().LlenaPedido = new LlenaPedidoViewModel(-1);
                        return typeof(LlenaPedidoPage2);

                    // The IdCamareras page gets the supervision view models as well as the two
                    // Camar ones.
                    case (int)CsPage.IdCamareras:
                        MainViewModel.GetInstance().CamarIn = new CamarInViewModel();
                        MainViewModel.GetInstance().CamarOut = new CamarOutViewModel();

                        MainViewModel.GetInstance().SupervisionMain = new SupervisionMainViewModel();
                        MainViewModel.GetInstance().Supervision = new SupervisionViewModel();
                        MainViewModel.GetInstance().subSupervision = new subSupervisionVIewModel();
                        return typeof(MainCamarTabbedPage);

                    case (int)CsPage.IdSupervision:
                        MainViewModel.GetInstance().SupervisionMain = new SupervisionMainViewModel();
                        MainViewModel.GetInstance().Supervision = new SupervisionViewModel();
                        MainViewModel.GetInstance().subSupervision = new subSupervisionVIewModel();
                        MainViewModel.GetInstance().TrazabilidadViewModel = new TrazabilidadViewModel();
                        return typeof(SupervisorTabbedPage);

                    case (int)CsPage.IdMechanism:
                        MainViewModel.GetInstance().MechanismsViewModel = new MecanismosViewModel();
                        return typeof(MecanismosPage);

                    case (int)CsGLobal.IdLogout:
                        return typeof(LoginPage);

                    case (int)CsPage.IdNovedad:
                        break;

                    default:
                        await Application.Current.MainPage.DisplayAlert("Type Page Invalid", "-> " + idOption.ToString(), "Ok");
                        break;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main GetTypePage", "-> " + ex.Message, "Ok");

            }
            return null;
        }

        /// <summary>
        /// Pops the topmost popup with animation, such as the one MasterDetailViewModel pushes for
        /// the About entry.
        /// </summary>
        async private void ClosePopUp()
        {
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Main ClosePopUp", ex.ToString(), "Ok");
            }
        }
        #endregion


        /// <summary>
        /// Page view models shared through the singleton; the login and menu code replace them with
        /// new instances before opening the matching page, so each visit starts fresh.
        /// </summary>
        public SetUpViewModel SetUp { get; set; }
        public CamarInViewModel CamarIn { get; set; }
        public CamarOutViewModel CamarOut { get; set; }
        public HabsInitViewModel HabsInit { get; set;}
        public FacturacionViewModel FacturacionViewModel { get; set; }
        public LoginViewModel Login { get; set; }
        public LlenaPedidoViewModel LlenaPedido
        {
            get { return _LlenaPedido; }
            set { SetValue(ref _LlenaPedido, value); }
        }
        public NewProductViewModel NewProduct { get; set; }
        public MyOrderViewModel MyOrderProducts { get; set; }
        public MasterDetailViewModel MasterDetailViewModel { get; set; }
        public MecanismosViewModel MechanismsViewModel { get; set; }
        public NovedadViewModel newNovedad { get; set; }
        public RegistroViewModel Registro { get; set; }
        public subCamarOutViewModel subCamarOut { get; set; }
        public subSupervisionVIewModel subSupervision { get; set; }
        public SupervisionMainViewModel SupervisionMain { get; set; }
        public SupervisionViewModel Supervision { get; set; }
        public TrazabilidadViewModel TrazabilidadViewModel  { get; set; }
        public StocksViewModel StocksInfo { get; set; }

    }
}
