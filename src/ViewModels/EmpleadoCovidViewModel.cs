/*
 * Declares an empty view model with only a parameterless constructor.
 */
namespace myOrder.ViewModels
{
    public class EmpleadoCovidViewModel
    {
        public EmpleadoCovidViewModel()
        {
        }
    }
}
