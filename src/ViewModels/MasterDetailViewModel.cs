/*
 * Backs the side menu of the master-detail shell: on construction it builds one menu item for each
 * visible setup entry, and choosing an item opens the matching page in the detail area.
 * ItemSelected's setter calls OpenPage on every assignment, so OpenPage also runs when this code
 * sets or clears the selection itself. Page options put fresh view models on the MainViewModel
 * singleton before the page is built, while setup, about and logout are handled in place.
 */
namespace myOrder.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using myOrder.Models;
    using myOrder.Tools;
    using myOrder.Views;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;

    public class MasterDetailViewModel : BaseViewModel
    {
        #region Atributes

        private bool _IsPresented;
        private string _gContextLabel;
        private MasterDetailModel _ItemSelected;

        private ObservableCollection<MasterDetailModel> _CsItems;

        #endregion

        #region Contructors
        public MasterDetailViewModel()
        {
            Instance();
        }
        #endregion

        #region Properties
        public bool IsPresented
        {
            get { return this._IsPresented; }
            set { SetValue(ref this._IsPresented, value); }
        }

        public string gContextLabel
        {
            get { return this._gContextLabel; }
            set { SetValue(ref _gContextLabel, value); }
        }

        public ObservableCollection<MasterDetailModel> CsItems
        {
            get { return this._CsItems; }
            set { SetValue(ref this._CsItems, value); }
        }

        public MasterDetailModel ItemSelected
        {
            get { return this._ItemSelected; }
            set
            {
                SetValue(ref this._ItemSelected, value);
                // Runs on every assignment, including null; with null, OpenPage skips the switch
                // and only closes the menu.
                OpenPage();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the menu items from MainViewModel's setup list, keeping only visible entries in
        /// their stored order.
        /// </summary>
        async private void Instance()
        {
            try
            {
                // Copied once, so a later change made by ChargeData does not reach this menu.
                this.gContextLabel = MainViewModel.GetInstance().gContextLabel;
                this.CsItems = new ObservableCollection<MasterDetailModel>();
                // This assignment already runs OpenPage, which acts only if the new item's
                // TargetType is set.
                this.ItemSelected = new MasterDetailModel();

                // Reloads the list from the database when the singleton has none yet, for example
                // while ReadDataBase has not finished.
                if (MainViewModel.GetInstance().MySetUpMain == null || MainViewModel.GetInstance().MySetUpMain.Count == 0)
                {
                    MainViewModel.GetInstance().MySetUpMain = await App.DatabaseSetUp.GetItemsSetupMainAsync();
                }
                foreach (var item in MainViewModel.GetInstance().MySetUpMain)
                {
                    if (item.IsVisible)
                    {
                        // ContentPage is a placeholder that lets OpenPage's null check pass;
                        // OpenPage sets the real type from IdOpcion.
                        this.CsItems.Add(new MasterDetailModel
                        {
                            IdOpcion = item.IdOption,
                            Icon = item.Icon,
                            ItemMenu = item.NameOption,
                            TargetType = typeof(ContentPage),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("MasterDetail Instance", ex.ToString(), "Ok");
            }
        }

        async public void OpenPage()
        {
            try
            {
                // Set to false by the options that act without replacing the detail page.
                var isOpenPage = true;

                if (this.ItemSelected != null && this.ItemSelected.TargetType != null)
                {
                    switch (this.ItemSelected.IdOpcion)
                    {
                        // Each page option sets the real target type and first replaces that
                        // page's view models on the singleton.
                        case (int)CsPage.IdHabitacion:
                            this.ItemSelected.TargetType = typeof(HabsInitPage);
                            MainViewModel.GetInstance().HabsInit = new HabsInitViewModel();
                            break;

                        case (int)CsPage.IdOrder:
                            this.ItemSelected.TargetType = typeof(LlenaPedidoPage2);
                            MainViewModel.GetInstance().LlenaPedido = new LlenaPedidoViewModel(-1);
                            break;

                        case (int)CsPage.IdCamareras:
                            
                            this.ItemSelected.TargetType = typeof(MainCamarTabbedPage);

                            MainViewModel.GetInstance().CamarIn = new CamarInViewModel();
                            MainViewModel.GetInstance().CamarOut = new CamarOutViewModel();
                            
                            MainViewModel.GetInstance().SupervisionMain = new SupervisionMainViewModel();
                            MainViewModel.GetInstance().Supervision = new SupervisionViewModel();
                            MainViewModel.GetInstance().subSupervision = new subSupervisionVIewModel();
                            break;

                        case (int)CsPage.IdSupervision:
                            this.ItemSelected.TargetType = typeof(SupervisorTabbedPage);
                            MainViewModel.GetInstance().SupervisionMain = new SupervisionMainViewModel();
                            MainViewModel.GetInstance().Supervision = new SupervisionViewModel();
                            MainViewModel.GetInstance().subSupervision = new subSupervisionVIewModel();
                            MainViewModel.GetInstance().TrazabilidadViewModel = new TrazabilidadViewModel();
                            break;

                        case (int)CsPage.IdMechanism:
                            this.ItemSelected.TargetType = typeof(MecanismosPage);
                            MainViewModel.GetInstance().MechanismsViewModel = new MecanismosViewModel();
                            break;

                        case (int)CsGLobal.IdSetUp:
                            isOpenPage = false;
                            // The setup page opens only when the stored login, trimmed and
                            // upper-cased, and the password match fixed values; otherwise choosing
                            // this entry does nothing.
                            if (MainViewModel.GetInstance().MyApp.NameUser.Trim().ToUpper() == "SETUPADMIN" && MainViewModel.GetInstance().MyApp.PassWord == "<SETUP_PASSWORD>")
                            {

                                MainViewModel.GetInstance().SetUp = new SetUpViewModel();
                                await ((VisualElement)Application.Current.MainPage).Navigation.PushAsync(new SetUpPage());
                            }
                            break;

                        case (int)CsGLobal.IdAbout:
                            isOpenPage = false;
                            // The popup text is set on the singleton before the popup is pushed.
                            MainViewModel.GetInstance().TextPopUp = "Versión " + MainViewModel.GetInstance().gNumberVersionApp;
                            await PopupNavigation.Instance.PushAsync(new PopUp(), true);
                            break;

                        case (int)CsGLobal.IdLogout:
                            this.ItemSelected.TargetType = typeof(LoginPage);
                            // Logout swaps the root to the login page, disables its button and
                            // reruns MainViewModel.Instance, whose GetImagesZones enables the
                            // button again after the reload. The early return skips clearing the
                            // selection and closing the menu.
                            Application.Current.MainPage = new LoginPage();
                            MainViewModel.GetInstance().Login.IsEnabled = false;
                            MainViewModel.GetInstance().Instance();
                            return;

                        default:
                            isOpenPage = false;
                            await Application.Current.MainPage.DisplayAlert("MyOrder", "Opción inválida", "Ok");
                            break;
                    }

                    // Wraps a new instance of the chosen page type in a NavigationPage as the new
                    // detail; the type needs a parameterless constructor.
                    if (isOpenPage)
                        App.MasterDetailPage.Detail = new NavigationPage((Page)Activator.CreateInstance(this.ItemSelected.TargetType));

                    // Clearing the selection runs OpenPage again with null and lets the same entry
                    // be chosen again later.
                    this.ItemSelected = null;
                }

            }
            catch (Exception ex)
            {
                // Cleared on failure too, so a failed choice can be retried.
                this.ItemSelected = null;
                await Application.Current.MainPage.DisplayAlert("MasterDetail OpenPage", ex.ToString(), "Ok");
            }
            // Closes the menu after every outcome except logout.
            this.IsPresented = false;
        }

        public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create("CurrentPage", typeof(Page), typeof(Page), default(Page)); 
        #endregion
    }
}
