/*
 * Runs a supervision checklist for one table or room. It downloads check questions, keeps the ones
 * for the current suite, draws a random subset whose size depends on the chosen level, lets the
 * user add items and saves the result as a report. Control flows loadPreguntas →
 * loadPreguntasByNivel → the MyNivel setter → randomizePreguntas, so idSuite must be set before
 * loadPreguntas runs. The isProcessing flag is shared by randomizing, adding, saving and
 * cancelling, and each of these returns early while another is in progress. Saving either posts
 * the report or, in maintenance mode, hands it to a new NovedadViewModel instead.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Services;
using myOrder.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class SupervisionViewModel : BaseViewModel
    {
        #region Attributes
        private ApiServices apiService;
        /// <summary>
        /// Guard shared by randomizePreguntas, saveSupervision, nuevoElemento and cancelNovedad.
        /// Each sets it before its work and clears it again before returning or in its catch block,
        /// so a value left at true would block all four.
        /// </summary>
        private bool isProcessing;
        private int _idMesa;
        private int? _idSuite;
        private string _nameMesa;
        private string _gContextLabel;
        private bool _apta;
        private bool _mto;
        private ObservableCollection<KeyValuePair<int, string>> lsNiveles;
        /// <summary>
        /// Suite-filtered questions from the server. randomizePreguntas samples from this list and
        /// sets cumple to false on the sampled objects themselves.
        /// </summary>
        private List<PreguntaListaC> lstPreguntas;
        /// <summary>
        /// Per-level question counts from the server; only the first element's cantidadB, cantidadM
        /// and cantidadA are read.
        /// </summary>
        private List<PreguntaListaC> lsPregXNivel;
        private ObservableCollection<PreguntaListaC> _preguntas;
        private ObservableCollection<PreguntaListaC> _preguntasRandom;
        private PreguntaListaC _myPregunta;
        private PreguntaListaC _myNewPregunta;
        private double _myNivel;
        private string _estadoMesa;
        public ObservableCollection<PreguntaListaC> Preguntas { get => _preguntas; set => SetValue(ref _preguntas, value); }
        public ObservableCollection<PreguntaListaC> PreguntasRandom { get => _preguntasRandom; set => SetValue(ref _preguntasRandom, value); }
        public PreguntaListaC MyPregunta { get => _myPregunta; set => SetValue(ref _myPregunta, value); }
        /// <summary>
        /// Setting a non-null question at once tries to append it to PreguntasRandom through
        /// nuevoElemento; setting null only clears the selection.
        /// </summary>
        public PreguntaListaC myNewPregunta
        {
            get => _myNewPregunta;
            set
            {
                SetValue(ref _myNewPregunta, value);
                if (value != null)
                {
                    nuevoElemento();
                }
            }
        }

        /// <summary>
        /// The redraw runs only on whole values, so a continuous control passing 1.4 does nothing
        /// while 2.0 redraws. It also redraws when the same whole value is set again, because the
        /// check does not depend on whether SetValue changed anything.
        /// </summary>
        public double MyNivel
        {
            get => _myNivel;
            set
            {
                SetValue(ref _myNivel, value);
                if (value % 1 == 0)
                {
                    randomizePreguntas();
                }
            }
        }
        public string estadoMesa { get => _estadoMesa; set => SetValue(ref _estadoMesa, value); }

        public string gContextLabel { get => _gContextLabel; set => SetValue(ref _gContextLabel, value); }
        public int idMesa { get => _idMesa; set => SetValue(ref _idMesa, value); }
        public int? idSuite { get => _idSuite; set => SetValue(ref _idSuite, value); }
        public string nameMesa { get => _nameMesa; set => SetValue(ref _nameMesa, value); }
        public bool apta { get => _apta; set => SetValue(ref _apta, value); }
        /// <summary>
        /// Turning maintenance on forces apta to false; turning it off leaves apta as it was rather
        /// than restoring it.
        /// </summary>
        public bool mto
        {
            get => _mto;
            set
            {
                SetValue(ref _mto, value);
                apta = value ? false : apta;
            }
        }
        /// <summary>
        /// Each read creates a new RelayCommand; the isProcessing flag, not the command, is what
        /// stops overlapping runs.
        /// </summary>
        public ICommand saveCommand { get { return new RelayCommand(saveSupervision); } }
        public ICommand cancelarCommand { get { return new RelayCommand(cancelNovedad); } }
        #endregion

        #region Constructor
        public SupervisionViewModel() { Instance(); }
        private void Instance()
        {
            try
            {
                apiService = new ApiServices();
                isProcessing = false;
                lsNiveles = new ObservableCollection<KeyValuePair<int, string>>();
                lsNiveles.Add(new KeyValuePair<int, string>(1, "BAJO"));
                lsNiveles.Add(new KeyValuePair<int, string>(2, "MEDIO"));
                lsNiveles.Add(new KeyValuePair<int, string>(3, "ALTO"));
                apta = true;
                mto = false;
                // Needs a non-null gContextLabel on the shared MainViewModel, otherwise ToUpper
                // throws and the catch shows the alert.
                gContextLabel = MainViewModel.GetInstance().gContextLabel.ToUpper();
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Supervision Instance", ex.ToString(), "Ok");
            }
        }
        #endregion
        /// <summary>
        /// Posts the Luces payload to /api/PostLucesOn and reports only failures; success is
        /// silent. It is async void, so callers cannot await it and errors surface only through the
        /// alert.
        /// </summary>
        public async void iniciaLuces(Luces myHab)
        {
            try
            {
                var APISecurity = Application.Current.Resources["APISecurity"].ToString();
                var apiSecurity = APISecurity;
                var response = await apiService.PostBool<Luces>(apiSecurity, "/api", "/PostLucesOn", myHab);
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error AP-LucesOn", response.Message, Languages.Accept);
                    return;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión iniciaLuces", ex.ToString(), "Ok");
            }
        }
        public async void loadPreguntas()
        {
            try
            {
                var APISecurity = Application.Current.Resources["APISecurity"].ToString();
                var apiSecurity = APISecurity;
                var response = await apiService.GetList<PreguntaListaC>(apiSecurity, "/api/GetListaChequeo", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-ListaChequeo", response.Message, Languages.Accept);
                    return;
                }
                lstPreguntas = (List<PreguntaListaC>)response.Result;
                // Keeps the questions whose idSuite equals the current idSuite or is -9, which is
                // why idSuite has to be set before this method runs.
                lstPreguntas = lstPreguntas.FindAll(x => x.idSuite == idSuite || x.idSuite == -9);
                // Preguntas gets sorted copies marked cumple true, which are separate from the
                // objects kept in lstPreguntas.
                Preguntas = new ObservableCollection<PreguntaListaC>(toObsPreguntas());
                // Chained here so the level counts load only after lstPreguntas exists, which
                // randomizePreguntas reads.
                loadPreguntasByNivel();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión loadPreguntas", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Copies id and name sorted by id and sets every copy's cumple to true, whatever the
        /// server sent.
        /// </summary>
        private IEnumerable<PreguntaListaC> toObsPreguntas()
        {
            return lstPreguntas.OrderBy(h => h.id).Select(h => new PreguntaListaC
            {
                id = h.id,
                name = h.name,
                cumple = true
            });
        }

        private async void loadPreguntasByNivel()
        {
            try
            {
                var APISecurity = Application.Current.Resources["APISecurity"].ToString();
                var apiSecurity = APISecurity;
                var response = await apiService.GetList<PreguntaListaC>(apiSecurity, "/api/GetPreguntasPorNivel", "");
                if (!response.IsSuccess)
                {
                    await Application.Current.MainPage.DisplayAlert("Error A-PreguntasPorNivel", response.Message, Languages.Accept);
                    return;
                }
                lsPregXNivel = (List<PreguntaListaC>)response.Result;
                // Setting 2, a whole number, fires the MyNivel setter, which runs the first random
                // draw at the medium level.
                MyNivel = 2;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión loadPreguntasByNivel", ex.ToString(), "Ok");
            }
        }

        private void randomizePreguntas()
        {
            try
            {
                if (isProcessing)
                    return;
                var pIndex = 0;
                var nC = 0;
                PreguntaListaC pregunta;
                int? cantidad = 0;
                Random rnd = new Random();
                List<PreguntaListaC> lstPreguntasRandom = new List<PreguntaListaC>();
                isProcessing = true;
                // A level outside 1–3 leaves cantidad at 0, which always yields an empty
                // selection.
                int _MyNivel = Convert.ToInt32(MyNivel);
                switch (_MyNivel)
                {
                    case 1:
                        // cantidad is int?, so a null count makes both comparisons below false and
                        // the selection comes out empty.
                        cantidad = lsPregXNivel[0].cantidadB;
                        break;
                    case 2:
                        cantidad = lsPregXNivel[0].cantidadM;
                        break;
                    case 3:
                        cantidad = lsPregXNivel[0].cantidadA;
                        break;
                }

                // When the pool is no larger than the requested count, every question is taken
                // with its current cumple value; for example, 5 questions with cantidad 8 gives
                // all 5.
                if (lstPreguntas.Count <= cantidad)
                {
                    foreach (var item in lstPreguntas)
                    {
                        lstPreguntasRandom.Add(item);
                    }
                }
                else
                {
                    // Draws random indexes until cantidad distinct ids are collected, skipping
                    // repeats. For example, 10 questions with cantidad 4 loops until four
                    // different ids have been hit. The pool must hold at least cantidad distinct
                    // ids, or the loop does not end.
                    while (pIndex < cantidad)
                    {
                        nC = rnd.Next(0, lstPreguntas.Count);
                        pregunta = lstPreguntas.ElementAt(nC);
                        if (!lstPreguntasRandom.Exists(x => x.id == pregunta.id))
                        {
                            // This changes the shared object in lstPreguntas, so a later draw that
                            // takes the whole pool sees these false values.
                            pregunta.cumple = false;
                            lstPreguntasRandom.Add(pregunta);
                            pIndex++;
                        }
                    }
                }
                // Publishes sorted copies, so edits in the UI change the copies and not
                // lstPreguntas.
                PreguntasRandom = new ObservableCollection<PreguntaListaC>(toObsPreguntasRandom(lstPreguntasRandom));
                isProcessing = false;
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Supervisión randomizePreguntas", ex.ToString(), "Ok");
                isProcessing = false;
            }
        }

        /// <summary>
        /// With no argument it copies all of lstPreguntas instead. Either way the copies keep
        /// cumple and are sorted by id.
        /// </summary>
        private IEnumerable<PreguntaListaC> toObsPreguntasRandom(List<PreguntaListaC> lsPreguntasRandom = null)
        {
            if (lsPreguntasRandom == null)
            {
                return lstPreguntas.OrderBy(h => h.id).Select(h => new PreguntaListaC
                {
                    id = h.id,
                    name = h.name,
                    cumple = h.cumple
                });
            }
            return lsPreguntasRandom.OrderBy(h => h.id).Select(h => new PreguntaListaC
            {
                id = h.id,
                name = h.name,
                cumple = h.cumple
            });
        }

        private async void saveSupervision()
        {
            try
            {
                if (isProcessing)
                    return;
                var condicion = false;
                isProcessing = true;
                if (PreguntasRandom != null)
                {
                    // Answering No falls through to the reset of isProcessing without saving
                    // anything.
                    condicion = await Application.Current.MainPage.DisplayAlert("", "¿Guardar?", "Si", "No");
                    if (condicion)
                    {
                        var APISecurity = Application.Current.Resources["APISecurity"].ToString();
                        var apiSecurity = APISecurity;
                        ReporteSupervisa myReporteAyuda = new ReporteSupervisa();
                        myReporteAyuda.idMesa = idMesa;
                        myReporteAyuda.fecSupervisa = DateTime.Now;
                        myReporteAyuda.lsChequeo = new List<PreguntaListaC>();
                        myReporteAyuda.mto = mto;
                        // Any item marked cumple true makes the report not apta. Otherwise apta
                        // needs mto off and the apta flag on: all items false, mto false and apta
                        // true gives true, while one true item gives false whatever the flags.
                        if (PreguntasRandom.Any(x => x.cumple == true))
                        {
                            myReporteAyuda.apta = false;
                        }
                        else
                        {
                            myReporteAyuda.apta = !mto && apta;
                        }
                        myReporteAyuda.mto = mto;
                        // lsChequeo receives the same item objects shown in PreguntasRandom, not
                        // copies.
                        foreach (var item in PreguntasRandom)
                        {
                            myReporteAyuda.lsChequeo.Add(item);
                        }
                        // Without maintenance the report is posted here. With maintenance it is
                        // handed to the incident view and not posted by this method.
                        if (!mto)
                        {
                            var response = await apiService.PostBool<ReporteSupervisa>(apiSecurity, "/api", "/PostSupervisa", myReporteAyuda);
                            if (!response.IsSuccess)
                            {
                                isProcessing = false;
                                await Application.Current.MainPage.DisplayAlert("Error AP-Supervisa", response.Message, Languages.Accept);
                                return;
                            }
                            await Application.Current.MainPage.DisplayAlert("Guardado correctamente", "", "OK");
                            // Refreshes the other screens only when their view models exist, then
                            // closes this modal.
                            if (MainViewModel.GetInstance().CamarIn != null)
                                MainViewModel.GetInstance().CamarIn.LoadHabitaciones();

                            if (MainViewModel.GetInstance().SupervisionMain != null)
                                MainViewModel.GetInstance().SupervisionMain.loadHabs();
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        else
                        {
                            // The new NovedadViewModel is stored on MainViewModel before
                            // NovedadPage is pushed, and this modal is popped first so the new
                            // page takes its place.
                            MainViewModel.GetInstance().newNovedad = new NovedadViewModel(null, myReporteAyuda);
                            MainViewModel.GetInstance().newNovedad.habita = MainViewModel.GetInstance().gContextLabel + " " + idMesa.ToString();
                            MainViewModel.GetInstance().newNovedad.mantenimiento = true;
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PushModalAsync(new NovedadPage());
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Preguntas", "No hay preguntas en la lista", "OK");
                }
                isProcessing = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión saveSupervision", ex.ToString(), "Ok");
                isProcessing = false;
            }
        }
        /// <summary>
        /// Appends myNewPregunta itself, not a copy, unless an item with the same id is already
        /// listed. While isProcessing is true the add is silently dropped. PreguntasRandom must
        /// already exist, otherwise Any throws and the catch shows the alert.
        /// </summary>
        private async void nuevoElemento()
        {
            try
            {
                if (isProcessing) return;
                isProcessing = true;
                if (myNewPregunta != null)
                {
                    if (!PreguntasRandom.Any(x => x.id == myNewPregunta.id))
                    {
                        PreguntasRandom.Add(myNewPregunta);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alerta", "La pregunta ya está en la lista", "Ok");
                    }
                }
                isProcessing = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión nuevoElemento", ex.ToString(), "Ok");
                isProcessing = false;
            }
        }
        /// <summary>
        /// Refreshes SupervisionMain's list and closes the modal without saving. SupervisionMain
        /// must be set on MainViewModel, otherwise the call throws into the catch.
        /// </summary>
        private async void cancelNovedad()
        {
            try
            {
                if (isProcessing) return;
                isProcessing = true;
                MainViewModel.GetInstance().SupervisionMain.loadHabs();
                await Application.Current.MainPage.Navigation.PopModalAsync();
                isProcessing = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Supervisión cancelNovedad", ex.ToString(), "Ok");
                isProcessing = false;
            }
        }
    }
}
