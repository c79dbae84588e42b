/*
 * Represents one room in the cleaning list and lets the user report it. A 15-second timer keeps
 * Tiempo showing the time since FechaSucia. save fills the CamarOut object shared through
 * MainViewModel with this room and with the app, user and machine, then asks for confirmation.
 * After that it either opens NovedadPage with that object or posts it through saveCamarOut. A
 * successful post reloads both the cleaning list and the supervision list.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Services;
using myOrder.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class subCamarOutViewModel : Habita
    {
        #region Services
        private ApiServices apiService;
        #endregion

        #region Commands
        public ICommand reportarCommand
        {
            get
            {
                return new RelayCommand(save);
            }
        }
        #endregion

        #region Attributes
        private string _TiempoH;
        /// <summary>
        /// Guards save against a second tap while its dialogs or post are pending.
        /// </summary>
        private bool isProcessing;
        #endregion


        public subCamarOutViewModel()
        {
            this.apiService = new ApiServices();
            this.isProcessing = false;
            StartTimer();
        }

        void StartTimer()
        {
            // The timer repeats every 15 seconds while this row is in the cleaning list on screen;
            // a reload replaces the rows, and the timers of the old ones stop.
            Device.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                TimeSpan TiempoTotal = DateTime.Now - FechaSucia;
                // Hours is the hour part only, without days: 26 h 5 min since FechaSucia shows
                // 02:05, and 3 h 7 min shows 03:07.
                Tiempo = string.Format("{0:00}:{1:00}", TiempoTotal.Hours, TiempoTotal.Minutes);

                // A null CamarOut or HabSucias also makes this false and ends the timer.
                return MainViewModel.GetInstance().CamarOut?.HabSucias?.Contains(this) == true;
            });
        }

        public async void save()
        {
            try
            {
                if (!isProcessing)
                {
                    this.isProcessing = true;

                    // These fields are set before the user confirms, so answering No still leaves
                    // them on camarOutSave.
                    this.camarOutSave = MainViewModel.GetInstance().camarOutSave;
                    this.camarOutSave.idCtrlCamar = this.idCtrlCama;
                    this.camarOutSave.idMesa = this.idMesa;
                    // A null or empty observation is sent as an empty string.
                    if (string.IsNullOrEmpty(this.camarOutSave.observa))
                    {
                        this.camarOutSave.observa = "";
                    }
                    // An APIidApp value that isn't numeric makes the conversion throw; the catch
                    // then shows the error and clears isProcessing.
                    this.camarOutSave.idApp = Convert.ToInt32(Application.Current.Resources["APIidApp"]);
                    this.camarOutSave.user = MainViewModel.GetInstance().MyApp.NameUser;
                    this.camarOutSave.idMaquina = MainViewModel.GetInstance().MyApp.IdMaquina;

                    var confirm = await Application.Current.MainPage.DisplayAlert("", "¿Reportar?", "Si", "No");

                    if (confirm)
                    {
                        var confirm2 = await Application.Current.MainPage.DisplayAlert("", "¿Desea registrar novedades?", "Si", "No");

                        if (confirm2)
                        {
                            this.camarOutSave.idMesa = idMesa;
                            // NovedadViewModel receives camarOutSave itself, and the room label is
                            // set for the incident page.
                            MainViewModel.GetInstance().newNovedad = new NovedadViewModel(this.camarOutSave, null);
                            MainViewModel.GetInstance().newNovedad.habita = "Habitación " + this.idMesa.ToString();
                            await Application.Current.MainPage.Navigation.PushModalAsync(new NovedadPage());
                        }
                        else
                        {
                            // The shared object may still hold the incidents of an earlier report.
                            this.camarOutSave.novedadesSave = null;
                            await this.saveCamarOut();
                        }
                    }
                    // The flag is cleared once the dialogs close and saveCamarOut has finished.
                    isProcessing = false;

                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("subCamarOut save", ex.ToString(), "Ok");
                this.isProcessing = false;
            }
        }

        public async Task saveCamarOut()
        {
            try
            {
                string APISecured = Application.Current.Resources["APISecurity"].ToString();
                // Posts camarOutSave, including any novedadesSave, with the /api prefix and the
                // /PostCamarOut path.
                var response = await apiService.PostBool<CamarOut>(APISecured, "/api", "/PostCamarOut", this.camarOutSave);

                if (!response.IsSuccess)
                {
                    // A failed post leaves isProcessing set; save clears it once this method
                    // returns.
                    await Application.Current.MainPage.DisplayAlert("Error AP-CamarOut", response.Message, Languages.Accept);
                    return;
                }

                await Application.Current.MainPage.DisplayAlert("Guardado", "Se asignó correctamente", "Ok");
                this.isProcessing = false;

                // Both reloads are async void and are not awaited; the cleaning-list reload builds
                // new rows, which ends this row's timer.
                MainViewModel.GetInstance().CamarOut.LoadHabsCamar();
                MainViewModel.GetInstance().SupervisionMain.loadHabs();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("subCamarOut saveCamarOut", ex.ToString(), "Ok");
            }
        }
    }
}
