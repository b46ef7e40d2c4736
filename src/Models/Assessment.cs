/*
 * Maps an assessment to a SQLite row through sqlite-net attributes and keeps its validation,
 * lookups and reminders beside the data. Validators return null when valid and a message
 * otherwise. Reminders are Notification rows tied back by AssessmentId. Enabling cancels the
 * existing ones, then schedules one at DueDate. Deleting cancels them before the row itself is
 * removed.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    [Table("Assessment")]
    public class Assessment : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Name")]
        public string Name { get; set; } = "New Assessment";

        [Column("DueDate")]
        public DateTime DueDate { get; set; } = DateTime.Now;

        [Column("CourseId")]
        public int CourseId { get; set; }

        [Column("TypeId")]
        public int TypeId { get; set; }

        [Column("EnableNotifications")]
        public bool EnableNotifications { get; set; } = false;

        /// <summary>
        /// Shows the name with the due date in the current culture's short date form, so the time
        /// of day is dropped.
        /// </summary>
        public string DisplayName => $"{Name} ({DueDate.ToShortDateString()})";

        // Validation methods
        public string? ValidateName()
        {
            // Whitespace-only names fail; a name of exactly 100 characters passes and 101 fails.
            if (string.IsNullOrWhiteSpace(Name))
                return "Name cannot be empty.";
            
            if (Name.Length > 100)
                return "Name cannot exceed 100 characters.";
            
            return null;
        }

        public string? ValidateDueDate()
        {
            // Only calendar days are compared, so a due time that passed earlier today still
            // validates.
            if (DueDate.Date < DateTime.Today)
                return "Due date cannot be in the past.";
            
            return null;
        }

        public async Task<AssessmentType> GetAssessmentType()
        {
            var database = new DatabaseService();
            return await database.GetItemByIdAsync<AssessmentType>(TypeId);
        }

        public async Task<Course> GetCourse()
        {
            var database = new DatabaseService();
            return await database.GetItemByIdAsync<Course>(CourseId);
        }

        public async Task<bool> CancelNotificationsAsync()
        {
            try
            {
                Log.Debug($"Cancelling notifications for assessment: {Name} (ID: {Id})");
                
                var database = new DatabaseService();
                var allNotifications = await database.GetItemsAsync<Notification>();
                // Every notification row is loaded and then filtered in memory by AssessmentId.
                var assessmentNotifications = allNotifications.Where(n => n.AssessmentId == Id).ToList();
                
                var cancelledCount = 0;
                foreach (var dbNotification in assessmentNotifications)
                {
                    // Notification.DeleteAsync logs and swallows its own failures, so this counts
                    // attempts and the method still returns true after a failed delete.
                    await dbNotification.DeleteAsync();
                    cancelledCount++;
                }
                
                Log.Debug($"Cancelled {cancelledCount} notifications for assessment {Name}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to cancel notifications for assessment {Name}", ex);
                return false;
            }
        }

        public async Task<bool> EnableNotificationsAsync()
        {
            try
            {
                Log.Debug($"Enabling notifications for assessment: {Name} (ID: {Id})");
                
                // An Id of 0 is the unsaved default, since AutoIncrement keys are set on insert;
                // without a saved key the reminder could not be tied back to this assessment.
                if (Id == 0)
                {
                    Log.Error("Cannot enable notifications for assessment with ID 0", null);
                    return false;
                }
                
                // Clearing old reminders first means repeated enabling, for example after the due
                // date changes, leaves a single reminder instead of stacking copies.
                await CancelNotificationsAsync();
                
                var dueNotification = new Notification
                {
                    Title = "Assessment Due",
                    Body = $"{Name} is due today!",
                    Time = DueDate,
                    AssessmentId = this.Id
                };
                
                // The scheduling result is returned as is, so false means no new reminder while
                // the old ones are already gone.
                var dueScheduled = await NotificationService.ScheduleNotificationAtomic(dueNotification);
                
                Log.Debug($"Assessment notification enabled successfully: {dueScheduled}");
                return dueScheduled;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to enable notifications for assessment {Name}", ex);
                return false;
            }
        }

        public async Task DeleteAsync()
        {
            // Unsaved assessments have no row or reminders to remove.
            if (Id == 0) return;
            
            // Reminders go first so none outlive the assessment they point to.
            await CancelNotificationsAsync();
            
            var database = new DatabaseService();
            await database.DeleteItemAsync(this);
        }
    }
}
