/*
 * Keeps each reminder in two stores at once: a database row and a pending entry in the local
 * notification plugin, both keyed by the row id. Scheduling saves the row first, hands its id to
 * the plugin, and deletes the row again if the plugin refuses or an exception follows the save.
 * Reading the list reconciles the two stores: it shows again any future row that has no pending
 * entry and cancels any pending entry that has no row. It then rereads both stores to tag each row
 * Active or Inactive. Permission handling, a test notification and a settings shortcut run before
 * the first public scheduling call goes through.
 */
using ClassTracker.Models;
using Plugin.LocalNotification;


namespace ClassTracker;

/// <summary>
/// Every member is static and the class holds no fields. Each method that touches the database
/// creates its own DatabaseService, so the only state shared between calls is what the two stores
/// hold.
/// </summary>
public class NotificationService
{
    /// <summary>
    /// Returns true at once when the plugin already reports notifications enabled. The settings
    /// screen and the test notification therefore appear only on the call that newly obtains
    /// permission. After a grant it returns true whatever the test notification does, because that
    /// result is discarded.
    /// </summary>
    public static async Task<bool> EnableNotifications()
    {
        if (await LocalNotificationCenter.Current.AreNotificationsEnabled())
        {
            Log.Debug("Notifications already enabled");
            return true;
        }

        Log.Debug("Notifications not enabled, requesting permission");

        if (!await LocalNotificationCenter.Current.RequestNotificationPermission())
        {
            Log.Debug("User denied permission, aborting");
            return false;
        }

        // An exception from opening the settings screen reaches the caller. SendTestNotification
        // catches its own errors, and its false result is ignored here. It calls back into this
        // method, which then ends at the first check if the plugin already reports notifications
        // enabled.
        await CheckBatteryOptimization();
        await SendTestNotification();
        return true;
    }

    /// <summary>
    /// This public path can prompt for permission through EnableNotifications, unlike
    /// ScheduleNotificationInternal. It returns false for a past or current time, a denied
    /// permission, a refused plugin request or any exception. It returns true only when the plugin
    /// accepted the request.
    /// </summary>
    public static async Task<bool> ScheduleNotification(Notification notification)
    {
        // Stays 0 until the save hands back an id, so the catch block can tell whether a row
        // exists that needs removing.
        int databaseNotificationId = 0;
        bool localNotificationScheduled = false;
        
        try
        {
            Log.Debug($"[SCHEDULE_START] Starting notification scheduling for '{notification.Title}' (Time: {notification.Time}, TermId: {notification.TermId})");

            // Validate notification time
            if (notification.Time <= DateTime.Now)
            {
                Log.Debug($"[SCHEDULE_SKIP] Notification time {notification.Time} is not in the future, skipping scheduling for '{notification.Title}'");
                return false;
            }
            Log.Debug($"[SCHEDULE_VALIDATION] Notification time validation passed for '{notification.Title}'");

            // Ensure notifications are enabled
            if (!await EnableNotifications())
            {
                Log.Debug($"[SCHEDULE_SKIP] Notifications are not enabled, cannot schedule notification '{notification.Title}'");
                return false;
            }
            Log.Debug($"[SCHEDULE_PERMISSIONS] Notification permissions confirmed for '{notification.Title}'");

            // Save to database first and get the actual ID assigned by the database
            var databaseService = new DatabaseService();
            // The row is saved before scheduling because the database-assigned id becomes the
            // notification id, so both stores share one key.
            // SaveItemAsync returns the rows changed; the insert puts the assigned id in Id.
            await databaseService.SaveItemAsync(notification);
            databaseNotificationId = notification.Id;
            Log.Debug($"[DATABASE_SAVE] Successfully saved notification '{notification.Title}' to database with ID {databaseNotificationId}");

            // Create LocalNotificationCenter request using the database ID
            var request = new NotificationRequest
            {
                NotificationId = databaseNotificationId,  // Use the ID from the database
                Title = notification.Title,
                Description = notification.Body,
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = notification.Time
                }
            };

            // Schedule in LocalNotificationCenter
            localNotificationScheduled = await LocalNotificationCenter.Current.Show(request);

            // If the plugin refuses, the row just saved would otherwise stay in the database with
            // no pending entry. A later reconciliation would then show it anyway.
            if (localNotificationScheduled)
            {
                Log.Debug($"[LOCAL_SCHEDULE_SUCCESS] Successfully scheduled notification '{notification.Title}' with ID {databaseNotificationId} in LocalNotificationCenter");
                return true;
            }
            else
            {
                Log.Debug($"[LOCAL_SCHEDULE_FAILED] Failed to schedule notification '{notification.Title}' in LocalNotificationCenter, cleaning up database record");
                
                // If local scheduling failed, clean up the database record
                await CleanupNotificationAfterFailure(databaseNotificationId);
                return false;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"[SCHEDULE_ERROR] Failed to schedule notification '{notification.Title}' (DB ID: {databaseNotificationId}, Local Scheduled: {localNotificationScheduled})", ex);
            
            // General failure cleanup
            if (databaseNotificationId > 0)
            {
                // Runs only when the save produced an id. An exception before the save leaves the
                // id at 0, with nothing in the database to remove.
                try
                {
                    await CleanupNotificationAfterFailure(databaseNotificationId);
                    Log.Debug($"[SCHEDULE_CLEANUP] Successfully cleaned up database record {databaseNotificationId} after failure");
                }
                catch (Exception cleanupEx)
                {
                    Log.Error($"[SCHEDULE_CLEANUP_FAILED] Failed to clean up database record {databaseNotificationId} after scheduling failure", cleanupEx);
                }
            }
            
            return false;
        }
    }
    
    // Helper method to clean up notifications after scheduling failure
    private static async Task CleanupNotificationAfterFailure(int notificationId)
    {
        // Passes DeleteItemAsync a stub Notification that has only its Id set. Failures are logged
        // here and not rethrown, so callers carry on whether or not the row was removed.
        try
        {
            var databaseService = new DatabaseService();
            var notification = new Notification { Id = notificationId };
            await databaseService.DeleteItemAsync(notification);
            Log.Debug($"[CLEANUP_SUCCESS] Removed notification {notificationId} from database after scheduling failure");
        }
        catch (Exception ex)
        {
            Log.Error($"[CLEANUP_ERROR] Failed to cleanup notification {notificationId} from database", ex);
        }
    }
    
    // Atomic scheduling method with built-in retry logic and validation
    public static async Task<bool> ScheduleNotificationAtomic(Notification notification)
    {
        // Makes up to three attempts, with a one-second pause between attempts and none after the
        // last. For example, a reminder whose time has already passed fails all three attempts the
        // same way and returns false after about two seconds of waiting.
        const int maxRetries = 3;
        int retryCount = 0;
        
        while (retryCount < maxRetries)
        {
            try
            {
                Log.Debug($"[ATOMIC_SCHEDULE] Attempt {retryCount + 1}/{maxRetries} for notification '{notification.Title}'");
                
                // The same Notification object is passed on every attempt. Each attempt runs the
                // whole check, save and show sequence again.
                if (await ScheduleNotificationInternal(notification))
                {
                    Log.Debug($"[ATOMIC_SCHEDULE_SUCCESS] Successfully scheduled notification '{notification.Title}' on attempt {retryCount + 1}");
                    return true;
                }
                
                retryCount++;
                if (retryCount < maxRetries)
                {
                    Log.Debug($"[ATOMIC_SCHEDULE_RETRY] Scheduling failed, retrying in 1 second...");
                    await Task.Delay(1000); // Wait before retry
                }
            }
            catch (Exception ex)
            {
                Log.Error($"[ATOMIC_SCHEDULE_ERROR] Attempt {retryCount + 1} failed for notification '{notification.Title}'", ex);
                // An exception counts as a failed attempt, just like a false result. The counter
                // rises on both paths, so the loop ends after the third attempt at the latest.
                retryCount++;
                
                if (retryCount < maxRetries)
                {
                    await Task.Delay(1000); // Wait before retry
                }
            }
        }
        
        Log.Error($"[ATOMIC_SCHEDULE_FAILED] All {maxRetries} attempts failed for notification '{notification.Title}'", null);
        return false;
    }
    
    // Internal scheduling method for atomic operations
    private static async Task<bool> ScheduleNotificationInternal(Notification notification)
    {
        // Uses the same 0-until-saved marker as ScheduleNotification. Here the catch calls cleanup
        // without a try of its own, because CleanupNotificationAfterFailure already logs and
        // swallows its errors.
        int databaseNotificationId = 0;
        
        try
        {
            // Validate notification time
            if (notification.Time <= DateTime.Now)
            {
                Log.Debug($"[INTERNAL_SKIP] Notification time {notification.Time} is not in the future for '{notification.Title}'");
                return false;
            }
            
            // Check notification permissions (but don't recursively call EnableNotifications as it might prompt user)
            if (!await LocalNotificationCenter.Current.AreNotificationsEnabled())
            {
                Log.Debug($"[INTERNAL_SKIP] Notifications are not enabled for '{notification.Title}'");
                return false;
            }
            
            // Save to database first
            var databaseService = new DatabaseService();
            // The row is saved before the plugin request for the same reason as in
            // ScheduleNotification: the plugin needs the id the save assigns.
            await databaseService.SaveItemAsync(notification);
            databaseNotificationId = notification.Id;
            Log.Debug($"[INTERNAL_DB_SAVE] Saved notification '{notification.Title}' with ID {databaseNotificationId}");

            // Create and schedule local notification
            var request = new NotificationRequest
            {
                NotificationId = databaseNotificationId,
                Title = notification.Title,
                Description = notification.Body,
                Schedule = new NotificationRequestSchedule
                {
                    NotifyTime = notification.Time
                }
            };

            var localScheduled = await LocalNotificationCenter.Current.Show(request);
            
            if (localScheduled)
            {
                Log.Debug($"[INTERNAL_LOCAL_SUCCESS] Successfully scheduled '{notification.Title}' in LocalNotificationCenter");
                return true;
            }
            else
            {
                Log.Debug($"[INTERNAL_LOCAL_FAILED] LocalNotificationCenter failed for '{notification.Title}', cleaning up");
                // Removing the row keeps a failed attempt from leaving behind a database entry
                // that reconciliation would later show without this retry loop.
                await CleanupNotificationAfterFailure(databaseNotificationId);
                return false;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"[INTERNAL_ERROR] Failed to schedule '{notification.Title}' (DB ID: {databaseNotificationId})", ex);
            
            if (databaseNotificationId > 0)
            {
                await CleanupNotificationAfterFailure(databaseNotificationId);
            }
            
            return false;
        }
    }

    /// <summary>
    /// Shows an immediate notification with id 0 and no schedule. It goes through
    /// EnableNotifications first, which may prompt for permission. Any exception yields false.
    /// </summary>
    public static async Task<bool> SendTestNotification()
    {
        try
        {
            Log.Debug("Sending test notification");

            if (!await EnableNotifications())
            {
                Log.Warning("Notifications are not enabled, cannot send test notification");
                return false;
            }

            // Id 0 is the value that both scheduling methods treat as no row saved, so their
            // cleanup never targets this id.
            var notification = new NotificationRequest
            {
                NotificationId = 0,
                Title = "Notification Test",
                Description = "If you see this, notifications are working!",
            };

            if (await LocalNotificationCenter.Current.Show(notification))
            {
                Log.Debug("Test notification sent successfully");
                return true;
            }

            Log.Debug("Failed to send test notification");
            return false;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to send test notification", ex);
            return false;
        }
    }

    /// <summary>
    /// On Android it opens this app's system settings page on the main thread, since that launches
    /// UI; on other platforms it only logs. It reads no battery state, so the user is sent to
    /// settings every time EnableNotifications obtains a new grant.
    /// </summary>
    public static async Task CheckBatteryOptimization()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            Log.Debug("Android device detected, checking battery optimization");

            // The app's own settings screen holds its battery setting; Launcher throws for a
            // "package:" address, which no app opens, and that failed the reminder being scheduled.
            await MainThread.InvokeOnMainThreadAsync(AppInfo.Current.ShowSettingsUI);
        }
        else
        {
            Log.Debug("Not an Android device, skipping battery optimization check");
        }
    }

    /// <summary>
    /// Cancels pending plugin entries whose scheduled time is earlier than the current local time,
    /// and returns early without permission. Database rows are left untouched, so
    /// GetScheduledNotifications still lists those reminders, marked Inactive, and reconciliation
    /// does not show them again because their time has passed.
    /// </summary>
    public static async Task ManageScheduledNotifications()
    {
        if (!await LocalNotificationCenter.Current.AreNotificationsEnabled())
            return;

        Log.Debug("Checking for expired notifications");

        var notifications = await LocalNotificationCenter.Current.GetPendingNotificationList();

        foreach (var notification in notifications)
        {
            if (notification.Schedule.NotifyTime < DateTime.Now)
            {
                LocalNotificationCenter.Current.Cancel(notification.NotificationId);
            }
        }
    }

    /// <summary>
    /// Cancels the pending entry and deletes the row with the same id. Because the method is async
    /// void, callers cannot await it and continue before the delete finishes. Errors are only
    /// logged.
    /// </summary>
    public static async void Delete(int notificationId)
    {
        try
        {
            Log.Debug($"Deleting notification {notificationId}");

            // Cancel the notification
            LocalNotificationCenter.Current.Cancel(notificationId);

            // Remove from database
            var databaseService = new DatabaseService();
            // Only Id is set on this stub, as in CleanupNotificationAfterFailure.
            var notification = new Notification { Id = notificationId };
            await databaseService.DeleteItemAsync(notification);
        }
        catch (Exception ex)
        {
            Log.Error("Failed to delete notification", ex);
        }
    }

    /// <summary>
    /// Returns entries built from database rows, not the plugin's own requests, sorted by time,
    /// with a status appended to each Description. Any failure yields an empty list.
    /// </summary>
    public static async Task<List<NotificationRequest>> GetScheduledNotifications()
    {
        try
        {
            Log.Debug("[GET_SCHEDULED] Starting notification retrieval with reconciliation");
            
            // Get data from both sources
            var databaseNotifications = await GetDatabaseNotifications();
            // Each reader swallows its errors and returns an empty list. To the reconciliation
            // below, a failed read therefore looks the same as an empty store.
            var localNotifications = await GetLocalNotifications();
            
            // Perform reconciliation to ensure consistency
            await ReconcileNotifications(databaseNotifications, localNotifications);
            
            // Create merged list with status indicators
            var mergedNotifications = await GetMergedNotificationsWithStatus();
            
            Log.Debug($"[GET_SCHEDULED_COMPLETE] Returning {mergedNotifications.Count} notifications after reconciliation");
            return mergedNotifications;
        }
        catch (Exception ex)
        {
            Log.Error("[GET_SCHEDULED_ERROR] Failed to get scheduled notifications", ex);
            return new List<NotificationRequest>();
        }
    }
    
    // Helper method to get notifications from database
    private static async Task<List<Notification>> GetDatabaseNotifications()
    {
        // Returns every Notification row, or an empty list if the read throws.
        try
        {
            var db = new DatabaseService();
            var databaseNotifications = await db.GetItemsAsync<Notification>();
            Log.Debug($"[DATABASE_GET] Found {databaseNotifications.Count} notifications in database");
            return databaseNotifications;
        }
        catch (Exception ex)
        {
            Log.Error("[DATABASE_GET_ERROR] Failed to get notifications from database", ex);
            return new List<Notification>();
        }
    }
    
    // Helper method to get notifications from LocalNotificationCenter
    private static async Task<List<NotificationRequest>> GetLocalNotifications()
    {
        try
        {
            // When notifications are disabled, no pending list is read and the result is empty.
            // Every database row then looks unscheduled to the reconciliation, and each future row
            // is sent to Show.
            if (!await LocalNotificationCenter.Current.AreNotificationsEnabled())
            {
                Log.Debug("[LOCAL_GET] Notifications not enabled, returning empty list");
                return new List<NotificationRequest>();
            }
            
            var pendingNotifications = await LocalNotificationCenter.Current.GetPendingNotificationList();
            Log.Debug($"[LOCAL_GET] Found {pendingNotifications.Count} notifications in LocalNotificationCenter");
            return pendingNotifications.ToList();
        }
        catch (Exception ex)
        {
            Log.Error("[LOCAL_GET_ERROR] Failed to get notifications from LocalNotificationCenter", ex);
            return new List<NotificationRequest>();
        }
    }
    
    // Reconciliation logic to ensure database and local notifications are synchronized
    private static async Task ReconcileNotifications(List<Notification> databaseNotifications, List<NotificationRequest> localNotifications)
    {
        // Works on the two snapshots passed in and matches them through hash sets of ids. Example:
        // rows 3 and 7, where 7 is in the past, and pending ids 3 and 9. Row 3 is left as it is.
        // Row 7 is counted but not shown again. Pending entry 9 is cancelled.
        try
        {
            Log.Debug("[RECONCILE_START] Starting notification reconciliation");
            
            var localNotificationIds = localNotifications.Select(n => n.NotificationId).ToHashSet();
            var databaseNotificationIds = databaseNotifications.Select(n => n.Id).ToHashSet();
            
            int orphanedDatabaseCount = 0;
            int missingLocalCount = 0;
            int resyncedCount = 0;
            
            // Check database notifications that don't exist locally
            foreach (var dbNotification in databaseNotifications)
            {
                if (!localNotificationIds.Contains(dbNotification.Id))
                {
                    orphanedDatabaseCount++;
                    
                    // Re-sync by scheduling the notification
                    if (dbNotification.Time > DateTime.Now)
                    {
                        // The row id is reused as the notification id, so the next reconciliation
                        // finds this pair matched.
                        Log.Debug($"[RECONCILE_RESYNC] Rescheduling orphaned notification '{dbNotification.Title}' (ID: {dbNotification.Id})");
                        try
                        {
                            var request = new NotificationRequest
                            {
                                NotificationId = dbNotification.Id,
                                Title = dbNotification.Title,
                                Description = dbNotification.Body,
                                Schedule = new NotificationRequestSchedule
                                {
                                    NotifyTime = dbNotification.Time
                                }
                            };
                            
                            if (await LocalNotificationCenter.Current.Show(request))
                            {
                                resyncedCount++;
                                Log.Debug($"[RECONCILE_RESYNC_SUCCESS] Successfully rescheduled notification '{dbNotification.Title}' (ID: {dbNotification.Id})");
                            }
                            else
                            {
                                Log.Debug($"[RECONCILE_RESYNC_FAILED] Failed to reschedule notification '{dbNotification.Title}' (ID: {dbNotification.Id})");
                            }
                        }
                        catch (Exception resyncEx)
                        {
                            // A failure for one row is logged and the loop moves on to the next
                            // row.
                            Log.Error($"[RECONCILE_RESYNC_ERROR] Error rescheduling notification '{dbNotification.Title}' (ID: {dbNotification.Id})", resyncEx);
                        }
                    }
                    else
                    {
                        Log.Debug($"[RECONCILE_SKIP] Skipping past-due orphaned notification '{dbNotification.Title}' (ID: {dbNotification.Id}, Time: {dbNotification.Time})");
                    }
                }
            }
            
            // Check local notifications that don't exist in database
            foreach (var localNotification in localNotifications)
            {
                if (!databaseNotificationIds.Contains(localNotification.NotificationId))
                {
                    // The counters count entries found without a match, not confirmed
                    // cancellations or reschedules. They only feed the summary log.
                    missingLocalCount++;
                    Log.Debug($"[RECONCILE_ORPHAN_LOCAL] Found LocalNotificationCenter notification without database entry: '{localNotification.Title}' (ID: {localNotification.NotificationId})");
                    
                    // Cancel orphaned local notification
                    LocalNotificationCenter.Current.Cancel(localNotification.NotificationId);
                    Log.Debug($"[RECONCILE_CLEANUP_LOCAL] Cleaned up orphaned LocalNotificationCenter notification (ID: {localNotification.NotificationId})");
                }
            }
            
            Log.Debug($"[RECONCILE_COMPLETE] Reconciliation complete - Orphaned DB: {orphanedDatabaseCount}, Missing DB: {missingLocalCount}, Resynced: {resyncedCount}");
        }
        catch (Exception ex)
        {
            Log.Error("[RECONCILE_ERROR] Failed to reconcile notifications", ex);
        }
    }
    
    // Create merged list with persistence status indicators
    private static async Task<List<NotificationRequest>> GetMergedNotificationsWithStatus()
    {
        try
        {
            Log.Debug("[MERGE_START] Creating merged notification list with status indicators");
            
            // Both stores are read again instead of reusing the earlier snapshots, so reminders
            // shown or cancelled during reconciliation appear with their new status.
            var databaseNotifications = await GetDatabaseNotifications();
            var localNotifications = await GetLocalNotifications();
            var localNotificationIds = localNotifications.Select(n => n.NotificationId).ToHashSet();
            
            var mergedNotifications = new List<NotificationRequest>();
            
            // Process database notifications with status indicators
            foreach (var dbNotification in databaseNotifications)
            {
                // Example: a row with id 5 and body "Exam" whose id is pending becomes Description
                // "Exam | Status: Active"; without a pending entry it reads Inactive. Pending
                // entries that have no row are not listed.
                var isActive = localNotificationIds.Contains(dbNotification.Id);
                var statusIndicator = isActive ? "Active" : "Inactive";
                
                var notificationRequest = new NotificationRequest
                {
                    NotificationId = dbNotification.Id,
                    Title = dbNotification.Title,
                    Description = $"{dbNotification.Body} | Status: {statusIndicator}",
                    Schedule = new NotificationRequestSchedule
                    {
                        NotifyTime = dbNotification.Time
                    }
                };
                
                mergedNotifications.Add(notificationRequest);
                Log.Debug($"[MERGE_ADD] Added '{dbNotification.Title}' (ID: {dbNotification.Id}) with status {statusIndicator}");
            }
            
            Log.Debug($"[MERGE_COMPLETE] Created merged list with {mergedNotifications.Count} notifications");
            // Ordering by NotifyTime, which is copied from each row's Time, puts the earliest
            // reminder first.
            return mergedNotifications.OrderBy(n => n.Schedule.NotifyTime).ToList();
        }
        catch (Exception ex)
        {
            Log.Error("[MERGE_ERROR] Failed to create merged notification list", ex);
            return new List<NotificationRequest>();
        }
    }
    
    // Cancel all method that handles both data sources
    public static async Task<int> CancelAllNotifications()
    {
        // Returns how many pending plugin entries existed before cancelling, not how many rows
        // were deleted. A result of 0 can also mean the error path was taken.
        try
        {
            if (!await LocalNotificationCenter.Current.AreNotificationsEnabled())
            {
                // The stored rows go too, so reconciliation cannot bring the cancelled reminders
                // back once permission is on again.
                Log.Debug("[CANCEL_ALL] Notifications not enabled, removing the stored reminders");
            }

            // Both lists are read before anything is removed, so the counts and the rows to delete
            // reflect the state at the start.
            var pendingNotifications = await LocalNotificationCenter.Current.GetPendingNotificationList();
            var allDatabaseNotifications = await GetDatabaseNotifications();
            
            int cancelledCount = 0;
            int cleanedDatabaseCount = 0;

            Log.Debug($"[CANCEL_ALL] Starting with {pendingNotifications.Count} Local notifications, {allDatabaseNotifications.Count} DB notifications");

            // First cancel all LocalNotificationCenter notifications
            if (pendingNotifications.Count > 0)
            {
                // CancelAll clears every pending entry in one call, including entries that have no
                // row. It is skipped when nothing is pending.
                LocalNotificationCenter.Current.CancelAll();
                cancelledCount = pendingNotifications.Count;
                Log.Debug($"[CANCEL_ALL] Called CancelAll() for {cancelledCount} notifications");
                
                // Wait for cancellation to process
                await Task.Delay(200);
            }

            // Clean up all database notifications
            var db = new DatabaseService();
            // Rows are deleted one at a time, each in its own try. A failed delete leaves that row
            // in place while the loop continues, and the next reconciliation would show that row
            // again if its time is still ahead.
            foreach (var dbNotification in allDatabaseNotifications)
            {
                try
                {
                    await db.DeleteItemAsync(dbNotification);
                    cleanedDatabaseCount++;
                    Log.Debug($"[CANCEL_ALL] Deleted database notification {dbNotification.Id}");
                }
                catch (Exception dbEx)
                {
                    Log.Error($"[CANCEL_ALL] Failed to delete notification {dbNotification.Id} from database", dbEx);
                }
            }
            
            Log.Debug($"[CANCEL_ALL] Complete - Cancelled: {cancelledCount}, Cleaned DB: {cleanedDatabaseCount}");
            return cancelledCount;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to cancel all notifications", ex);
            return 0;
        }
    }
}
