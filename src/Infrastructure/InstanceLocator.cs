/*
 * Creates one MainViewModel when constructed and exposes it as Main; App registers this locator as
 * the resource named Locator.
 */
namespace myOrder.Infrastructure
{
    using ViewModels;

    public class InstanceLocator
    {
        #region Properties
        public MainViewModel Main { get; set; }
        #endregion

        #region Constructors
        public InstanceLocator()
        {
            this.Main = new MainViewModel();
        }
        #endregion
    }
}
