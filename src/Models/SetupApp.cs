/*
 * SQLite row of the app, place and machine ids and the two intranet strings. An Id of 0 marks a
 * row that SaveItemAsync will insert rather than update.
 */
namespace myOrder.Models
{
    using SQLite;

    public class SetupApp
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int IdApp { get; set; }

        public int IdLugar { get; set; }

        public int IdMaquina { get; set; }

        public string IntranetOrder { get; set; }

        public string IntranetCash { get; set; }
    }
}
