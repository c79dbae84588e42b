/*
 * A room row in the supervision list whose command opens supervision for that room. It puts a new
 * SupervisionViewModel into MainViewModel and copies the room id, suite and name into it. It then
 * starts loading the questions and the lights, with idMesa as the room number, and pushes
 * SupervisionPage modally.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using myOrder.Views;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class subSupervisionVIewModel : Habita
    {
        #region Commands
        public ICommand supervisarCommand
        {
            get
            {
                return new RelayCommand(openSuperv);
            }
        }
        #endregion

        async void openSuperv()
        {
            MainViewModel.GetInstance().Supervision = new SupervisionViewModel();
            MainViewModel.GetInstance().Supervision.idMesa = this.idMesa;
            MainViewModel.GetInstance().Supervision.idSuite = this.idSuite;
            MainViewModel.GetInstance().Supervision.nameMesa = this.nameMesa;
            MainViewModel.GetInstance().Supervision.loadPreguntas();
            MainViewModel.GetInstance().Supervision.iniciaLuces(new Luces { numHab = this.idMesa });
            await Application.Current.MainPage.Navigation.PushModalAsync(new SupervisionPage());
        }
    }
}
