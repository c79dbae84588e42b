namespace myOrder.ViewModels
{
    public class MyOrderViewModel : BaseViewModel
    {
    }
}
