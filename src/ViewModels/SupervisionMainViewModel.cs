/*
 * Loads the rooms to supervise and shows each one as a subSupervisionVIewModel row, sorted by
 * idMesa. The constructor and RefreshCargosCommand both run loadHabs, and subCamarOutViewModel
 * runs it again through MainViewModel after a save. IsRefreshHabs is set back to false on every
 * path: success, failed response or exception.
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
    public class SupervisionMainViewModel : BaseViewModel
    {
        #region Services
        private ApiServices apiService;

        #endregion

        #region Commands
        public ICommand RefreshCargosCommand
        {
            get
            {
                return new RelayCommand(loadHabs);
            }
        }
        #endregion

        ObservableCollection<subSupervisionVIewModel> _habsSupervisa;
        List<Habita> _lsHabsSupervisa;
        bool _IsRefreshHabs;
        /// <summary>
        /// lsHabsSupervisa keeps the raw server list, and HabsSupervisa holds new row objects
        /// copied from it.
        /// </summary>
        public List<Habita> lsHabsSupervisa { set { SetValue(ref _lsHabsSupervisa, value); } get { return _lsHabsSupervisa; } }

        public ObservableCollection<subSupervisionVIewModel> HabsSupervisa
        {
            set
            {
                SetValue(ref this._habsSupervisa, value);
            }
            get { return this._habsSupervisa; }
        }

        public bool IsRefreshHabs
        {
            set
            {
                SetValue(ref this._IsRefreshHabs, value);
            }
            get { return this._IsRefreshHabs; }
        }


        public SupervisionMainViewModel()
        {
            this.apiService = new ApiServices();
            // loadHabs is async void, so the constructor returns before the rooms arrive.
            this.loadHabs();
        }


        public async void loadHabs()
        {
            try
            {
                string APISecured = Application.Current.Resources["APISecurity"].ToString();

                var response = await apiService.GetList<Habita>(APISecured, "/api/GetHabsSupervisa", "");

                if (!response.IsSuccess)
                {
                    // IsRefreshHabs is cleared before the await, so it is already false while the
                    // alert is open.
                    IsRefreshHabs = false;
                    await Application.Current.MainPage.DisplayAlert("Error A-HabsSupervisa", response.Message, Languages.Accept);
                    return;
                }

                // A Result of any other type makes the cast throw, which the catch reports.
                lsHabsSupervisa = (List<Habita>)response.Result;
                HabsSupervisa = new ObservableCollection<subSupervisionVIewModel>(this.toObsHabsSupervisa());

                IsRefreshHabs = false;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión loadHabs", ex.ToString(), "Ok");
                IsRefreshHabs = false;
            }
        }

        /// <summary>
        /// Copies five fields of each room into a new row. For a null list it returns null, and the
        /// ObservableCollection constructor then throws ArgumentNullException, which the catch in
        /// loadHabs shows.
        /// </summary>
        IEnumerable<subSupervisionVIewModel> toObsHabsSupervisa()
        {
            if (lsHabsSupervisa != null)
            {
                return this.lsHabsSupervisa.OrderBy(h => h.idMesa)
                              .Select(h => new subSupervisionVIewModel
                              {
                                  idEstado = h.idEstado,
                                  idSuite = h.idSuite,
                                  nameEstado = h.nameEstado,
                                  idMesa = h.idMesa,
                                  nameMesa = h.nameMesa
                              });
            }

            return null;
        }
    }
}
