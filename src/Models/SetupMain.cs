/*
 * One stored option: IdOption, name, icon and the IsMain and IsVisible flags. GetMainAsync returns
 * the first row with IsMain set.
 */
namespace myOrder.Models
{
    using SQLite;

    public class SetupMain
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int IdOption { get; set; }

        public string NameOption { get; set; }

        public string Icon { get; set; }

        public bool IsMain { get; set; }

        public bool IsVisible { get; set; }
    }
}
