/*
 * Drives a switch that turns on one mechanism in a room after the user confirms. Setting IsOn to
 * true, or running MechanismCommand, calls ActivateMechanism. That method reads the selected cause
 * and room from the MechanismsViewModel held by MainViewModel and posts a MechanismModel with
 * Active set to true. IsActivating stops a second call from starting while a dialog or request is
 * pending, and the refusal and failure paths set IsOn back to false.
 */
using System.Windows.Input;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Command;
using myOrder.Helpers;
using myOrder.Services;
using myOrder.Domain;

namespace myOrder.ViewModels
{
    public class SubMecanismosViewModel : BaseViewModel
    {
        #region Properties
        public int IdRoom { get; set; }
        public int IdCause { get; set; }
        public int IdMechanism { get; set; }
        public bool IsActivating { get; set; }
        public string NameRoom { get; set; }

        bool _IsOn;

        public bool IsOn
        {
            get
            {
                return this._IsOn;
            }
            set
            {
                SetValue(ref this._IsOn, value);

                // Setting the switch to false, as the failure paths do, only updates it, so those
                // paths don't re-enter ActivateMechanism.
                if (value)
                {
                    ActivateMechanism();
                }
            }
        }

        string _NameMechanism;
        public string NameMechanism
        {
            get
            {
                return this._NameMechanism;
            }
            set
            {
                SetValue(ref this._NameMechanism, value);
            }
        }
        #endregion

        #region Services
        ApiServices ApiServices;
        #endregion

        #region Commands

        public ICommand MechanismCommand
        {
            get
            {
                return new RelayCommand(ActivateMechanism);
            }
        }

        #endregion

        public SubMecanismosViewModel()
        {
            this.ApiServices = new ApiServices();
        }

        async void ActivateMechanism()
        {
            try
            {
                // A call that arrives while another is pending leaves the switch as it is and does
                // nothing.
                if (this.IsActivating)
                {
                    return;
                }

                if (IdRoom > 0)
                {
                    // A missing cause is sent as 0.
                    IdCause = MainViewModel.GetInstance().MechanismsViewModel.CauseSelected == null ? 0 : MainViewModel.GetInstance().MechanismsViewModel.CauseSelected.id;

                    // When the selected room has AlterId 1, a cause must be chosen. This exit
                    // comes before IsActivating is set, so nothing stays locked.
                    if (MainViewModel.GetInstance().MechanismsViewModel.RoomSelected.AlterId == 1 && IdCause == 0)
                    {
                        IsOn = false;
                        await Application.Current.MainPage.DisplayAlert("Alerta", "Habitación libre, seleccione causa", "Ok");
                        return;
                    }

                    this.IsActivating = true;

                    // The action sheet returns the text of the chosen button, and any answer other
                    // than Si falls through to the reset below.
                    var confirm = await Application.Current.MainPage.DisplayActionSheet("¿Activar "
                                    + NameMechanism + " en habitación "
                                    + NameRoom + "?", "No", "Si");

                    if (confirm == "Si")
                    {
                        string APISecured = Application.Current.Resources["APISecurity"].ToString();
                        var response = await ApiServices.PostBool<MechanismModel>(APISecured, "/api", "/PostMechanism", new MechanismModel
                        {
                            IdRoom = IdRoom,
                            IdCause = IdCause,
                            IdMechanism = IdMechanism,
                            Active = true
                        });

                        if (!response.IsSuccess)
                        {
                            // The chained assignment clears IsActivating first and then turns the
                            // switch off.
                            IsOn = this.IsActivating = false;
                            await Application.Current.MainPage.DisplayAlert("Error AP-Mechanism", response.Message, Languages.Accept);
                            return;
                        }

                        // On success, the return below skips the reset at the end of the method,
                        // so IsActivating stays true and later calls return at once.
                        this.IsActivating = true;

                        await Application.Current.MainPage.DisplayAlert("", "Activado Correctamente", Languages.Accept);
                        return;
                    }

                    IsOn = this.IsActivating = false;
                    return;
                }

                await Application.Current.MainPage.DisplayAlert("", "Seleccione una Habitacion", Languages.Accept);
            }
            catch (System.Exception ex)
            {
                // A failure turns the switch back off, as the other failure paths do.
                IsOn = false;
                await Application.Current.MainPage.DisplayAlert("SubMecanismos ActivateMechanism", ex.Message, "Ok");
            }

            // Reached only after the select-room alert or the catch; every other path has already
            // returned.
            this.IsActivating = false;
        }
    }
}
