/*
 * Maps a course to a SQLite row and holds its validation, lookups of its term and status, start
 * and end reminders, and cascading delete. Validators return null when valid and a message
 * otherwise; ValidateDates is async because it may load the parent term. Reminders are
 * Notification rows matched by CourseId, so enabling cancels the old ones before scheduling two
 * new ones. Deleting removes the course's reminders, then its assessments and notes, then the
 * course row, each method opening its own DatabaseService.
 */
using SQLite;
using ClassTracker.Interfaces;

namespace ClassTracker.Models
{
    [Table("Course")]
    public class Course : IEntity
    {
        [PrimaryKey, AutoIncrement, Column("Id")]
        public int Id { get; set; }

        [Column("Name")]
        public string Name { get; set; } = "New Course";

        [Column("StartDate")]
        public DateTime StartDate { get; set; } = DateTime.Now;

        [Column("EndDate")]
        public DateTime EndDate { get; set; } = DateTime.Now;

        [Column("InstructorName")]
        public string InstructorName { get; set; } = "";

        [Column("InstructorEmail")]
        public string InstructorEmail { get; set; } = "";

        [Column("InstructorPhone")]
        public string InstructorPhone { get; set; } = "";

        [Column("NotificationsEnabled")]
        public bool NotificationsEnabled { get; set; } = false;
        
        [Column("TermId")]
        public int TermId { get; set; }
        
        [Column("CourseStatusId")]
        public int CourseStatusId { get; set; }

        public string DisplayName => Name;

        // Validation methods
        public string? ValidateName()
        {
            // Blank names fail; exactly 100 characters pass and 101 fail.
            if (string.IsNullOrWhiteSpace(Name))
                return "Name cannot be empty.";
            
            if (Name.Length > 100)
                return "Name cannot exceed 100 characters.";
            
            return null;
        }

        public async Task<string?> ValidateDates()
        {
            // Full date-times are compared and equal values fail, so a course that starts and ends
            // at the same moment is rejected.
            if (EndDate <= StartDate)
                return "End date must be after start date.";
            
            // Validate against term dates if term is set
            if (TermId != 0)
            {
                // Any exception while loading the term is caught below and the range check is
                // skipped, leaving only the start/end order enforced.
                try
                {
                    var term = await this.GetTerm();
                    // Bounds are inclusive: a course starting at the term's exact start and ending
                    // at its exact end passes.
                    if (StartDate < term.StartDate || EndDate > term.EndDate)
                        return "Course dates must be within term dates.";
                }
                catch
                {
                    // If we can't get term, skip this validation
                }
            }
            
            return null;
        }

        public string? ValidateInstructorEmail()
        {
            if (string.IsNullOrWhiteSpace(InstructorEmail)) 
                return null; // Allow empty email
                
            try
            {
                var addr = new System.Net.Mail.MailAddress(InstructorEmail);
                // MailAddress also accepts a display name with the address in angle brackets;
                // requiring the parsed address to equal the whole input rejects that form, and
                // inputs that fail to parse land in the catch.
                if (addr.Address != InstructorEmail)
                    return "Please enter a valid email address.";
                return null;
            }
            catch
            {
                return "Please enter a valid email address.";
            }
        }
        
        public async Task<CourseStatus> GetStatus()
        {
            var database = new DatabaseService();
            return await database.GetItemByIdAsync<CourseStatus>(CourseStatusId);
        }
        
        public async Task<Term> GetTerm()
        {
            var database = new DatabaseService();
            return await database.GetItemByIdAsync<Term>(TermId);
        }

        public async Task<bool> EnableNotificationsAsync()
        {
            try
            {
                Log.Debug($"Enabling notifications for course: {Name} (ID: {Id})");
                
                if (Id == 0)
                {
                    Log.Error("Cannot enable notifications for course with ID 0", null);
                    return false;
                }
                
                // Removing existing reminders first keeps repeated enabling from leaving duplicate
                // start and end reminders.
                await CancelNotificationsAsync();
                
                // Create notifications for both start and end dates
                var startNotification = new Notification
                {
                    Title = "Course Start",
                    Body = $"{Name} is starting!",
                    Time = StartDate,
                    CourseId = this.Id
                };
                
                var endNotification = new Notification
                {
                    Title = "Course End",
                    Body = $"Today is the last day of {Name}!",
                    Time = EndDate,
                    CourseId = this.Id
                };
                
                // Schedule both notifications atomically
                var startScheduled = await NotificationService.ScheduleNotificationAtomic(startNotification);
                // The end reminder is scheduled even if the start one failed, and success needs
                // both, so false can still leave one reminder in place.
                var endScheduled = await NotificationService.ScheduleNotificationAtomic(endNotification);
                
                var success = startScheduled && endScheduled;
                Log.Debug($"Course notifications enabled successfully: {success}");
                return success;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to enable notifications for course {Name}", ex);
                return false;
            }
        }

        public async Task<bool> CancelNotificationsAsync()
        {
            try
            {
                Log.Debug($"Cancelling notifications for course: {Name} (ID: {Id})");
                
                var database = new DatabaseService();
                var allNotifications = await database.GetItemsAsync<Notification>();
                // All notification rows are read and then filtered in memory by CourseId.
                var courseNotifications = allNotifications.Where(n => n.CourseId == Id).ToList();
                
                var cancelledCount = 0;
                foreach (var dbNotification in courseNotifications)
                {
                    // Notification.DeleteAsync handles its own errors, so this loop does not stop
                    // on a failed delete and the method still returns true.
                    await dbNotification.DeleteAsync();
                    cancelledCount++;
                }
                
                Log.Debug($"Cancelled {cancelledCount} notifications for course {Name}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to cancel notifications for course {Name}", ex);
                return false;
            }
        }

        public async Task DeleteAsync()
        {
            if (Id == 0) return; // Not saved yet
            
            // Cancel notifications first
            await this.CancelNotificationsAsync();
            
            var db = new DatabaseService();
            
            // Cascade delete - remove all assessments for this course
            var allAssessments = await db.GetItemsAsync<Assessment>();
            // Both child lists are gathered before anything is deleted, so the loops below work on
            // fixed snapshots.
            var courseAssessments = allAssessments.Where(a => a.CourseId == Id).ToList();
            
            // Cascade delete - remove all notes for this course
            var allNotes = await db.GetItemsAsync<Note>();
            var courseNotes = allNotes.Where(n => n.CourseId == Id).ToList();
            
            // Delete in order: assessments, notes, then course
            foreach (var assessment in courseAssessments)
            {
                // Assessment.DeleteAsync cancels that assessment's own reminders before removing
                // its row, so the cascade clears those reminders too.
                await assessment.DeleteAsync();
            }
            
            foreach (var note in courseNotes)
            {
                await note.DeleteAsync();
            }
            
            // The course row goes last; if a child delete throws first, the course stays with some
            // children already removed.
            await db.DeleteItemAsync(this);
        }
    }
}
