namespace myOrder.ViewModels
{
    using myOrder.Models;

    public class MecanismosViewModel : BaseViewModel
    {
        public KeyValueModel RoomSelected { get; set; }

        public KeyValueModel CauseSelected { get; set; }
    }
}
