/*
 * Holds the login form's state for data binding and turns a filled-in user name and password into
 * the app's session. Login checks both fields, copies them into MainViewModel's shared AppData,
 * builds fresh start view models on that singleton and swaps the root page for the master-detail
 * shell. IsRunning and IsEnabled drive the busy indicator and the button; MainViewModel also
 * writes IsEnabled, and its start-page loader waits on it. SeeKey briefly sets IsSeePassword to
 * reveal the password.
 */
namespace myOrder.ViewModels
{
    using System;
    using Services;
    using System.Windows.Input;
    using Xamarin.Forms;
    using GalaSoft.MvvmLight.Command;
    using System.Threading.Tasks;
    using Helpers;
    using Views;

    public class LoginViewModel : BaseViewModel
    {
        #region Attributes
        private ApiServices apiService;
        private string email;
        private string password;
        private bool isRunning;
        private bool isEnabled;
        private bool _IsSeePassword;

        #endregion

        #region Properties
        public string Email
        {
            get { return this.email; }
            // Stored upper-cased, so typing "admin" keeps "ADMIN"; null and empty pass through
            // unchanged, which lets Login clear the field.
            set { SetValue(ref this.email, string.IsNullOrEmpty(value) ? value : value.ToUpper()); } 
        }

        public string Password
        {
            get { return this.password; }
            set { SetValue(ref this.password, value); }
        }

        public bool IsRunning
        {
            get { return this.isRunning; }
            set { SetValue(ref this.isRunning, value); }
        }
        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { SetValue(ref this.isEnabled, value); }
        }

        public bool IsSeePassword
        {
            get { return this._IsSeePassword; }
            set { SetValue(ref this._IsSeePassword, value); }
        }

        #endregion

        #region Contructor
        public LoginViewModel()
        {
            this.IsRunning = this.IsSeePassword = false;
            // Starts disabled; MainViewModel's zone-image loader turns it on once its request
            // comes back.
            this.isEnabled = false;
            this.apiService = new ApiServices();
        }


        #endregion

        #region Commands
        public ICommand LoginCommand
        {
            // A new RelayCommand is built on every read of the property.
            get { return new RelayCommand(Login); }
        }

        public ICommand SeeKeyCommand
        {
            get { return new RelayCommand(SeeKey); }
        }



        #endregion

        #region Methods
        async private void Login()
        {
            try
            {
                // Each empty field shows its own alert and stops before any state changes.
                if (string.IsNullOrEmpty(this.Email))
                {
                    await Application.Current.MainPage.DisplayAlert(

                        Languages.Error,
                        "Especifique un usuario",
                        Languages.Accept); 
                    return;
                }

                if (string.IsNullOrEmpty(this.Password))
                {
                    await Application.Current.MainPage.DisplayAlert(

                        Languages.Error,
                        "Especifique una clave",
                        Languages.Accept);
                    return;
                }

                this.IsRunning = true;
                this.IsEnabled = false;

                // The credentials go to the shared AppData before the form is cleared below, so
                // the rest of the app still sees them; the setup menu entry checks them, for
                // example.
                var _instance = MainViewModel.GetInstance();
                _instance.MyApp.NameUser = this.Email;
                _instance.MyApp.PassWord = this.Password;

                var url = Application.Current.Resources["APISecurity"].ToString();
                if (string.IsNullOrEmpty(this.email))
                {
                    return;
                }
                // Clears the form so the fields are empty when the login page is shown again.
                Email = Password = string.Empty;
                this.IsRunning = false;
                this.IsEnabled = true;
                // Fresh start view models replace any from an earlier session before the shell
                // page is built.
                _instance.HabsInit = new HabsInitViewModel();
                _instance.LlenaPedido = new LlenaPedidoViewModel(-1);

                Application.Current.MainPage = new NavigationPage(new Views.MasterDetailPage());
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Login Login", ex.Message, "Ok");
            }
        }

       async private void SeeKey()
        {
            try
            {
                this.IsSeePassword = true;
                // Reveals the password for 350 milliseconds, then hides it again.
                await Task.Delay(350);
                this.IsSeePassword = false;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Login", "SeeKey -> " + ex.ToString(), "Ok");
            }

        }

        #endregion
    }
}
