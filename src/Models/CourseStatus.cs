/*
 * Stores a named course status as a SQLite row that courses reference by CourseStatusId. Deleting
 * skips unsaved rows and leaves referencing courses unchanged.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    [Table("CourseStatus")]
    public class CourseStatus : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Name")]
        public string Name { get; set; } = "New Status";

        public string DisplayName => Name;

        public async Task DeleteAsync()
        {
            if (Id == 0) return;
            var database = new DatabaseService();
            await database.DeleteItemAsync(this);
        }
    }
}
