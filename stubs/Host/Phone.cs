// Stand-in for the phone that hosts the app: what Android provides on a device (an app-data
// folder, the share sheet, the UI thread and its dispatcher) and the start that Android makes.
using System.Collections.Concurrent;
using System.Reflection;
using ClassTracker;

namespace Host;

public static class Phone
{
    /// <summary>
    /// Installs the stand-ins below, once, before anything logs or opens the database.
    /// </summary>
    public static void Install(string appDataDirectory)
    {
        Directory.CreateDirectory(appDataDirectory);
        SetCurrent(typeof(FileSystem), "SetCurrent", new AppDataFolder(appDataDirectory));
        SetCurrent(typeof(Share), "SetDefault", new ShareSheet());
        DispatcherProvider.SetCurrent(new ImmediateDispatcher());
    }

    static void SetCurrent(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementation]);

    static readonly UiThread Ui = new();

    /// <summary>Runs a user's action on the UI thread and waits for it, as a tap does.</summary>
    public static void OnUiThread(Action action) => Ui.Send(_ => action(), null);

    public static T OnUiThread<T>(Func<T> action)
    {
        T result = default!;
        OnUiThread(() => { result = action(); });
        return result;
    }

    /// <summary>
    /// Starts the app as Android does, on the UI thread: its window's page is the app's NavigationPage.
    /// </summary>
    public static Window Start() => OnUiThread(() =>
    {
        var app = MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
        return (Window)app.CreateWindow(null);
    });
}

/// <summary>
/// Stands in for the phone's UI thread: one thread runs what is posted to it in turn, so the
/// app's code that starts there resumes there after each await, never two pieces at once.
/// </summary>
class UiThread : SynchronizationContext
{
    readonly BlockingCollection<Action> _posted = new();
    readonly Thread _thread;

    public UiThread()
    {
        _thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var action in _posted.GetConsumingEnumerable())
                action();
        }) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public override void Post(SendOrPostCallback callback, object? state) => _posted.Add(() => callback(state));

    public override void Send(SendOrPostCallback callback, object? state)
    {
        if (Thread.CurrentThread == _thread)
        {
            callback(state);
            return;
        }
        var done = new TaskCompletionSource();
        Post(_ =>
        {
            try { callback(state); done.SetResult(); }
            catch (Exception ex) { done.SetException(ex); }
        }, null);
        done.Task.GetAwaiter().GetResult();
    }
}

/// <summary>Stands in for the phone's app-data storage: one folder.</summary>
class AppDataFolder(string appDataDirectory) : IFileSystem
{
    public string AppDataDirectory => appDataDirectory;

    public string CacheDirectory => Path.Combine(appDataDirectory, "cache");

    // The app ships no package files.
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

/// <summary>Stands in for the phone's share sheet: it prints what it is handed.</summary>
class ShareSheet : IShare
{
    public Task RequestAsync(ShareTextRequest request)
    {
        Console.WriteLine($"Share: {request.Title}\n{request.Text}");
        return Task.CompletedTask;
    }

    // The app shares text only.
    public Task RequestAsync(ShareFileRequest request) => throw new NotSupportedException();

    public Task RequestAsync(ShareMultipleFilesRequest request) => throw new NotSupportedException();
}

/// <summary>Stands in for the UI thread's dispatcher: each action runs at once, on the caller's thread.</summary>
class ImmediateDispatcher : IDispatcherProvider, IDispatcher
{
    public IDispatcher? GetForCurrentThread() => this;

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
}
