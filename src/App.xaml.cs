/*
 * Sets up the application. The local settings database is opened lazily from a file under the
 * local application data folder. The InstanceLocator is registered as a resource after the XAML
 * resources load, the login page is shown first, and on start the shared MainViewModel instance
 * runs its Instance method.
 */
namespace myOrder
{
    using System;
    using System.IO;
    using myOrder.Infrastructure;
    using myOrder.Repository;
    using myOrder.ViewModels;
    using myOrder.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        #region Attributes
        private static SetUpRepository database;
        private static string dbPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "myOrder.db3");
        #endregion

        #region Properties
        public static string DbPath
        {
            get { return dbPath; }
            // Setting a new path drops the open repository, so the next DatabaseSetUp read opens
            // the file at the new path.
            set { dbPath = value; database = null; }
        }

        public static SetUpRepository DatabaseSetUp
        {
            // Created on the first read and reused after that until DbPath is set again.
            get { return database ?? (database = new SetUpRepository(DbPath)); }
        }

        public static Views.MasterDetailPage MasterDetailPage { get; set; }
        #endregion

        #region Constructors
        public App()
        {
            InitializeComponent();
            // Built after App.xaml's resources, so the settings that MainViewModel writes into
            // them (APISecurity, APIMyCash) are kept.
            this.Resources.Add("Locator", new InstanceLocator());
            this.MainPage = new LoginPage();
        }
        #endregion

        #region Methods
        protected override void OnStart()
        {
            MainViewModel.GetInstance().Instance();
        }
        #endregion
    }
}
