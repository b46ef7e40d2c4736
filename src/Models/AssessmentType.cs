/*
 * Stores a named assessment category as a SQLite row that assessments reference by TypeId.
 * Deleting skips unsaved rows and leaves referencing assessments unchanged.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    [Table("AssessmentType")]
    public class AssessmentType : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Name")]
        public string Name { get; set; } = "New Assessment Type";

        public string DisplayName => Name;

        public async Task DeleteAsync()
        {
            if (Id == 0) return;
            var database = new DatabaseService();
            await database.DeleteItemAsync(this);
        }
    }
}
