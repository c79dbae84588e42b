/*
 * Edits the app setup. The constructor copies the stored settings and the option list from
 * MainViewModel into bindable properties, and picking an option loads its IsMain and IsVisible
 * switches. After that, each toggle writes back into that option's item in CsOptions through
 * UpdateOption, guarded by Flag. Save first checks that exactly one option is both main and
 * visible. It then stores the settings as record Id 1, saves the whole option list through
 * App.DatabaseSetUp and closes the page.
 */
using GalaSoft.MvvmLight.Command;
using myOrder.Helpers;
using myOrder.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace myOrder.ViewModels
{
    public class SetUpViewModel : BaseViewModel
    {
        //Atributos
        private int lugar;
        private int maquina;
        private bool _IsMain;
        private bool _IsVisble;
        private string intraOrder;
        private string intraCash;
        private List<SetupMain> _CsOptions;
        private SetupMain _OptionSelected;

        /// <summary>
        /// Starts false, so switch changes made before any option is selected write nothing; the
        /// OptionSelected setter sets it to true.
        /// </summary>
        private bool Flag { get; set; }


        #region Propiedades
        public int Lugar
        {
            get { return lugar; }
            set { SetValue(ref lugar, value); }
        }
        public int Maquina
        {
            get { return maquina; }
            set { SetValue(ref maquina, value); }
        }
        public bool IsMain
        {
            get { return _IsMain; }
            // Each switch setter calls UpdateOption after storing the value, so a user toggle is
            // written into the selected option's item at once.
            set { SetValue(ref _IsMain, value); UpdateOption(); }
        }
        public bool IsVisible
        {
            get { return _IsVisble; }
            set { SetValue(ref _IsVisble, value); UpdateOption(); }
        }
        public string IntraOrder
        {
            get { return intraOrder; }
            set { SetValue(ref intraOrder, value); }
        }
        public string IntraCash
        {
            get { return intraCash; }
            set { SetValue(ref intraCash, value); }
        }

        public SetupMain OptionSelected
        {
            get { return _OptionSelected; }
            // Flag stays cleared while both switches are loaded, so loading a selected option (and the
            // switches writing the shown values back) writes nothing to the list. Flag is set again
            // afterwards, so later user toggles do update the item.
            set { SetValue(ref _OptionSelected, value); Flag = false; IsMain = value.IsMain; IsVisible = value.IsVisible; Flag = true; }
        }
        public List<SetupMain> CsOptions
        {
            get { return _CsOptions; }
            set { SetValue(ref _CsOptions, value); }
        }
        #endregion
        #region Eventos
        public SetUpViewModel()
        {
            Instance();
        }
        #endregion

        #region Comandos

        public ICommand GrabarCommand
        {
            get
            {
                return new RelayCommand(Save);
            }
        }
        public ICommand SalirCommand
        {
            get
            {
                return new RelayCommand(Cancel);
            }
        }
        #endregion

        #region Metodos
        private async void Instance()
        {
            try
            {
                // If mySetUpApp is null, the exception is shown as an alert and the fields keep
                // their defaults.
                SetupApp Setting = MainViewModel.GetInstance().mySetUpApp;
                CsOptions = MainViewModel.GetInstance().MySetUpMain;
                Maquina = Setting.IdMaquina;
                Lugar = Setting.IdLugar;
                IntraCash = Setting.IntranetCash;
                IntraOrder = Setting.IntranetOrder;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Setup Instance", "-> " + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Writes the switches into the matching item of CsOptions, unless Flag is cleared while an
        /// option is loaded.
        /// </summary>
        private async void UpdateOption()
        {
            try
            {
                // With Flag set, the item whose Id matches OptionSelected.Id gets both switch
                // values; when no item has that id, or no option is selected, the null access is
                // caught and shown as an alert.
                if (Flag)
                {
                    SetupMain xItem = CsOptions.FirstOrDefault(x => x.Id == OptionSelected.Id);
                    xItem.IsMain = IsMain;
                    xItem.IsVisible = IsVisible;
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Setup UpdateOption", ex.ToString(), "Ok");
            }
        }
        private async void Save()
        {
            try
            {
                if (await ValidateOptions())
                {
                    SetupApp Setting = new SetupApp();
                    // Id is always 1, so the settings are kept as a single record.
                    Setting.Id = 1;
                    Setting.IdLugar = Lugar;
                    Setting.IdMaquina = Maquina;
                    Setting.IntranetOrder = IntraOrder;
                    Setting.IntranetCash = IntraCash;
                    int resp = await App.DatabaseSetUp.SaveItemAsync(Setting);

                    // The whole option list is saved, including every change UpdateOption made to
                    // its items in place.
                    int resp2 = await App.DatabaseSetUp.SaveListItemMainAsync(CsOptions);

                    // Success requires the settings save to return exactly 1 and the list save to
                    // return more than 0; any other pair shows "Imposible grabar" and keeps the
                    // page open.
                    if (resp == 1 && resp2 > 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("MyOrder", "Operación exitosa, reinicie la aplicación", "Ok");
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Setup Alerta", "Imposible grabar", "ok");
                    }
                }



            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Setup Save", ex.ToString(), "Ok");
            }
        }

        private async Task<bool> ValidateOptions()
        {

            bool response = false;
            try
            {
                // Counts options that are both main and visible: two such options fail with one
                // alert, none fails with another, and exactly one passes; a main option that is
                // hidden is not counted.
                int xOptionMain = CsOptions.Where(x => x.IsMain && x.IsVisible).Count();

                if (xOptionMain > 1)
                {
                    await Application.Current.MainPage.DisplayAlert("Validacion", "Hay establecidas varias paginas de inicio", "Ok");
                    return response;
                }
                else if (xOptionMain == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Validacion", "Debe establecer una pagina de inicio", "Ok");
                    return response;
                }

                response = true;

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Setup ValidateOptions", ex.ToString(), "Ok");
            }
            // False after a failed check or an exception, and true only when the count is exactly
            // one.
            return response ;
        }

        /// <summary>
        /// Closes the setup page with PopAsync; toggles already written into the items of CsOptions
        /// stay there even though nothing is saved.
        /// </summary>
        private async void Cancel()
        {

            try
            {
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Setup Cancel", ex.ToString(), "Ok");
            }
        }
        #endregion
    }
}
