/*
 * Android entry activity for the MAUI app: launched single-top with the splash theme, and it
 * handles the listed configuration changes itself without being recreated.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace ClassTracker
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
    }
}
