/*
 * Fixed Spanish texts for dialogs; Accept is the button text the view models pass to their alerts.
 */
namespace myOrder.Helpers
{
    public static class Languages
    {
        public static string Accept
        {
            get { return "Aceptar"; }
        }

        public static string Error
        {
            get { return "Error"; }
        }
    }
}
