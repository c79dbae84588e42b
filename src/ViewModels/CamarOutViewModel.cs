/*
 * Loads attendants, incident types, incident classes and rooms assigned to attendants from the
 * API, and shows the rooms for the chosen attendant. The constructor starts four async void
 * loaders without awaiting them, so they finish in whatever order their responses arrive. Rooms
 * land in lstHabSucias and reach the view through HabSucias, which ClasificaHabs rebuilds for one
 * attendant or, for id -9, for every room. Both a new MyCamarero pick and a finished room load go
 * through ClasificaHabs. A failing loader shows an alert, and the shared isClosed flag lets only
 * the first failure pop the page.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using myOrder.Helpers;

namespace myOrder.ViewModels
{
    public class CamarOutViewModel : BaseViewModel
    {
        #region Services
        /// <summary>
        /// Created once in the constructor and used by all four loaders.
        /// </summary>
        private ApiServices apiService;
        #endregion

        #region Atributes
        private ObservableCollection<Camarero> _camareros;
        private ObservableCollection<subCamarOutViewModel> _habSucias;
        /// <summary>
        /// Raw API results. HabSucias and Camareros are sorted copies built from these lists.
        /// </summary>
        private List<Camarero> lstCamareros;
        private List<Habita> lstHabSucias;
        private Camarero _myCamarero;
        private Habita _myHab;
        private CamarOut _camarSave;
        private bool _detailVis;
        private bool isProcessing;
        /// <summary>
        /// Never reset to false, so after one pop a later failure on the same instance only shows
        /// its alert.
        /// </summary>
        private bool isClosed;
        private bool _isRefreshHabs;
        private bool _viewDetails;

        /// <summary>
        /// Filled by LoadNovedades. It stays null until that response arrives or if the call fails.
        /// </summary>
        public List<Novedad> lsNovedadesGen;
        /// <summary>
        /// Filled by LoadClsNovedades, with an extra "TODAS" entry whose id is -9 appended at the
        /// end.
        /// </summary>
        public List<Novedad> lsClsNovedadesGen;
        #endregion

        #region Properties
        public ObservableCollection<Camarero> Camareros
        {
            get { return _camareros; }
            set { SetValue(ref _camareros, value); }
        }

        public Camarero MyCamarero
        {
            get { return _myCamarero; }

            set
            {

                SetValue(ref _myCamarero, value);
                if (value != null)
                {
                    // Every non-null pick rebuilds HabSucias from lstHabSucias. A pick made
                    // before LoadHabsCamar has filled that list is applied when the rooms arrive.
                    ClasificaHabs(value.IdCamarero);
                }
            }
        }

        public ObservableCollection<subCamarOutViewModel> HabSucias
        {
            get { return _habSucias; }
            set { SetValue(ref _habSucias, value); }
        }

        public Habita myHab
        {
            get { return _myHab; }
            set { SetValue(ref _myHab, value); }
        }

        public bool detailVis
        {
            get { return _detailVis; }
            set { SetValue(ref _detailVis, value); }
        }

        public bool IsRefreshHabs
        {
            get { return _isRefreshHabs; }
            set { SetValue(ref _isRefreshHabs, value); }
        }

        public bool viewDetails
        {
            get { return _viewDetails; }
            set { SetValue(ref _viewDetails, value); }
        }
        #endregion

        #region Commands

        public ICommand RefreshCargosCommand
        {
            get
            {
                // A new RelayCommand is built on each read of the property. Pull-to-refresh
                // reloads the whole list and applies the attendant filter in force again.
                return new RelayCommand(LoadHabsCamar);
            }
        }


        #endregion

        #region Constructor
        /// <summary>
        /// Each loader returns to this constructor at its first await. An exception after that
        /// point is handled by the loader's own catch, not by the catch below.
        /// </summary>
        public CamarOutViewModel()
        {
            try
            {
                this.detailVis=false;
                this.apiService = new myOrder.Services.ApiServices();
                // Read from the shared MainViewModel instance when the page's view model is built.
                _camarSave = MainViewModel.GetInstance().camarOutSave;

                this.LoadCamareros();
                this.LoadNovedades();
                this.LoadClsNovedades();
                // If rooms arrive before any attendant is picked, ClasificaHabs gets -9 and
                // HabSucias lists every room.
                this.LoadHabsCamar();
            }
            catch (Exception ex)
            {
                // The alert task is not awaited, so the constructor returns while the alert is
                // showing.
                var a = Application.Current.MainPage.DisplayAlert("CamarOut Ctor", ex.ToString(), "OK");
            }

        }
        #endregion

        public async void LoadCamareros()
        {
            try
            {
                Camarero camarAll = new Camarero();
                camarAll.IdCamarero = -9;
                camarAll.NameCamarero = "Todos";

                var userApi = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiService.GetList<Camarero>(userApi, "/api/GetCamareros", "");


                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Camareros",
                    response.Message, Languages.Accept);
                    // On failure the alert is shown and the page is popped. If more than one
                    // loader fails, only the first one pops.
                    if (!this.isClosed) { this.isClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }



                // The cast requires GetList to have returned a List<Camarero>. Any other type
                // throws and ends up in the catch below.
                this.lstCamareros = (List<Camarero>)response.Result;
                // It is added after the server entries, but ToObsCamareros sorts by id. With
                // server ids 1, 2 and 3, the list shows -9 first.
                lstCamareros.Add(camarAll);
                // ToObsCamareros builds new Camarero objects, so the picker's items are not the
                // instances held in lstCamareros.
                this.Camareros = new ObservableCollection<Camarero>(this.ToObsCamareros());

            }
            catch (Exception e)
            {

                await Application.Current.MainPage.DisplayAlert("CamarOut loadCamareros", e.ToString(), "Ok");
            }

        }

        public async void LoadNovedades()
        {
            try
            {
                var userApi = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiService.GetList<Novedad>(userApi, "/api/GetTipNovedad", "");


                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-TipNovedades",
                    response.Message, Languages.Accept);
                    if (!this.isClosed) { this.isClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }



                this.lsNovedadesGen = (List<Novedad>)response.Result;

            }
            catch (Exception e)
            {

                await Application.Current.MainPage.DisplayAlert("CamarOut loadNovedades", e.ToString(), "Ok");
            }
        }

        public async void LoadClsNovedades()
        {
            try
            {
                // The "TODAS" entry with id -9 is added only after a successful response.
                Novedad clsNovedadAll = new Novedad();
                clsNovedadAll.idClaseNovedad = -9;
                clsNovedadAll.nameClaseNovedad = "TODAS";

                var userApi = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiService.GetList<Novedad>(userApi, "/api/GetClaseNovedad", "");


                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-ClaseNovedad",
                    response.Message, Languages.Accept);
                    if (!this.isClosed) { this.isClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }


                this.lsClsNovedadesGen = (List<Novedad>)response.Result;
                this.lsClsNovedadesGen.Add(clsNovedadAll);
            }
            catch (Exception e)
            {

                await Application.Current.MainPage.DisplayAlert("CamarOut loadClsNovedades", e.ToString(), "Ok");
            }
        }



        public async void LoadHabsCamar()
        {
            try
            {
                string a = "";
                var userApi = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiService.GetList<Habita>(userApi, "/api/GetHabCamar", a);

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-HabCamar Out", response.Message, "OK");
                    if (!this.isClosed) { this.isClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }

                // The room list is replaced on every load, including pull-to-refresh.
                this.lstHabSucias = (List<Habita>)response.Result;
                // The attendant filter in force is applied again. With no pick, -9 shows every
                // room.
                this.ClasificaHabs(this.MyCamarero == null ? -9 : this.MyCamarero.IdCamarero);
                // This clears the refresh indicator that the view sets when the user pulls to
                // refresh.
                IsRefreshHabs = false;

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("CamarOut loadHabsCamar", e.ToString(), "Ok");
                IsRefreshHabs = false;
            }
        }

        /// <summary>
        /// Nothing happens until rooms are loaded. With rooms belonging to attendants 3, 3 and 5,
        /// idCamar 3 gives two rows, -9 gives three, and 7 gives an empty collection.
        /// </summary>
        public void ClasificaHabs(int idCamar)
        {
            try
            {
                if (this.lstHabSucias == null) { return; }
                if (idCamar != -9)
                {
                    List<Habita> lsTempo = this.lstHabSucias.FindAll(x => x.idCamarero == idCamar);

                    // A new collection replaces HabSucias, so the view rebinds the whole list
                    // instead of getting item changes.
                    this.HabSucias = new ObservableCollection<subCamarOutViewModel>(this.ToObsHabSucias(lsTempo));
                }
                else
                {
                    this.HabSucias = new ObservableCollection<subCamarOutViewModel>(this.ToObsHabSucias());
                }
            }
            catch (Exception e)
            {
                // The alert is not awaited, and HabSucias keeps its previous contents.
                var a = Application.Current.MainPage.DisplayAlert("CamarOut clasificaHabs",e.ToString(), "Ok");
                
            }
        }

        #region Metodos
        /// <summary>
        /// Only id and name are copied, sorted by ascending id. The query is deferred until the
        /// ObservableCollection constructor enumerates it.
        /// </summary>
        private IEnumerable<Camarero>
      ToObsCamareros()
        {
            return lstCamareros
          .OrderBy(h => h.IdCamarero)
          .Select(h => new Camarero
          {
              IdCamarero = h.IdCamarero,
              NameCamarero = h.NameCamarero
              
          });
        }
        /// <summary>
        /// A null argument means all rooms in lstHabSucias. Both branches sort ascending by
        /// FechaSucia, so the earliest entries come first, and copy the same six fields.
        /// </summary>
        private IEnumerable<subCamarOutViewModel>
      ToObsHabSucias(List<Habita> lsTempo = null)
        {
            if (lsTempo == null)
            {
                return lstHabSucias
          .OrderBy(h => h.FechaSucia)
          .Select(h => new subCamarOutViewModel
          {
              idMesa = h.idMesa,
              FechaSucia = h.FechaSucia,
              NameCamarero= h.NameCamarero,
              NameSuite = h.NameSuite,
              Tiempo = h.Tiempo,
              idCtrlCama=h.idCtrlCama
              
          });
            }
            else
            {
                return lsTempo
          .OrderBy(h => h.FechaSucia)
          .Select(h => new subCamarOutViewModel
          {
              idMesa = h.idMesa,
              FechaSucia = h.FechaSucia,
              NameCamarero = h.NameCamarero,
              NameSuite = h.NameSuite,
              Tiempo = h.Tiempo,
              idCtrlCama = h.idCtrlCama
          });
            }
        }
        #endregion

    }

    
}
