/*
 * Keeps a term row together with the reminder rows and course rows tied to it by TermId.
 * ValidateName and ValidateDates return a message or null, and callers check them before saving.
 * EnableNotificationsAsync first clears the term's reminders through CancelNotificationsAsync and
 * then schedules one reminder at the start and one at the end, so it needs a saved Id. DeleteAsync
 * removes the reminders, then each course, then the term row itself.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    /// <summary>
    /// A term owns courses and reminders through their TermId.
    /// </summary>
    [Table("Term")]
    public class Term : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Name")]
        public string Name { get; set; } = "New Term";

        [Column("StartDate")]
        public DateTime StartDate { get; set; } = DateTime.Now;

        [Column("EndDate")]
        public DateTime EndDate { get; set; } = DateTime.Now;

        [Column("EnableNotifications")]
        public bool EnableNotifications { get; set; } = false;

        public string DisplayName => Name;

        // Validation methods
        public string? ValidateName()
        {
            if (string.IsNullOrWhiteSpace(Name))
                return "Name cannot be empty.";
            
            // The limit is inclusive: a 100-character name passes and a 101-character name is
            // refused.
            if (Name.Length > 100)
                return "Name cannot exceed 100 characters.";
            
            return null;
        }

        public Task<string?> ValidateDates()
        {
            // Equal dates fail too, so a term that starts and ends at the same moment is refused.
            // The result is wrapped in a Task although nothing is awaited.
            if (EndDate <= StartDate)
                return Task.FromResult<string?>("End date must be after start date.");
            
            return Task.FromResult<string?>(null);
        }

        public async Task<bool> EnableNotificationsAsync()
        {
            try
            {
                Log.Debug($"Enabling notifications for term: {Name} (ID: {Id})");
                
                // Reminder rows find their term by TermId, so an unsaved term with Id 0 has
                // nothing to attach them to.
                if (Id == 0)
                {
                    Log.Error("Cannot enable notifications for term with ID 0", null);
                    return false;
                }
                
                // Clearing first means that saving again replaces the old reminders instead of
                // adding a second pair. Moved dates therefore leave no reminder at the old time.
                await CancelNotificationsAsync();
                
                var startNotification = new Notification
                {
                    Title = "Term Start",
                    Body = $"{Name} is starting!",
                    Time = StartDate,
                    TermId = this.Id
                };
                
                var endNotification = new Notification
                {
                    Title = "Term End",
                    Body = $"Today is the last day of {Name}!",
                    Time = EndDate,
                    TermId = this.Id
                };
                
                // Both calls are awaited before the results are combined, so the end reminder is
                // still tried when the start one returns false.
                var startScheduled = await NotificationService.ScheduleNotificationAtomic(startNotification);
                var endScheduled = await NotificationService.ScheduleNotificationAtomic(endNotification);
                
                // This is true only if both were scheduled; an exception from either call goes to
                // the catch and yields false.
                var success = startScheduled && endScheduled;
                Log.Debug($"Term notifications enabled successfully: {success}");
                return success;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to enable notifications for term {Name}", ex);
                return false;
            }
        }

        public async Task<bool> CancelNotificationsAsync()
        {
            try
            {
                Log.Debug($"Cancelling notifications for term: {Name} (ID: {Id})");
                
                var database = new DatabaseService();
                // Loads every reminder row and filters them by TermId in memory.
                var allNotifications = await database.GetItemsAsync<Notification>();
                var termNotifications = allNotifications.Where(n => n.TermId == Id).ToList();
                
                foreach (var dbNotification in termNotifications)
                {
                    // Each row is removed through its own DeleteAsync, one at a time.
                    await dbNotification.DeleteAsync();
                }
                
                Log.Debug($"Cancelled {termNotifications.Count} notifications for term {Name}");
                // Returns true even when no reminder matched.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to cancel notifications for term {Name}", ex);
                return false;
            }
        }

        public async Task DeleteAsync()
        {
            if (Id == 0) return; // Not saved yet
            
            // The order is reminders, then courses, then the term row. An exception partway
            // through leaves the term row and anything not yet reached.
            await this.CancelNotificationsAsync();
            
            var db = new DatabaseService();
            
            // Each course goes through Course.DeleteAsync, so its assessments, notes and
            // reminders go too.
            foreach (var course in await db.GetCoursesForTermAsync(Id))
            {
                await course.DeleteAsync();
            }
            
            await db.DeleteItemAsync(this);
        }
    }
}
