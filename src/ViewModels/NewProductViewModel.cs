namespace myOrder.ViewModels
{
    public class NewProductViewModel : BaseViewModel
    {
    }
}
