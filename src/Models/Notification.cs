/*
 * Maps a scheduled reminder to a SQLite row that points at its owner through CourseId, TermId or
 * AssessmentId, and owners find their reminders by filtering on these columns. Deleting asks
 * NotificationService to drop the reminder by Id, waits a fixed 100 ms, then deletes the row.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    [Table("Notification")]
    public class Notification : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Title")]
        public string Title { get; set; } = "New Notification";

        [Column("Body")]
        public string Body { get; set; } = "No body provided.";

        [Column("CourseId")]
        public int CourseId { get; set; }

        [Column("TermId")]
        public int TermId { get; set; }

        [Column("AssessmentId")]
        public int AssessmentId { get; set; }

        [Column("Time")]
        public DateTime Time { get; set; }
        
        public async Task DeleteAsync()
        {
            if (Id == 0) return;
            
            try
            {
                var database = new DatabaseService();
                NotificationService.Delete(Id);
                await Task.Delay(100);
                await database.DeleteItemAsync(this);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers cannot tell a failed delete from
                // a successful one.
                Log.Error($"Failed to delete notification {Id}", ex);
            }
        }
    }
}
