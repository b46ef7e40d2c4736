/*
 * Gives the app one shared SQLite store in the app data folder, built lazily on first use. Every
 * data method first awaits Init, which creates the tables once and seeds the course status and
 * assessment type rows when their tables are empty. The connection is static, so all instances
 * share it. Generic methods work on any IEntity by its Id, the per-course and per-term helpers
 * filter by foreign key, and the raw SQL methods log failures and return an empty result.
 * ClearDatabase deletes the file and rebuilds it through Init.
 */
using ClassTracker.Interfaces;
using ClassTracker.Models;
using SQLite;
using System.Linq.Expressions;

namespace ClassTracker
{
    public class DatabaseService
    {
        /// <summary>
        /// Static, so every DatabaseService instance shares one connection; null means not yet
        /// built or just cleared, and Init treats null as the signal to build.
        /// </summary>
        static SQLiteAsyncConnection _db;
        static readonly SemaphoreSlim _initSemaphore =
            new SemaphoreSlim(1, 1);

        /// <summary>
        /// Safe to call repeatedly: after the first success the null check returns at once, and
        /// every data method awaits it before touching _db.
        /// </summary>
        async Task Init()
        {
            if (_db is not null)
            {
                return;
            }

            // Only one caller may build the connection and tables; a waiter finds the connection
            // set once the first releases, and the connection is set only when its tables are
            // ready, so the fast path above never sees it half built.
            await _initSemaphore.WaitAsync();

            try
            {
                // Checked again inside the lock because another caller may have finished building
                // while this one waited.
                if (_db is not null)
                {
                    return;
                }

                // If any step below throws, _db stays null, finally still releases the semaphore,
                // and the next call starts over.
                var db = new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "ClassTracker.db3")); 

                await db.CreateTableAsync<CourseStatus>();
                var statusCount = await db.Table<CourseStatus>().CountAsync();
                // Seeding runs only on an empty table, so restarts add no duplicates; the Ids are
                // given explicitly, so each status has the same Id, 1 to 4, in every fresh
                // database.
                if (statusCount == 0)
                {
                    //Prefill statuses
                    await db.InsertAsync(new CourseStatus { Name = "In Progress", Id = 1 });
                    await db.InsertAsync(new CourseStatus { Name = "Completed", Id = 2 });
                    await db.InsertAsync(new CourseStatus { Name = "Dropped", Id = 3 });
                    await db.InsertAsync(new CourseStatus { Name = "Plan To Take", Id = 4 });
                }
                await db.CreateTableAsync<Term>();
                await db.CreateTableAsync<Course>();
                await db.CreateTableAsync<Assessment>();
                await db.CreateTableAsync<AssessmentType>();
                var typeCount = await db.Table<AssessmentType>().CountAsync();
                // Same rule for assessment types: two rows, Ids 1 and 2, added only when the table
                // is empty.
                if(typeCount == 0)
                {
                    await db.InsertAsync(new AssessmentType { Name = "Objective", Id = 1 });
                    await db.InsertAsync(new AssessmentType { Name = "Performance", Id = 2 });
                }
                await db.CreateTableAsync<Note>();
                await db.CreateTableAsync<Notification>();
                _db = db;
            }
            finally
            {
                _initSemaphore.Release();
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or know when the rebuild ends, and every
        /// exception is logged here rather than thrown.
        /// </summary>
        public async void ClearDatabase()
        {
            try
            {
                if (_db != null)
                {
                    // _db is nulled here because Init skips all work while it is set, so leaving
                    // it would stop the rebuild below.
                    await _db.CloseAsync();
                    _db = null;
                }

                var dbPath = Path.Combine(FileSystem.AppDataDirectory, "ClassTracker.db3");
                if (File.Exists(dbPath))
                {
                    File.Delete(dbPath);
                    Log.Info("Database cleared");
                }

                // Recreates an empty file with the seeded status and type rows.
                await Init();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to clear database", ex);
            }
        }

        /// <summary>
        /// A return of 0 means either no matching row or a logged failure; callers cannot tell
        /// these apart.
        /// </summary>
        public async Task<int> DeleteItemAsync<T>(T item) where T : IEntity, new()
        {
            await Init();

            try
            {
                return await _db.DeleteAsync(item);
            }
            catch (Exception ex)
            {
                Log.Error("Error deleting item", ex);
                return 0;
            }

        }

        public async Task<List<T>> GetItemsAsync<T>() where T : IEntity, new()
        {
            await Init();
            return await _db.Table<T>().ToListAsync();
        }

        public async Task<T> GetItemByIdAsync<T>(int id) where T : IEntity, new()
        {
            await Init();
            // Returns default(T) when no row has that Id.
            return await _db.Table<T>().FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<int> SaveItemAsync<T>(T item) where T : IEntity, new()
        {
            await Init();
            // Id 0 marks an unsaved item, which is inserted; any other Id is updated in place, so
            // an item with a nonzero Id but no stored row is not inserted and the call returns 0.
            if (item.Id != 0)
                return await _db.UpdateAsync(item);
            else
                return await _db.InsertAsync(item);
        }

        public async Task<List<Course>> GetCoursesForTermAsync(int termId)
        {
            await Init();
            return await _db.Table<Course>().Where(c => c.TermId == termId).ToListAsync();
        }

        public async Task<List<Assessment>> GetAssessmentsForCourseAsync(int currentCourseId)
        {
            await Init();
            return await _db.Table<Assessment>().Where(c => c.CourseId == currentCourseId).ToListAsync();
        }

        public async Task<List<Note>> GetNotesForCourseAsync(int currentCourseId)
        {
            await Init();
            return await _db.Table<Note>().Where(c => c.CourseId == currentCourseId).ToListAsync();
        }

        /// <summary>
        /// Parameters bind in order to the ? placeholders in sql; on error the SQL text is logged
        /// and an empty list comes back, which looks the same as a query with no rows.
        /// </summary>
        public async Task<List<T>> ExecuteQueryAsync<T>(string sql, params object[] parameters) where T : new()
        {
            await Init();
            try
            {
                return await _db.QueryAsync<T>(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Error($"Error executing query: {sql}", ex);
                return new List<T>();
            }
        }

        /// <summary>
        /// Returns the number of rows affected, or 0 after a logged failure.
        /// </summary>
        public async Task<int> ExecuteNonQueryAsync(string sql, params object[] parameters)
        {
            await Init();
            try
            {
                return await _db.ExecuteAsync(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Error($"Error executing non-query: {sql}", ex);
                return 0;
            }
        }
    }
}
