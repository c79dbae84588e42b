/*
 * A room row in the start list that opens registration for that room. regHabita puts a new
 * RegistroViewModel into MainViewModel and copies the room id, name and suite into it. It then
 * calls that view model's four loaders and shows RegistroPage modally.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Helpers;
using myOrder.Views;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class subHabsInitViewModel : Habita
    {
        #region Commands
        public ICommand regCommand
        {
            get
            {
                return new RelayCommand(regHabita);
            }
        }
        #endregion
        #region Attributes
        /// <summary>
        /// Stays set until the page push finishes, so a second tap in the meantime doesn't create
        /// another RegistroViewModel.
        /// </summary>
        private bool isProcessing;
        #endregion

        public subHabsInitViewModel()
        {
        }

        async void regHabita()
        {
            try
            {
                if (!isProcessing)
                {
                    this.isProcessing = true;
                    // A new instance replaces the shared one on each open, so no values from an
                    // earlier registration carry over.
                    MainViewModel.GetInstance().Registro = new RegistroViewModel();
                    MainViewModel.GetInstance().Registro.idMesa = this.idMesa;
                    MainViewModel.GetInstance().Registro.nameMesa = nameMesa;
                    MainViewModel.GetInstance().Registro.idSuite = this.idSuite;
                    MainViewModel.GetInstance().Registro.GetPhotos();
                    MainViewModel.GetInstance().Registro.GetServices();
                    MainViewModel.GetInstance().Registro.GetCardsEnable();
                    MainViewModel.GetInstance().Registro.GetVehicles();
                    await Application.Current.MainPage.Navigation.PushModalAsync(new RegistroPage());
                    // defecto is set only after the modal page has been pushed; the loaders also choose
                    // the defaults when their lists arrive.
                    MainViewModel.GetInstance().Registro.defecto = true;
                    this.isProcessing = false;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("SubHabsInit regHabita", ex.ToString(), "Ok");
                // The flag is cleared in the catch as well, so a failed open can be tried again.
                this.isProcessing = false;
            }
        }
    }
}
