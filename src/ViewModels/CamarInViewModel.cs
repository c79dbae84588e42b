/*
 * Drives a page listing rooms waiting for housekeeping, with pickers for zone, activity, staff
 * member and labour. The constructor starts five independent async loaders. Each one fetches a
 * list from the API, using the network id stored in the APISecurity application resource, and
 * fills a bindable collection. Changing the zone, the activity or IsAllRooms reruns
 * LoadHabitaciones, which fetches rooms and passes them to LoadRoomActivity to filter and
 * deduplicate. The chosen staff member and labour are written into MainViewModel's shared
 * camarInSave object, and the zone list briefly adds an entry to MainViewModel's CsImageZones.
 */
using CarouselView.FormsPlugin.Abstractions;
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Models;
using myOrder.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class CamarInViewModel : BaseViewModel
    {
        /// <summary>
        /// Guard for LoadHabitaciones: while a room fetch is in flight, further calls return at
        /// once, so a reload requested in the meantime is dropped rather than queued.
        /// </summary>
        public bool IsProcess { get; set; }
        private bool IsClosed;
        private ApiServices ApiService;
        private bool _IsAllRooms;
        public bool IsAllRooms
        {
            get => _IsAllRooms;
            set
            {
                SetValue(ref _IsAllRooms, value);
                // Raising IsRefreshHabs first shows the refresh state. LoadHabitaciones clears it
                // when its fetch ends, whether the fetch succeeds or fails.
                IsRefreshHabs = true;
                LoadHabitaciones();
            }
        }
        private bool _IsRefreshHabs;
        private Camarero _myCamarero;
        private AccionCamar _myAccion;
        private KeyValueModel _ZoneSelected;
        private KeyValueModel _ActivitySelected;
        private List<Habita> lstHabSucias;
        private List<Camarero> lstCamareros;
        private List<AccionCamar> lstAcciones;
        private ObservableCollection<Camarero> _camareros;
        private ObservableCollection<AccionCamar> _acciones;
        private ObservableCollection<KeyValueModel> _CsZones;
        private ObservableCollection<KeyValueModel> _CsActivities;
        private ObservableCollection<subCamarInViewModel> _habSucias;

        public bool IsRefreshHabs { get => _IsRefreshHabs; set => SetValue(ref _IsRefreshHabs, value); }
        public Camarero MyCamarero
        {
            get => _myCamarero;
            set
            {
                SetValue(ref _myCamarero, value);
                // Copies the id into the shared camarInSave record, so the staff member picked
                // here is available to whatever later saves that record. A null selection leaves
                // the previous id in place.
                if (value != null) { MainViewModel.GetInstance().camarInSave.idCamarera = value.IdCamarero; }
            }
        }
        public AccionCamar MyAccion
        {
            get => _myAccion;
            set
            {
                SetValue(ref _myAccion, value);
                // Same pattern as MyCamarero: the chosen labour's id goes into the shared
                // camarInSave record, and null leaves idLabor unchanged.
                if (value != null) { MainViewModel.GetInstance().camarInSave.idLabor = value.IdAccion; }
            }
        }
        public KeyValueModel ZoneSelected
        {
            get => _ZoneSelected;
            set
            {
                SetValue(ref _ZoneSelected, value);
                // Null is skipped, so clearing the picker does not trigger a fetch.
                if (value != null) { LoadHabitaciones(); }
            }
        }
        public KeyValueModel ActivitySelected
        {
            get => _ActivitySelected;
            set
            {
                SetValue(ref _ActivitySelected, value);
                if (value != null) { LoadHabitaciones(); }
            }
        }
        public ObservableCollection<Camarero> Camareros { get => _camareros; set => SetValue(ref _camareros, value); }
        public ObservableCollection<AccionCamar> Acciones { get => _acciones; set => SetValue(ref _acciones, value); }
        public ObservableCollection<KeyValueModel> CsZones { get => _CsZones; set => SetValue(ref _CsZones, value); }
        public ObservableCollection<KeyValueModel> CsActivities { get => _CsActivities; set => SetValue(ref _CsActivities, value); }
        public ObservableCollection<subCamarInViewModel> HabSucias { get => _habSucias; set => SetValue(ref _habSucias, value); }
        /// <summary>
        /// A new RelayCommand is built on every read of this property, and each one simply calls
        /// LoadHabitaciones.
        /// </summary>
        public ICommand RefreshCargosCommand => new RelayCommand(LoadHabitaciones);
        public CamarInViewModel()
        {
            Instance();
        }
        /// <summary>
        /// The loaders are async void and are not awaited, so they run side by side, each up to its
        /// first await before the next one starts. LoadZones already starts a room fetch through
        /// ZoneSelected, so the explicit LoadHabitaciones call below normally finds IsProcess set
        /// and returns.
        /// </summary>
        private async void Instance()
        {
            try
            {
                ApiService = new ApiServices();
                IsProcess = false;

                LoadZones();
                LoadActivities();
                LoadHabitaciones();
                LoadCamareros();
                LoadLabores();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn Instance", ex.ToString(), "OK");
            }
        }
        private async void LoadZones()
        {
            try
            {
                CsZones = new ObservableCollection<KeyValueModel>(ToObsZonas());
                // Selecting the -1 "Todas" entry means all zones and, through the setter, starts
                // the first room fetch.
                ZoneSelected = CsZones.FirstOrDefault(x => x.id == -1);
                // The Select in ToObsZonas is lazy, but the ObservableCollection constructor has
                // already enumerated it, so this removal does not touch CsZones. Removing the
                // entry keeps repeated page loads from piling up duplicate -1 entries in the
                // shared list.
                MainViewModel.GetInstance().CsImageZones.RemoveAll(x => x.id == -1);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn LoadZones", ex.ToString(), "OK");
            }
        }
        private async void LoadActivities()
        {
            try
            {
                CsActivities = new ObservableCollection<KeyValueModel>();
                var resource = Application.Current.Resources["APISecurity"];
                var idNetwork = resource.ToString();
                Response response = await ApiService.GetList<KeyValue>(idNetwork, "/api/GetActivities", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Activities", response.Message, "OK");
                    // A failed load alerts and leaves the page; IsClosed lets only the first of
                    // several failing loaders pop.
                    if (!IsClosed) { IsClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }
                List<KeyValue> data = (List<KeyValue>)response.Result;
                foreach (KeyValue item in data)
                {
                    CsActivities.Add(new KeyValueModel { id = item.id, name = item.name });
                }
                if (data.Count > 0)
                {
                    // If the server list has no id -1, FirstOrDefault gives null, the setter skips
                    // the reload and no activity is selected.
                    ActivitySelected = CsActivities.FirstOrDefault(x => x.id == -1);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn LoadActivities", ex.ToString(), "OK");
            }
        }
        public async void LoadHabitaciones()
        {
            try
            {
                if (IsProcess) { return; }
                IsProcess = true;
                if (HabSucias != null) { HabSucias.Clear(); }
                // Only positive ids and -1 pass through; any other id, or no selection, becomes 0.
                // For example, zone 3 sends IdZona=3, the Todas entry sends IdZona=-1 and a null
                // zone sends IdZona=0.
                var zone = ZoneSelected != null && (ZoneSelected.id > 0 || ZoneSelected.id == -1) ? ZoneSelected.id : 0;
                var resource = Application.Current.Resources["APISecurity"];
                var idNetwork = resource.ToString();
                // IsAllRooms goes through bool.ToString, so the query carries IsAllRooms=True or
                // IsAllRooms=False.
                Response response = await ApiService.GetList<Habita>(idNetwork, "/api/GetHabSucias?IdZona=" + zone + "&IsAllRooms=" + IsAllRooms.ToString(), "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-HabSucias", response.Message, "OK");
                    if (!IsClosed) { IsClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    // Both flags are reset on every exit after the guard, so later reloads are not
                    // blocked by a failed one.
                    IsProcess = false;
                    IsRefreshHabs = false;
                    return;
                }
                lstHabSucias = (List<Habita>)response.Result;
                // LoadRoomActivity has no await before its catch, so it finishes filtering and
                // rebuilding HabSucias before IsProcess is cleared.
                LoadRoomActivity();
                IsProcess = false;
                IsRefreshHabs = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn LoadHabitaciones", ex.ToString(), "OK");
                IsProcess = false;
                IsRefreshHabs = false;
            }
        }
        private async void LoadRoomActivity()
        {
            try
            {
                // Activity ids of zero or below, including the -1 all-activities entry, skip this
                // filter and keep every room.
                if (ActivitySelected != null && ActivitySelected.id > 0)
                    lstHabSucias = lstHabSucias.Where(x => x.Actividad.id == ActivitySelected.id).ToList();
                List<Habita> lstHabsSucias = new List<Habita>();
                foreach (Habita item in lstHabSucias)
                {
                    item.viewDetail = false;
                    // A null devuelta counts as not returned.
                    if (item.devuelta == true) { item.viewDetail = true; }
                }
                foreach (Habita item in lstHabSucias)
                {
                    lstHabsSucias.Add(item);
                }
                // For each room that has at least one returned entry, its entries that are not
                // returned are removed. Example: room 12 with A (not returned) and B and C (both
                // returned) keeps B and C.
                foreach (Habita item in lstHabSucias)
                {
                    if (lstHabsSucias.Exists(x => x.idMesa == item.idMesa && x.devuelta == true))
                    {
                        lstHabsSucias.RemoveAll(x => x.idMesa == item.idMesa && x.devuelta != true);
                    }
                }
                // Rebuilds the field keeping only the first entry per idMesa. Room 12 above ends
                // with B alone, and a room with two unreturned entries keeps the one earlier in
                // list order.
                lstHabSucias = new List<Habita>();
                foreach (Habita item in lstHabsSucias)
                {
                    if (!lstHabSucias.Exists(x => x.idMesa == item.idMesa)) { lstHabSucias.Add(item); }
                }
                // Without an argument, ToObsHabSucias reads the rebuilt field and orders by
                // idMesa. selectEstado runs on each row only on this path, not in LoadHabByCamar.
                HabSucias = new ObservableCollection<subCamarInViewModel>(ToObsHabSucias());
                foreach (var item in HabSucias)
                {
                    item.selectEstado();
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn LoadRoomActivity", ex.ToString(), "OK");
            }
        }
        private async void LoadCamareros()
        {
            try
            {
                // The -9 pseudo staff member stands for all staff, and LoadHabByCamar treats -9 as
                // no filter. It is appended after the server list and then sorted by name with the
                // rest, so it is not necessarily first.
                var camarAll = new Camarero { IdCamarero = -9, NameCamarero = "Todos" };
                lstCamareros = new List<Camarero>();
                var resource = Application.Current.Resources["APISecurity"];
                var idNetwork = resource.ToString();
                Response response = await ApiService.GetList<Camarero>(idNetwork, "/api/GetCamareros", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Camareros", response.Message, Languages.Accept);
                    if (!IsClosed) { IsClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }
                lstCamareros = (List<Camarero>)response.Result;
                lstCamareros.Add(camarAll);
                Camareros = new ObservableCollection<Camarero>(ToObsCamareros());
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn LoadCamareros", ex.ToString(), "OK");
            }
        }
        private async void LoadLabores()
        {
            try
            {
                var resource = Application.Current.Resources["APISecurity"];
                var idNetwork = resource.ToString();
                Response response = await ApiService.GetList<AccionCamar>(idNetwork, "/api/GetLabores", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-Labores", response.Message, Languages.Accept);
                    if (!IsClosed) { IsClosed = true; await Application.Current.MainPage.Navigation.PopAsync(); }
                    return;
                }
                lstAcciones = (List<AccionCamar>)response.Result;
                Acciones = new ObservableCollection<AccionCamar>(ToObsLabor());
                // The default labour is the first one whose name contains the substring "impieza".
                // With no match, MyAccion becomes null and the setter leaves camarInSave.idLabor
                // unchanged.
                MyAccion = Acciones.FirstOrDefault(x => x.NameAccion.Contains("impieza"));
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("CamarIn LoadLabores", ex.ToString(), "OK");
            }
        }
        private void LoadHabByCamar(int idCamarero)
        {
            try
            {
                if (idCamarero != -9)
                {
                    // A specific staff member sees their own rooms plus the rooms with idCamarero
                    // 0.
                    var lstTemp = lstHabSucias.FindAll(x => x.idCamarero == idCamarero || x.idCamarero == 0);
                    HabSucias = new ObservableCollection<subCamarInViewModel>(ToObsHabSucias(lstTemp));
                }
                else
                {
                    HabSucias = new ObservableCollection<subCamarInViewModel>(ToObsHabSucias());
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("CamarIn LoadHabByCamar", ex.ToString(), "Ok");
            }
        }
        private IEnumerable<KeyValueModel> ToObsZonas()
        {
            if (MainViewModel.GetInstance().CsImageZones != null)
            {
                // Adds the "Todas" entry with id -1 to the shared list, and ordering by id puts it
                // ahead of any positive ids. LoadZones removes it again after copying.
                MainViewModel.GetInstance().CsImageZones.Add(new KeyValue { id = -1, name = "Todas" });
                return MainViewModel.GetInstance().CsImageZones.OrderBy(z => z.id).Select(z => new KeyValueModel
                {
                    id = z.id,
                    name = z.name,
                    Imagen = MainViewModel.GetInstance().ConvertImage(z.Imagen)
                });
            }
            // A null shared list yields null here. The ObservableCollection constructor in
            // LoadZones then throws ArgumentNullException, which ends in that method's catch
            // alert.
            return null;
        }
        private IEnumerable<subCamarInViewModel> ToObsHabSucias(List<Habita> lsTempo = null)
        {
            if (lsTempo == null)
            {
                return lstHabSucias.OrderBy(h => h.idMesa).Select(h => new subCamarInViewModel
                {
                    idMesa = h.idMesa,
                    idEstado = h.idEstado,
                    FechaSucia = h.FechaSucia,
                    FechaSale = h.FechaSale,
                    idCamarero = h.idCamarero,
                    NameCamarero = h.NameCamarero,
                    Actividad = h.Actividad,
                    NameSuite = h.NameSuite,
                    Tiempo = h.Tiempo,
                    idCtrlCama = h.idCtrlCama,
                    devuelta = h.devuelta,
                    cauDevuelta = h.cauDevuelta,
                    viewDetail = h.viewDetail
                });
            }
            // The filtered path orders by FechaSucia instead of idMesa and does not copy
            // idCamarero or Actividad, so those stay at their defaults on the rows it builds.
            return lsTempo.OrderBy(h => h.FechaSucia).Select(h => new subCamarInViewModel
            {
                idMesa = h.idMesa,
                idEstado = h.idEstado,
                FechaSucia = h.FechaSucia,
                FechaSale = h.FechaSale,
                NameCamarero = h.NameCamarero,
                NameSuite = h.NameSuite,
                Tiempo = h.Tiempo,
                idCtrlCama = h.idCtrlCama,
                devuelta = h.devuelta,
                cauDevuelta = h.cauDevuelta,
                viewDetail = h.viewDetail
            });
        }
        private IEnumerable<Camarero> ToObsCamareros()
        {
            // Builds new Camarero objects carrying only id and name, so the picker items are
            // separate from the objects in lstCamareros.
            return lstCamareros.OrderBy(h => h.NameCamarero).Select(h => new Camarero
            {
                IdCamarero = h.IdCamarero,
                NameCamarero = h.NameCamarero
            });
        }
        private IEnumerable<AccionCamar> ToObsLabor()
        {
            // Sorted by name, with the same id-and-name copy into new objects as ToObsCamareros.
            return lstAcciones.OrderBy(h => h.NameAccion).Select(h => new AccionCamar
            {
                IdAccion = h.IdAccion,
                NameAccion = h.NameAccion
            });
        }
    }
}
