/*
 * Maps a course note to a SQLite row linked by CourseId, with validators that return null when
 * valid and a message otherwise, a lookup of the owning course, and a delete that skips unsaved
 * notes.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    [Table("Note")]
    public class Note : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Name")]
        public string Name { get; set; } = "New Note";

        [Column("Body")]
        public string Body { get; set; } = "";

        [Column("CourseId")]
        public int CourseId { get; set; }

        /// <summary>
        /// Falls back to an empty string if Name has been set to null.
        /// </summary>
        public string DisplayName => Name ?? "";

        // Validation methods
        public string? ValidateName()
        {
            if (string.IsNullOrWhiteSpace(Name))
                return "Name cannot be empty.";
            
            if (Name.Length > 100)
                return "Name cannot exceed 100 characters.";
            
            return null;
        }

        public string? ValidateBody()
        {
            // Body can be empty, but if provided must be reasonable length
            if (!string.IsNullOrEmpty(Body) && Body.Length > 2000)
                return "Note body cannot exceed 2000 characters.";
            
            return null;
        }

        public async Task<Course> GetCourse()
        {
            var database = new DatabaseService();
            return await database.GetItemByIdAsync<Course>(CourseId);
        }

        public async Task DeleteAsync()
        {
            if (Id == 0) return;
            
            var database = new DatabaseService();
            await database.DeleteItemAsync(this);
        }
    }
}
