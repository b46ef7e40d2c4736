// Stand-in for the phone's local notification centre (the Plugin.LocalNotification package,
// which NuGet does not serve). It keeps scheduled requests in memory and prints what it delivers.
namespace Plugin.LocalNotification
{
    public class NotificationRequestSchedule
    {
        /// <summary>When the notification is due; none means at once.</summary>
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public NotificationRequestSchedule Schedule { get; set; } = new();
    }

    public class LocalNotificationCenter
    {
        public static LocalNotificationCenter Current { get; } = new();

        readonly Dictionary<int, NotificationRequest> _pending = new();

        public Task<bool> AreNotificationsEnabled() => Task.FromResult(true);

        public Task<bool> RequestNotificationPermission() => Task.FromResult(true);

        /// <summary>
        /// A request due later is kept pending under its id, replacing one with the same id;
        /// any other is delivered now.
        /// </summary>
        public Task<bool> Show(NotificationRequest request)
        {
            if (request.Schedule?.NotifyTime > DateTime.Now)
            {
                lock (_pending)
                    _pending[request.NotificationId] = request;
            }
            else
            {
                Console.WriteLine($"Notification: {request.Title}: {request.Description}");
            }
            return Task.FromResult(true);
        }

        public Task<IList<NotificationRequest>> GetPendingNotificationList()
        {
            lock (_pending)
                return Task.FromResult<IList<NotificationRequest>>(_pending.Values.ToList());
        }

        public void Cancel(params int[] notificationIds)
        {
            lock (_pending)
                foreach (var id in notificationIds)
                    _pending.Remove(id);
        }

        public void CancelAll()
        {
            lock (_pending)
                _pending.Clear();
        }
    }

    public static class LocalNotificationExtensions
    {
        /// <summary>The centre above is ready without setup, so nothing is registered.</summary>
        public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
    }
}
