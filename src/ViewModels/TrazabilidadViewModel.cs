using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class TrazabilidadViewModel : BaseViewModel
    {
        #region Atributes
        List<Camarero> lstWaiters;
        ApiServices ApiServices;
        private bool _isVisible;
        private bool _IsRunning;
        private bool _flag;
        private Camarero _WaiterSelected;
        private DateTime _finalDateSelected;
        private DateTime _initiallDateSelected;
        private ObservableCollection<Camarero> _waiters;
        private ObservableCollection<TraceabilityWaiterModel> _CsTrcWaiters;

        #endregion
        public TrazabilidadViewModel()
        {
            Instance();
        }
        #region Propiedades

        /// <summary>
        /// Busy flag for GetTraceability; a search started while it is true does nothing.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                SetValue(ref _IsRunning, value);
            }
        }
        /// <summary>
        /// Becomes true once a search returns records, and nothing here sets it back to false.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetValue(ref _isVisible, value); }
        }
        /// <summary>
        /// False until the first search gets a result, true after that.
        /// </summary>
        public bool Flag
        {
            get { return _flag; }
            set { SetValue(ref _flag, value); }
        }
        public ObservableCollection<Camarero> Waiters
        {
            get
            {
                return _waiters;
            }
            set
            {
                SetValue(ref _waiters, value);
            }
        }
        public ObservableCollection<TraceabilityWaiterModel> CsTrcWaiters
        {
            get
            {
                return _CsTrcWaiters;
            }
            set
            {
                SetValue(ref _CsTrcWaiters, value);
            }
        }
        public Camarero WaiterSelected
        {
            get
            {
                return _WaiterSelected;
            }
            set
            {
                SetValue(ref _WaiterSelected, value);
            }
        }
        public DateTime FinalDateSelected
        {

            get
            {
                return _finalDateSelected;
            }
            set
            {
                SetValue(ref _finalDateSelected, value);
            }
        }
        public DateTime InitialDateSelected
        {
            get
            {
                return _initiallDateSelected;
            }
            set
            {
                SetValue(ref _initiallDateSelected, value);
            }
        }
        /// <summary>
        /// Overwritten with the clock on each search and used as the end time of the range in place
        /// of FinalDateSelected's own time.
        /// </summary>
        public int Hour
        {
            get; set;
        }
        public int Minute
        {
            get; set;
        }
        #endregion
        #region Comandos
        public ICommand ShowCommand { get { return new RelayCommand(GetTraceability); } }
        #endregion
        #region Metodos
        public async void Instance()
        {
            try
            {
                ApiServices = new ApiServices();
                CsTrcWaiters = new ObservableCollection<TraceabilityWaiterModel>();
                // Default range runs from this moment yesterday to now.
                InitialDateSelected = DateTime.Now.AddDays(-1);
                FinalDateSelected = DateTime.Now;
                // Both calls are async void and run at the same time, so which one finishes first
                // is not fixed.
                GetWaiters();
                GetTraceability();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Trazabilidad Instance", ex.ToString(), "Ok");
            }
        }
        public async void GetWaiters()
        {
            try
            {
                // Synthetic "all waiters" choice with id -1, added to the server list so it is
                // sorted among the real names.
                Camarero AllWaiters = new Camarero();
                AllWaiters.IdCamarero = -1;
                AllWaiters.NameCamarero = "Todos";
                lstWaiters = new List<Camarero>();
                //Se consulta el Api Security
                var APISecurity = Application.Current.Resources["APISecurity"].ToString();
                var apiSecurity = APISecurity;
                //se consume el metodo Get
                var response = await ApiServices.GetList<Camarero>(
                    apiSecurity,
                   "/api/GetWaiters", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Waiters", response.Message, Languages.Accept);
                    return;
                }
                lstWaiters = (List<Camarero>)response.Result;
                lstWaiters.Add(AllWaiters);
                Waiters = new ObservableCollection<Camarero>(ToObsWaiters());
                // Taken from Waiters rather than AllWaiters, so the selected item is an element of
                // the bound collection.
                WaiterSelected = Waiters.FirstOrDefault(w => w.IdCamarero == -1);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Trazabilidad GetWaiter", ex.ToString(), "Ok");
            }
        }
        public async void GetTraceability()
        {
            try
            {
                if (!IsRunning)
                {
                    IsRunning = true;
                    // Old rows are cleared before the request, so a failed search leaves the list
                    // empty.
                    CsTrcWaiters.Clear();
                    var _idCamarero = WaiterSelected != null ? WaiterSelected.IdCamarero : -1;
                    var _dateFrom = this.InitialDateSelected;
                    var _dateTo = this.FinalDateSelected;
                    Hour = DateTime.Now.Hour;
                    Minute = DateTime.Now.Minute;
                    var APISecurity = Application.Current.Resources["APISecurity"].ToString();
                    var apiSecurity = APISecurity;
                    // The start uses the picked value's own HH:mm. The end takes its date from
                    // FinalDateSelected and its hour and minute from the clock as plain digits
                    // without zero padding, so 9:05 is sent as 9:5.
                    var response = await ApiServices.GetList<TraceabilityWaiterModel>(
                        apiSecurity,
                        "/api/GetTraceability?IdCamarera=" + _idCamarero + "&Desde=" + _dateFrom.ToString("yyyy-MM-dd HH:mm")
                                      + "&Hasta=" + _dateTo.ToString("yyyy-MM-dd " + Hour + ":" + Minute), "");
                    if (!response.IsSuccess)
                    {
                        IsRunning = false;
                        await Application.Current.MainPage.DisplayAlert("Error A-Traceability", response.Message, Languages.Accept);
                        return;
                    }
                    var lsTemp = (List<TraceabilityWaiterModel>)response.Result;
                    if (lsTemp.Count > 0)
                    {
                        IsVisible = true;
                    }
                    // The first search, from the constructor, only sets Flag. Later empty
                    // searches show the "no records" alert.
                    if (lsTemp.Count == 0)
                    {
                        if (Flag)
                        {
                            await Application.Current.MainPage.DisplayAlert("", "No se encontraron registros en las fechas seleccionadas", "Ok");
                        }
                    }
                    // Set only after the empty check, so the first search never shows the alert.
                    Flag = true;
                    foreach (TraceabilityWaiterModel item in lsTemp)
                    {
                        CsTrcWaiters.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Trazabilidad GetTraceability", ex.ToString(), "Ok");
            }
            // Runs after both the normal path and the catch; the failure branch clears the flag
            // itself before its return.
            IsRunning = false;
        }
        private IEnumerable<Camarero> ToObsWaiters()
        {
            return lstWaiters.OrderBy(w => w.NameCamarero).Select(w => new Camarero
            {
                IdCamarero = w.IdCamarero,
                NameCamarero = w.NameCamarero,
            });
        }
        #endregion
    }
}
