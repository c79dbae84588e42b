/*
 * Drives a modal page where incidents are picked and sent along with a room report. On start it
 * fetches incident types and incident classes from the API, and it adds a TODAS class whose id -9
 * means no filter; choosing a class narrows the list of types shown. AddNovedad appends the
 * selected type and its observation to NovedadesTempo, then mirrors those rows into the save list
 * of either camarOut or reporte, as mantenimiento picks. SaveNovedad posts the matching object,
 * asks the CamarIn, CamarOut and SupervisionMain view models of MainViewModel to reload when they
 * exist, and closes the page; isProcesssing keeps add, save and cancel from overlapping.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class NovedadViewModel : BaseViewModel
    {
        /// <summary>
        /// Re-entry guard shared by AddNovedad, SaveNovedad and CancelNovedad. It is set before the
        /// first await, so a second tap during an alert or a request is ignored rather than queued.
        /// Every exit path of those methods clears it, including the catch blocks.
        /// </summary>
        private bool                                        isProcesssing;
        /// <summary>
        /// Shared by LoadNovedades and LoadClasesNovedad; nothing resets it, so it stays set for
        /// the life of this view model.
        /// </summary>
        private bool                                        isClosed;
        private ApiServices                                 apiService;

        private ObservableCollection<subNovedadVIewModel>   _NovedadesTempo;
        private ObservableCollection<Novedad>               _ClsNovedades;
        /// <summary>
        /// Raw class list from the API plus the TODAS entry; ClsNovedades is a sorted projection of
        /// it that carries only the class id and name.
        /// </summary>
        private List<Novedad>                               lstClsNovedades;
        private Novedad                                     _myClsNovedad;

        private ObservableCollection<Novedad>               _Novedades;
        /// <summary>
        /// Full type list from the API, kept unfiltered so ClasificaNovedades can rebuild Novedades
        /// from it for any class; it stays null until LoadNovedades succeeds.
        /// </summary>
        private List<Novedad>                               lstNovedades;
        private Novedad                                     _myNovedad;

        /// <summary>
        /// The two possible report targets: only the one passed to the constructor carries caller
        /// data, the other is a blank instance, and mantenimiento decides which one is posted.
        /// </summary>
        private CamarOut                                    camarOut;
        private ReporteSupervisa                            reporte;
        private string                                      _observa;
        private string                                      _txtHab;
        private string                                      _habita;
        private bool                                        _mantenimiento;

        public ObservableCollection<Novedad> ClsNovedades
        {
            get => _ClsNovedades;
            set => SetValue(ref _ClsNovedades, value);
        }

        public ObservableCollection<Novedad> Novedades
        {
            get => _Novedades;
            set => SetValue(ref _Novedades, value);
        }

        public ObservableCollection<subNovedadVIewModel> NovedadesTempo
        {
            get => _NovedadesTempo;
            set => SetValue(ref _NovedadesTempo, value);
        }

        public Novedad myClsNovdad
        {
            get => _myClsNovedad;
            set
            {
                SetValue(ref _myClsNovedad, value);
                // Filtering runs on each non-null class selection; a null selection leaves
                // Novedades as it is.
                if (value != null) ClasificaNovedades(myClsNovdad.idClaseNovedad);
            } 
        }

        public Novedad myNovedad
        {
            get => _myNovedad;
            set => SetValue(ref _myNovedad, value);
        }

        public string observa
        {
            get => _observa;
            set => SetValue(ref _observa, value);
        }

        public string txtHab
        {
            get => _txtHab;
            set => SetValue(ref _txtHab, value);
        }

        public string habita
        {
            get => _habita;
            set => SetValue(ref _habita, value);
        }

        public bool mantenimiento
        {
            get => _mantenimiento;
            set
            {
                SetValue(ref _mantenimiento, value);
                // The incidents already added move to the save list of the report now chosen.
                var desde = value ? camarOut.novedadesSave : reporte.novedadesSave;
                var hacia = value ? reporte.novedadesSave : camarOut.novedadesSave;
                // ToList takes a snapshot because desde is emptied while it is walked, and items
                // keep their order. The setter needs camarOut and reporte to be non-null, and
                // Instance creates both synchronously inside the constructor.
                foreach (Novedad item in desde.ToList()) { desde.Remove(item); hacia.Add(item); }
            }
        }

        public ICommand cancelarCommand
        {
            // A new RelayCommand is built on every read of the property; each one wraps the same
            // method, so behavior does not depend on which instance the view holds.
            get { return new RelayCommand(CancelNovedad); }
        }

        public ICommand addCommand
        {
            get { return new RelayCommand(AddNovedad); }
        }

        public ICommand saveCommand
        {
            get { return new RelayCommand(SaveNovedad); }
        }

        /// <summary>
        /// Both arguments are optional; when camarero is given, reporteS is ignored, and the target
        /// not given stays a blank instance.
        /// </summary>
        public NovedadViewModel(CamarOut camarero = null, ReporteSupervisa reporteS = null)
        {
            Instance(camarero, reporteS);
        }

        /// <summary>
        /// Runs to completion synchronously because its only await sits in the catch. The two loads
        /// it starts are async void and finish later, so lstNovedades and lstClsNovedades are still
        /// null when the constructor returns.
        /// </summary>
        private async void Instance(CamarOut camarero, ReporteSupervisa reporteS)
        {
            try
            {
                apiService          = new ApiServices();
                isProcesssing       = false;
                camarOut            = new CamarOut();
                reporte             = new ReporteSupervisa();
                NovedadesTempo      = new ObservableCollection<subNovedadVIewModel>();

                LoadNovedades();
                LoadClasesNovedad();

                if (camarero != null) camarOut = camarero;
                else if (reporteS != null) reporte = reporteS;

                // These lines run after the caller's object is assigned, so its save list is
                // replaced by an empty one too, and AddNovedad can call Clear on either list
                // without a null check.
                camarOut.novedadesSave = new ObservableCollection<Novedad>();
                reporte.novedadesSave  = new ObservableCollection<Novedad>();
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Novedad Instance", ex.ToString(), "Ok");
            }
        }
        
        public async void LoadNovedades()
        {
            try
            {
                string appJerarquia = App.Current.Resources["APISecurity"].ToString();

                Response response = await apiService.GetList<Novedad>(appJerarquia, "/api/GetTipNovedad", "");

                if (!response.IsSuccess)
                {
                    await App.Current.MainPage.DisplayAlert("Error A-TipNovedades", response.Message, Languages.Accept);
                    if (!isClosed) { isClosed = true; await App.Current.MainPage.Navigation.PopModalAsync(); }
                    return;
                }

                // The cast requires Result to hold a List<Novedad>; any other type throws and
                // lands in the catch.
                lstNovedades = (List<Novedad>)response.Result;
                // Novedades gets projected copies that carry only the id and name, ordered by
                // idNovedad, rather than the API objects themselves.
                Novedades = new ObservableCollection<Novedad>(toObsNovedades());
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("CamarOut loadNovedades", ex.ToString(), "Ok");
            }
        }

        public async void LoadClasesNovedad()
        {
            try
            {
                // Sentinel entry for showing every type. ClasificaNovedades recognises it only by
                // idClaseNovedad -9, so a real class with that id would be handled the same way.
                Novedad clsNovedadAll = new Novedad();
                clsNovedadAll.idClaseNovedad    = -9;
                clsNovedadAll.nameClaseNovedad  = "TODAS";
                string appJerarquia = App.Current.Resources["APISecurity"].ToString();

                Response response = await apiService.GetList<Novedad>(appJerarquia, "/api/GetClaseNovedad", "");

                if (!response.IsSuccess)
                {
                    await App.Current.MainPage.DisplayAlert("Error A-ClaseNovedad", response.Message, Languages.Accept);
                    // The page is modal, as save and cancel know; only the first failing load closes it.
                    if (!isClosed) { isClosed = true; await App.Current.MainPage.Navigation.PopModalAsync(); }
                    return;
                }

                lstClsNovedades = (List<Novedad>)response.Result;
                // The sentinel is appended last, but toObsClsNovedades then orders every entry by
                // idNovedad, so its place in ClsNovedades comes from that ordering.
                lstClsNovedades.Add(clsNovedadAll);
                ClsNovedades = new ObservableCollection<Novedad>(toObsClsNovedades());
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("CamarOut loadClsNovedades", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Checks the selection, the observation and uniqueness by idNovedad, in that order, with
        /// one alert per failed check. Example: adding type 5 when a row for 5 already exists shows
        /// Novedad existente, yet the selection and observation are still cleared, since that reset
        /// follows both branches; a missing observation keeps the selection.
        /// </summary>
        public async void AddNovedad()
        {
            try
            {
                // A tap while another add, save or cancel is running is ignored without any alert.
                if (!isProcesssing)
                {
                    isProcesssing = true;
                    if (myNovedad != null)
                    {
                        if (!string.IsNullOrEmpty(observa))
                        {
                            if (!NovedadesTempo.Any(x => x.idNovedad == myNovedad.idNovedad))
                            {
                                // The save list is rebuilt from all on-screen rows on every add,
                                // instead of appending, so it always mirrors NovedadesTempo. Both
                                // lists are cleared so only the one chosen by mantenimiento holds
                                // items; toggling mantenimiento moves the whole list at once.
                                camarOut.novedadesSave.Clear();
                                reporte.novedadesSave.Clear();
                                subNovedadVIewModel novedad = new subNovedadVIewModel();
                                novedad.idNovedad   = myNovedad.idNovedad;
                                novedad.nameNovedad = myNovedad.nameNovedad;
                                novedad.observacion = observa;
                                NovedadesTempo.Add(novedad);

                                // Example: with rows 3 and 7 on screen and mantenimiento false,
                                // adding 9 leaves camarOut.novedadesSave holding fresh copies for
                                // 3, 7 and 9, and reporte.novedadesSave empty.
                                foreach (subNovedadVIewModel item in NovedadesTempo)
                                {
                                    Novedad temp    = new Novedad();
                                    temp.idNovedad  = item.idNovedad;
                                    temp.nameClaseNovedad  = item.nameClaseNovedad;
                                    temp.observacion  = item.observacion;

                                    if(mantenimiento)
                                        reporte.novedadesSave.Add(temp);
                                    else
                                        camarOut.novedadesSave.Add(temp);
                                }
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert("Novedad existente", "La novedad ya ha sido agregada", "OK");
                            }

                            myNovedad = null;
                            observa = string.Empty; 
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert("Datos incompletos", "Por favor, proporcione una observación", "OK");
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Datos incompletos", "Por favor, seleccione una novedad", "OK");
                    }

                    isProcesssing = false;
                }
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Novedad addNovedad", ex.ToString(), "OK");
                isProcesssing = false;
            }
        }

        /// <summary>
        /// Removes an on-screen row and its entry in the save lists, which only AddNovedad rebuilds.
        /// </summary>
        public void QuitarNovedad(subNovedadVIewModel novedad)
        {
            NovedadesTempo.Remove(novedad);
            // Both lists are searched because the row's id may sit in either one, depending on
            // mantenimiento. ToList snapshots the matches so that removing them does not disturb
            // the Where enumeration.
            foreach (var lista in new[] { camarOut.novedadesSave, reporte.novedadesSave })
                foreach (var item in lista.Where(x => x.idNovedad == novedad.idNovedad).ToList())
                    lista.Remove(item);
        }

        /// <summary>
        /// Rebuilds Novedades from the full lstNovedades each time, so moving from one class to
        /// another never narrows an already filtered list. Example: choosing class 2 keeps only
        /// types with idClaseNovedad 2, and choosing TODAS (-9) shows all of them again. If
        /// lstNovedades is still null, the exception lands in the catch.
        /// </summary>
        public void ClasificaNovedades(int idClaseNovedad)
        {
            try
            {
                List<Novedad> nuevaLista;

                if (idClaseNovedad != -9)
                {
                    nuevaLista = lstNovedades.FindAll(x => x.idClaseNovedad == idClaseNovedad);
                    Novedades = new ObservableCollection<Novedad>(toObsNovedades(nuevaLista));
                }
                else
                {
                    Novedades = new ObservableCollection<Novedad>(toObsNovedades());
                }
            }
            catch (Exception ex)
            {
                // The alert is not awaited because this method is synchronous.
                Application.Current.MainPage.DisplayAlert("Novedad clasificaNovedades", ex.ToString(), "OK");
            }
        }

        /// <summary>
        /// Asks for confirmation, then posts either reporte with mto set true or camarOut, as
        /// mantenimiento picks; on success it refreshes the other view models and closes the page.
        /// A failed post shows an error and keeps the page open with the added incidents intact,
        /// and declining the prompt sends nothing.
        /// </summary>
        public async void SaveNovedad()
        {
            try
            {
                if (!isProcesssing)
                {
                    isProcesssing = true;
                    string appTecno = App.Current.Resources["APISecurity"].ToString();
                    
                    // Only the list matching mantenimiento holds items, and it is the one posted below.
                    if (camarOut.novedadesSave.Count > 0 || reporte.novedadesSave.Count > 0)
                    {
                        var aceptar = await App.Current.MainPage.DisplayAlert("", "¿Agregar novedades?", "Si", "No");
                        
                        if (aceptar)
                        {
                            Response response; 

                            if(mantenimiento)
                            {
                                // mto is set only on this path; posting camarOut leaves reporte
                                // untouched.
                                reporte.mto = true;
                                response = await apiService.PostBool(appTecno, "/api", "/PostSupervisa", reporte);

                                if (!response.IsSuccess)
                                {
                                    await App.Current.MainPage.DisplayAlert(Languages.Error, "Error AP-Supervisa", Languages.Accept);
                                    isProcesssing = false;
                                    return;
                                }
                                await App.Current.MainPage.DisplayAlert("Guardado correctamente", "", "OK");
                            }
                            else
                            {
                                response = await apiService.PostBool(appTecno, "/api", "/PostCamarOut", camarOut);

                                if (!response.IsSuccess)
                                {
                                    await App.Current.MainPage.DisplayAlert("Error AP-CamarOut", "Error", Languages.Accept);
                                    isProcesssing = false;
                                    return;
                                }
                                await App.Current.MainPage.DisplayAlert("Reportado", "", Languages.Accept);
                            }

                            // Each dependent view model reached through the MainViewModel instance
                            // is refreshed only if it has been created.
                            if (MainViewModel.GetInstance().CamarIn != null)
                                MainViewModel.GetInstance().CamarIn.LoadHabitaciones();

                            if (MainViewModel.GetInstance().CamarOut != null)
                                MainViewModel.GetInstance().CamarOut.LoadHabsCamar();

                            if (MainViewModel.GetInstance().SupervisionMain != null)
                                MainViewModel.GetInstance().SupervisionMain.loadHabs();

                            await App.Current.MainPage.Navigation.PopModalAsync();
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Datos incompletos", "Por favor, agregue al menos una novedad", "OK");
                    }

                    isProcesssing = false; 
                }
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Novedad saveNovedad", ex.ToString(), "OK");
                isProcesssing = false;
            }
        }

        /// <summary>
        /// Closes the page without posting anything, guarded like add and save so that repeated
        /// taps pop only once.
        /// </summary>
        public async void CancelNovedad()
        {
            try
            {
                if (!isProcesssing)
                {
                    isProcesssing = true;
                    await App.Current.MainPage.Navigation.PopModalAsync();
                    isProcesssing = false; 
                }
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Novedad cancelNovedad", ex.ToString(), "Ok");
                isProcesssing = false;
            }
        }

        /// <summary>
        /// Returns a lazy query, which the ObservableCollection constructor in LoadClasesNovedad
        /// runs at once; each item carries only the class id and name.
        /// </summary>
        private IEnumerable<Novedad> toObsClsNovedades()
        {
            return lstClsNovedades.OrderBy(h => h.idNovedad).Select(h => new Novedad()
            {
                idClaseNovedad      = h.idClaseNovedad,
                nameClaseNovedad    = h.nameClaseNovedad,
            });
        }

        /// <summary>
        /// With no argument it projects the whole lstNovedades, and given a filtered list it
        /// projects that list instead. Both paths sort by idNovedad and copy only the id and name,
        /// so ids 8, 2 and 5 show as 2, 5 and 8.
        /// </summary>
        private IEnumerable<Novedad> toObsNovedades(List<Novedad> lsTempo = null)
        {
            if(lsTempo == null)
                return lstNovedades.OrderBy(h => h.idNovedad).Select(h => new Novedad()
                {
                    idNovedad   = h.idNovedad,
                    nameNovedad = h.nameNovedad,
                });

            return lsTempo.OrderBy(h => h.idNovedad).Select(h => new Novedad()
            {
                idNovedad = h.idNovedad,
                nameNovedad = h.nameNovedad,
            });
        }
    }
}
