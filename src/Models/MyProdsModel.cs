namespace myOrder.Models
{
    public class MyProdsModel
    {
    }
}
