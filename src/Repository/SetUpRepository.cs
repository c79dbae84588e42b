/*
 * Uses one synchronous SQLite connection, opened in the constructor, which also creates both
 * tables when they do not exist. Each method runs its query at once and wraps the result in a
 * completed task, so callers await but no work leaves the calling thread. Saves insert rows whose
 * Id is 0 and update the others, and return the number of rows written.
 */
namespace myOrder.Repository
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using myOrder.Models;
    using SQLite;

    /// <summary>
    /// The app's own settings (SetupApp) and menu options (SetupMain) in a local SQLite file.
    /// </summary>
    public class SetUpRepository
    {
        #region Attributes
        private readonly SQLiteConnection database;
        #endregion

        #region Constructor
        public SetUpRepository(string dbPath)
        {
            this.database = new SQLiteConnection(dbPath);
            this.database.CreateTable<SetupApp>();
            this.database.CreateTable<SetupMain>();
        }
        #endregion

        #region Methods
        public Task<SetupApp> GetItemSetupAppAsync(int id)
        {
            // Gives null when no row has this Id.
            return Task.FromResult(this.database.Table<SetupApp>().Where(i => i.Id == id).FirstOrDefault());
        }

        public Task<List<SetupMain>> GetItemsSetupMainAsync()
        {
            return Task.FromResult(this.database.Table<SetupMain>().ToList());
        }

        public Task<SetupMain> GetMainAsync()
        {
            // When several rows have IsMain set, the first one the query returns wins; when none
            // does, the result is null.
            return Task.FromResult(this.database.Table<SetupMain>().Where(i => i.IsMain).FirstOrDefault());
        }

        public Task<int> SaveItemAsync(SetupApp item)
        {
            return Task.FromResult(item.Id == 0 ? this.database.Insert(item) : this.database.Update(item));
        }

        public Task<int> SaveListItemMainAsync(List<SetupMain> items)
        {
            var rows = 0;
            foreach (var item in items)
            {
                // The counts of Insert and Update are added up, so the result is the number of
                // rows written over the whole list; an empty list gives 0.
                rows += item.Id == 0 ? this.database.Insert(item) : this.database.Update(item);
            }

            return Task.FromResult(rows);
        }
        #endregion
    }
}
