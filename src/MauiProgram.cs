/*
 * Builds the MAUI app: it registers App, the local notification plugin and the two OpenSans fonts,
 * runs the scheduled notification handling, logs the active level and returns the built app.
 */
using Plugin.LocalNotification;

namespace ClassTracker
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                .UseLocalNotification()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            NotificationService.ManageScheduledNotifications();

            #region Logging
            //Logging is usefull for debugging, and users too in case of an issue
            Log.Info($"Log Level: {Log.LogLevel}");
            #endregion
            return builder.Build();
        }
    }
}
