/*
 * A row in the incident list whose command removes this row through the NovedadViewModel held as
 * newNovedad; the command parameter is ignored.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Domain;
using System.Windows.Input;

namespace myOrder.ViewModels
{
    public class subNovedadVIewModel : Novedad
    {
        #region Commands
        public ICommand quitarNovedadCommand
        {
            get
            {
                return new RelayCommand<object>(quitar);
            }
        }
        #endregion

        void quitar(object o)
        { MainViewModel.GetInstance().newNovedad.QuitarNovedad(this); }
    }
}
