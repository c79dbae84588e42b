/*
 * Shows the available rooms of one zone. The constructor builds the zone list from
 * MainViewModel.CsImageZones, ordered by id and with their images converted, and then loads the
 * rooms of the zone at index Zona from the API. Both commands reload the rooms for whatever Zona
 * currently holds, so Zona works as a position in zonasHabs, not as a zone id.
 */
using System;
using System.Security;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Models;
using myOrder.Services;
using myOrder.Repository;

namespace myOrder.ViewModels
{
    public class HabsInitViewModel : BaseViewModel
    {
        #region Attributes
        private ApiServices apiService;
        private bool _IsRefreshHabs;
        private bool _IsReservedHabs;

        private int _idZona;

        List<Habita> lsHabsDispo;
        List<KeyValue> _lsZonas;
        KeyValue _myZona;
        ObservableCollection<subHabsInitViewModel> _habDisponibles;
        ObservableCollection<KeyValueModel> _zonas;
        #endregion

        #region Properties
        /// <summary>
        /// loadHabDisponibles reads zonasHabs[Zona], so the value must be a valid index; the
        /// initial 0 needs at least one zone.
        /// </summary>
        public int Zona
        {
            get
            {
                return _idZona;
            }
            set
            {
                SetValue(ref _idZona, value);
            }
        }
        public ObservableCollection<subHabsInitViewModel> HabDisponibles
        {
            get => this._habDisponibles;
            set => SetValue(ref _habDisponibles, value);
        }
        public ObservableCollection<KeyValueModel> zonasHabs
        {
            get => this._zonas;
            set => SetValue(ref _zonas, value);
        }
        public bool IsRefreshHabs
        {
            get => this._IsRefreshHabs;
            set => SetValue(ref _IsRefreshHabs, value);
        }
        public bool IsReservedHabs
        {
            get => this._IsReservedHabs;
            set => SetValue(ref _IsReservedHabs, value);
        }
        #endregion

        #region Constructor
        public HabsInitViewModel()
        {
            this.apiService = new ApiServices();
            HabDisponibles = new ObservableCollection<subHabsInitViewModel>();

            Zona = 0;

            GetZones();
        }
        #endregion

        /// <summary>
        /// If CsImageZones is null, toObsZonas returns null and the ObservableCollection
        /// constructor throws, which is caught here. loadHabDisponibles is not awaited, so
        /// IsRefreshHabs is cleared before the rooms arrive and is cleared again when loading ends.
        /// </summary>
        public void GetZones()
        {
            try
            {
                zonasHabs = new ObservableCollection<KeyValueModel>(toObsZonas());

                loadHabDisponibles();

                IsRefreshHabs = false;
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("HabsInit GetZones", ex.Message, "Ok");
                IsRefreshHabs = false;
            }
        }

        public async void loadHabDisponibles()
        {
            try
            {
                // Emptying the current list first leaves the view blank while the request runs; a
                // new collection then replaces it.
                HabDisponibles.Clear();

                string UrlService = Application.Current.Resources["APISecurity"].ToString();
                Response responses = await apiService.GetList<Habita>(UrlService, "/api/GetHabsDispo?idZona=" + zonasHabs[Zona].id.ToString());

                if (!responses.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-HabsDispo", responses.Message, Languages.Accept);
                    return;
                }

                lsHabsDispo = (List<Habita>)responses.Result;



                // If the reply gives no list, toObsHabsDispo returns null and the constructor
                // throws, which the catch reports.
                HabDisponibles = new ObservableCollection<subHabsInitViewModel>(toObsHabsDispo());

                IsRefreshHabs = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("HabsInit loadHabDisponibles", ex.ToString(), "Ok");
                IsRefreshHabs = false;
            }
        }

        private IEnumerable<KeyValueModel> toObsZonas()
        {
            if (MainViewModel.GetInstance().CsImageZones != null)
            {
                return MainViewModel.GetInstance().CsImageZones.OrderBy(z => z.id).Select(z => new KeyValueModel
                {
                    id = z.id,
                    name = z.name,
                    Imagen = MainViewModel.GetInstance().ConvertImage(z.Imagen),
                });
            }

            return null;
        }

        private IEnumerable<subHabsInitViewModel> toObsHabsDispo()
        {
            if (lsHabsDispo != null)
            {
                // Rooms are shown ordered by idMesa.
                return lsHabsDispo.OrderBy(h => h.idMesa).Select(h => new subHabsInitViewModel
                {
                    idEstado = h.idEstado,
                    nameEstado = h.nameEstado,
                    idMesa = h.idMesa,
                    nameMesa = h.nameMesa,
                    idSuite = h.idSuite,
                    NameSuite = h.NameSuite,
                });
            }

            return null;
        }

        #region Commands
        public ICommand RefreshCargosCommand
        {
            get
            {
                return new RelayCommand(loadHabDisponibles);
            }
        }
        public ICommand ZonaSelected
        {
            get
            {
                // Runs the same load as the refresh command and relies on the binding having
                // already written the new index into Zona.
                return new RelayCommand(loadHabDisponibles);
            }
        }
        #endregion
    }
}
