/*
 * Backs one room row in a list of rooms waiting to be assigned, and lets the user assign that room
 * to the housekeeper picked on the shared MainViewModel. The constructor starts a repeating timer
 * that refreshes Tiempo with the time elapsed since FechaSucia. selectEstado turns the row's state
 * fields into six icon flags, of which exactly one ends up true. saveCamarIn fills the shared
 * camarInSave object and asks the API whether the housekeeper already has a room. Only when that
 * list is empty and the user confirms does it post the assignment and reload the room lists on
 * MainViewModel.CamarIn and CamarOut.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Services;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    /// <summary>
    /// Inherits from Habita, so each row carries the room data that this code reads, such as
    /// idMesa, idEstado, devuelta, FechaSale, FechaSucia, Tiempo and camarInSave, together with the
    /// state used for binding.
    /// </summary>
    public class subCamarInViewModel : Habita, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ApiServices apiService;

        /// <summary>
        /// Guards saveCamarIn against running twice at once. The method is async void and waits on
        /// dialogs, so a second tap during a wait would otherwise start a second assignment.
        /// </summary>
        private bool _isProcessing;
        public bool isProcessing
        {
            get { return _isProcessing; }
            set
            {
                _isProcessing = value;
                OnPropertyChanged(nameof(isProcessing));
            }
        }

        /// <summary>
        /// Icon flags for the row's state, written only by selectEstado, which clears all six
        /// before setting one.
        /// </summary>
        private bool _imgRetoque, _imgArreglo, _imgSucia, _imgCInn, _imgCOut, _imgMto;

        public bool imgRetoque
        {
            get { return _imgRetoque; }
            set
            {
                _imgRetoque = value;
                OnPropertyChanged(nameof(imgRetoque));
            }
        }

        public bool imgArreglo
        {
            get { return _imgArreglo; }
            set
            {
                _imgArreglo = value;
                OnPropertyChanged(nameof(imgArreglo));
            }
        }

        public bool imgSucia
        {
            get { return _imgSucia; }
            set
            {
                _imgSucia = value;
                OnPropertyChanged(nameof(imgSucia));
            }
        }

        public bool imgCInn
        {
            get { return _imgCInn; }
            set
            {
                _imgCInn = value;
                OnPropertyChanged(nameof(imgCInn));
            }
        }

        public bool imgCOut
        {
            get { return _imgCOut; }
            set
            {
                _imgCOut = value;
                OnPropertyChanged(nameof(imgCOut));
            }
        }

        public bool imgMto
        {
            get { return _imgMto; }
            set
            {
                _imgMto = value;
                OnPropertyChanged(nameof(imgMto));
            }
        }

        /// <summary>
        /// Every row built here starts its own timer, so a list of N rooms runs N timers.
        /// </summary>
        public subCamarInViewModel()
        {
            apiService = new ApiServices();

            isProcessing = false;
            StartTimer();
        }

        /// <summary>
        /// A new RelayCommand is built on each read and has no CanExecute, so the command is always
        /// enabled. The isProcessing check inside saveCamarIn is what blocks repeats.
        /// </summary>
        public ICommand asignarCommand
        {
            get
            {
                return new RelayCommand(saveCamarIn);
            }
        }

        private void StartTimer()
        {
            // The callback repeats every 15 seconds while this row is in the room list on screen;
            // a reload replaces the rows, and the timers of the old ones stop. Tiempo stays unset
            // until the first tick.
            Device.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                // Example: FechaSucia at 08:05 and now at 10:47 gives "02:42". Hours is only the
                // hour component, so a gap of 26 hours shows as "02:..".
                TimeSpan result = (DateTime.Now - FechaSucia);
                Tiempo = string.Format("{0:00}:{1:00}", result.Hours, result.Minutes);
                // If CamarIn or HabSucias is null, the comparison is false and the timer stops.
                return MainViewModel.GetInstance().CamarIn?.HabSucias?.Contains(this) == true;
            });
        }

        /// <summary>
        /// Every exception is caught here, because an exception thrown from an async void method
        /// would not reach any caller.
        /// </summary>
        public async void saveCamarIn()
        {
            try
            {
                if (!isProcessing)
                {
                    isProcessing = true;

                    string appTecno = Application.Current.Resources["APISecurity"].ToString();

                    // The fields set below go onto the object taken from MainViewModel, which
                    // already holds the chosen labor in idLabor.
                    camarInSave = MainViewModel.GetInstance().camarInSave;

                    if (MainViewModel.GetInstance().CamarIn.MyCamarero != null)
                    {
                        // A housekeeper whose IdCamarero is -9 is refused before any API call is
                        // made.
                        if (MainViewModel.GetInstance().CamarIn.MyCamarero.IdCamarero == -9)
                        {
                            await App.Current.MainPage.DisplayAlert("Por favor, seleccione un camarero válido",
                                 "Seleccione un(a) camarero(a) ", "OK");
                            isProcessing = false;
                            return;
                        }
                        camarInSave.idCamarera = MainViewModel.GetInstance().CamarIn.MyCamarero.IdCamarero;

                        // An idLabor of -1 shows an alert. Any other negative value does nothing
                        // visible and only clears isProcessing further down.
                        if (camarInSave.idLabor >= 0)
                        {
                            camarInSave.idMesa = this.idMesa;
                            camarInSave.idApp = Convert.ToInt32(Application.Current.Resources["APIidApp"]);
                            camarInSave.user = MainViewModel.GetInstance().MyApp.NameUser;

                            // The housekeeper counts as busy if this query returns at least one
                            // room. If the query itself fails, its error is shown and nothing is
                            // assigned.
                            Response habs = await apiService.GetList<Habita>(appTecno, "/api", "/GetHabCamar?pIdCamar=" + camarInSave.idCamarera.ToString());
                            if (habs.IsSuccess)
                            {
                                if (((List<Habita>)habs.Result).Count > 0)
                                {
                                    await App.Current.MainPage.DisplayAlert("Camarero ocupado",
                                        "Camarer@ ocupad@ con otra habitación", "OK");
                                }
                                else
                                {
                                    // Answering "No" leaves the selection and the lists unchanged.
                                    if (await Application.Current.MainPage.DisplayAlert("", "¿Asignar?", "Si", "No"))
                                    {
                                        Response resu = await apiService.PostBool<CamarIn>(appTecno, "/api", "/PostCamarIn", camarInSave);
                                        // On a failed post the method returns early, so it must
                                        // clear isProcessing here itself.
                                        if (!resu.IsSuccess)
                                        {
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error AP-CamarIn", resu.Message, Languages.Accept);
                                            isProcessing = false;
                                            return;
                                        }

                                        await App.Current.MainPage.DisplayAlert("Asignado correctamente",
                                        "", "OK");
                                        // After a successful post the housekeeper selection is
                                        // cleared and both room lists reload. Reloading CamarIn
                                        // replaces this row, which stops its timer.
                                        isProcessing = false;
                                        MainViewModel.GetInstance().CamarIn.MyCamarero = null;
                                        MainViewModel.GetInstance().CamarIn.LoadHabitaciones();
                                        MainViewModel.GetInstance().CamarOut.LoadHabsCamar();
                                    }
                                }
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert("Error A-HabCamar", habs.Message, Languages.Accept);
                            }
                        }
                        else if (camarInSave.idLabor == -1)
                        {
                            await App.Current.MainPage.DisplayAlert("Labor", "Seleccione una labor", "OK");
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Habitacion sin asignar",
                                    "Seleccione un(a) camarero(a) ", "OK");
                    }
                    // Reached on every path that did not return early, including the busy,
                    // declined and error cases.
                    isProcessing = false;
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() puts the full exception text, stack trace included, into the
                // alert.
                await App.Current.MainPage.DisplayAlert("SubCamarIn saveCamarIn", ex.ToString(), "OK");
                isProcessing = false;
            }
        }

        /// <summary>
        /// Chooses the icon by checking in a fixed order, where the first match wins: devuelta,
        /// then idEstado 2, then a FechaSale of today, then idEstado 3, and otherwise the dirty
        /// icon. Example: devuelta null, idEstado 3 and FechaSale today give imgCOut, because the
        /// date test comes before idEstado 3.
        /// </summary>
        public void selectEstado()
        {
            try
            {
                int iEstado = 0;
                imgRetoque = false;
                imgArreglo = false;
                imgSucia = false;
                imgCInn = false;
                imgCOut = false;
                imgMto = false;
                // A null devuelta is written back as false, so the field stays non-null after this
                // call.
                if (!devuelta.HasValue)
                {
                    devuelta = false;
                }
                if (devuelta.Value)
                {
                    iEstado = 1;
                }
                else if (idEstado == 2)
                {
                    iEstado = 4;
                }
                else if (FechaSale.Date.Equals(DateTime.Now.Date))
                {
                    iEstado = 5;
                }
                else if (idEstado == 3)
                {
                    iEstado = 6;
                }
                else
                {
                    iEstado = 3;
                }
                switch (iEstado)
                {
                    case 1:
                        imgRetoque = true;
                        break;
                    case 2:
                        imgArreglo = true;
                        break;
                    case 3:
                        imgSucia = true;
                        break;
                    case 4:
                        imgCInn = true;
                        break;
                    case 5:
                        imgCOut = true;
                        break;
                    case 6:
                        imgMto = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Not awaited, because this method is synchronous, so it returns before the alert
                // is closed.
                Application.Current.MainPage.DisplayAlert("subCamarIn selectEstado", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// The setters pass nameof explicitly, so CallerMemberName only applies when the name
        /// argument is left out.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
