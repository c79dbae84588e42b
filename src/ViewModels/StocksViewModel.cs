/*
 * Lets the user pick a warehouse, list its stock and ask the server to print that stock. The
 * constructor starts LoadBodegas, which fills Bodegas sorted by name. LoadStocks and PrintStock
 * both need BodegaSel, and each shows an alert and stops when it is null. Each call reads the
 * APISecurity resource and goes through the one ApiServices instance. Every failure is shown in an
 * alert, and a failed response also pops the current page.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{

    public class StocksViewModel : BaseViewModel
    {
        #region Services
        private ApiServices apiServices;
        private StocksServices StocksServ;

        #endregion
        #region Attributes
        /// <summary>
        /// These backing fields raise change notices through SetValue, so the view refreshes when a
        /// whole new collection or selection is assigned.
        /// </summary>
        private ObservableCollection<StocksModel> _stocks;
        private ObservableCollection<KeyValue> _bodegas;
        private KeyValue _bodegaSel;

        public ObservableCollection<KeyValue> Bodegas
        {
            set
            {
                SetValue(ref this._bodegas, value);
            }
            get => _bodegas;
        }

        public KeyValue BodegaSel
        {
            get
            {
                return _bodegaSel;
            }
            set
            {
                SetValue(ref this._bodegaSel, value);
            }
        }

        #endregion
        #region Propiedades

        /// <summary>
        /// StocksList and BodegaList are plain properties that hold the raw server results; only
        /// the Stocks and Bodegas copies notify the view.
        /// </summary>
        public List<StocksModel> StocksList { get; set; }
        public List<KeyValue> BodegaList { get; set; }

        public ObservableCollection<StocksModel> Stocks
        {
            set
            {
                SetValue(ref this._stocks, value);
            }
            get => _stocks;
        }
        #endregion


        public StocksViewModel()
        {
            apiServices = new ApiServices();
            // LoadBodegas is async void, so the constructor returns before the warehouse list
            // arrives, and Bodegas stays null until then.
            this.LoadBodegas();
        }

        #region Commands
        /// <summary>
        /// Each read of these properties builds a new RelayCommand with no can-execute check, so a
        /// missing selection is caught inside the handlers.
        /// </summary>
        public ICommand PrintStockCommand
        {
            get
            {
                return new RelayCommand(PrintStock);
            }
        }

        public ICommand SearchStockCommand
        {
            get
            {
                return new RelayCommand(SearchStock);
            }
        }
        #endregion

        void SearchStock()
        {
            LoadStocks();
        }

        /// <summary>
        /// Sends the machine id from MyApp and the selected warehouse id as query values. For
        /// machine 3 and warehouse 7 the path is /api/PrintStocks?MaquinaId=3&amp;BodegaId=7. Only
        /// IsSuccess is checked, the returned list is not read, and success shows nothing.
        /// </summary>
        async void PrintStock()
        {
            try
            {
                if (BodegaSel is null)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Debe seleccionar una bodega", "OK");
                    return;
                }
                string APISecured = Application.Current.Resources["APISecurity"].ToString();
                var response = await apiServices.GetList<StocksModel>(APISecured, "/api/PrintStocks?MaquinaId=" + MainViewModel.GetInstance().MyApp.IdMaquina.ToString()
                    + "&BodegaId=" + BodegaSel.id.ToString(), "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error Impresión", response.Message, Languages.Accept);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }
            }
            catch (Exception ex)
            {
                // An async void handler would otherwise lose the exception; the full ex.ToString()
                // text, stack trace included, is shown.
                await Application.Current.MainPage.DisplayAlert("Leer inventarios", ex.ToString(), "Ok");
            }
        }

        public async void LoadStocks()
        {
            try
            {
                if (BodegaSel is null)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Debe seleccionar una bodega", "OK");
                    return;
                }

                string APISecured = Application.Current.Resources["APISecurity"].ToString();
                // The selected warehouse id goes in the query string, as in
                // /api/GetStocks?bodegaId=7.
                var response = await apiServices.GetList<StocksModel>(APISecured, "/api/GetStocks?bodegaId=" + BodegaSel.id.ToString(), "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-HuespXIdHab", response.Message, Languages.Accept);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }

                // The cast expects Result to be a List<StocksModel>; any other type throws
                // InvalidCastException, which the catch reports.
                this.StocksList = (List<StocksModel>)response.Result;
                Stocks = new ObservableCollection<StocksModel>(this.ToObsHabHuesp());
                // An empty result replaces the list silently; the Actualizado alert appears only
                // when at least one row came back.
                if (Stocks != null && Stocks.Count > 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Actualizado", "OK");
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Leer inventarios", ex.ToString(), "Ok");
            }
        }

        public async void LoadBodegas()
        {
            try
            {
                string APISecured = Application.Current.Resources["APISecurity"].ToString();
                // There is no query string, so the whole warehouse list is fetched once per view
                // model.
                Response response = await apiServices.GetList<KeyValue>(APISecured, "/api/GetBodegas", "");

                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-HuespXIdHab", response.Message, Languages.Accept);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }

                this.BodegaList = (List<KeyValue>)response.Result;
                // The list is replaced in one assignment, so the view gets a single change notice.
                Bodegas = new ObservableCollection<KeyValue>(this.ToObsBodegas());
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Leer inventarios", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Returns a lazy, name-sorted sequence of new KeyValue objects copied from BodegaList. A
        /// null BodegaList makes OrderBy throw ArgumentNullException, which LoadBodegas catches.
        /// </summary>
        IEnumerable<KeyValue> ToObsBodegas()
        {
            return this.BodegaList.OrderBy(h => h.name)
                          .Select(h => new KeyValue
                          {
                              id = h.id,
                              name = h.name
                          });
        }

        IEnumerable<StocksModel> ToObsHabHuesp()
        {
            // Reads the StocksList of the instance that MainViewModel holds as StocksInfo, sorts
            // it by Producto and copies six fields into new StocksModel objects. Any other
            // StocksModel properties keep their defaults.
            return MainViewModel.GetInstance().StocksInfo.StocksList.OrderBy(h => h.Producto)
                          .Select(h => new StocksModel
                          {
                              Bodega = h.Bodega,
                              BodegaId = h.BodegaId,
                              Cantidad = h.Cantidad,
                              Producto = h.Producto,
                              ProductoId = h.ProductoId,
                              CostoTotal = h.CostoTotal
                          });
        }


    }
}
