using System.Reflection;
using ClassTracker.Pages;
using Host;
using Microsoft.Maui.Controls.Internals;

// The tests share one data folder and one database connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClassTracker.Tests;

/// <summary>Starts the app on the host's stand-in phone and acts on it as a user would.</summary>
static class Ui
{
    static Ui() => Phone.Install(Path.Combine(Path.GetTempPath(), $"ClassTracker.Tests.{Guid.NewGuid():N}"));

    public static NavigationPage Nav { get; private set; } = null!;

    public static readonly DatabaseService Db = new();

    /// <summary>Starts the app anew, as the host does, once the home page has loaded its terms.</summary>
    public static async Task<PageHome> Start()
    {
        Nav = (NavigationPage)Phone.Start().Page!;
        var home = (PageHome)Nav.RootPage;
        await Until(() => home.Get<ListView>("TermsListView").ItemsSource != null);
        return home;
    }

    /// <summary>Starts the app and opens the saved term from the home page.</summary>
    public static async Task<PageTermDetail> OpenTerm(Models.Term term)
    {
        var home = await Start();
        home.Tap<Models.Term>("TermsListView", t => t.Id == term.Id);
        return await Opened<PageTermDetail>();
    }

    public static DateTime Day(int fromToday) => DateTime.Today.AddDays(fromToday);

    public static T Get<T>(this Page page, string name) => (T)page.FindByName(name);

    public static void Click(this Page page, string text) =>
        Phone.OnUiThread(page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text).SendClicked);

    public static async Task Until(Func<bool> done)
    {
        for (var tries = 0; !done(); tries++)
        {
            if (tries == 300) throw new TimeoutException();
            await Task.Delay(50);
        }
    }

    /// <summary>The page pushed last, once its loads are done.</summary>
    public static async Task<T> Opened<T>() where T : Page
    {
        await Until(() => Nav.CurrentPage is T && Shown(Nav.CurrentPage).All(shown => shown != null));
        await Settled(Nav.CurrentPage);
        return (T)Nav.CurrentPage;
    }

    /// <summary>Goes back a page, once the page below has reloaded on appearing.</summary>
    public static async Task Back()
    {
        await Phone.OnUiThread(Nav.PopAsync);
        await Settled(Nav.CurrentPage);
    }

    /// <summary>
    /// The pages load, without being awaited, when built and again when they appear; each load
    /// sets new lists. Done when the page shows the same for a while.
    /// </summary>
    static async Task Settled(Page page)
    {
        for (object?[] before = [], now = Shown(page); !before.SequenceEqual(now); now = Shown(page))
        {
            before = now;
            await Task.Delay(250);
        }
    }

    /// <summary>The lists that the page shows, with its title.</summary>
    static object?[] Shown(Page page) => page.GetVisualTreeDescendants()
        .Where(e => e is ListView or Picker)
        .Select(e => e is ListView list ? list.ItemsSource : ((Picker)e).ItemsSource)
        .Append(page.Title).ToArray();

    /// <summary>Answers the page's next alert or prompt as a tap would; returns its title and message.</summary>
    public static async Task<string> Answer(this Page page, object? result = null)
    {
        var pending = (List<Action>)typeof(Page).GetField("_pendingActions", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(page)!;
        await Until(() => pending.Count > 0);
        var action = pending[0];
        pending.RemoveAt(0);
        var args = action.Target!.GetType().GetFields().Select(f => f.GetValue(action.Target)).First(v => v is AlertArguments or PromptArguments);
        if (args is PromptArguments prompt)
        {
            prompt.SetResult((string?)result);
            return $"{prompt.Title}: {prompt.Message}";
        }
        var alert = (AlertArguments)args!;
        alert.SetResult(result as bool? ?? false);
        return $"{alert.Title}: {alert.Message}";
    }

    public static List<T> Items<T>(this Page page, string list) =>
        page.Get<ListView>(list).ItemsSource?.Cast<T>().ToList() ?? [];

    public static void Tap<T>(this Page page, string list, Func<T, bool> which)
    {
        var item = page.Items<T>(list).Single(which);
        Phone.OnUiThread(() => page.Get<ListView>(list).SelectedItem = item);
    }

    /// <summary>Runs a row's first context action, as a long press and tap on it would.</summary>
    public static void ContextAction(this Page page, string list, object item)
    {
        var cell = (ViewCell)page.Get<ListView>(list).ItemTemplate.CreateContent();
        cell.BindingContext = item;
        Phone.OnUiThread(((IMenuItemController)cell.ContextActions[0]).Activate);
    }
}

/// <summary>What the stand-in phone prints while it is open: delivered notifications and shares.</summary>
sealed class Printed : IDisposable
{
    readonly TextWriter _console = Console.Out;
    readonly StringWriter _text = new();

    public Printed() => Console.SetOut(TextWriter.Synchronized(_text));

    public string Text => _text.ToString();

    public void Dispose() => Console.SetOut(_console);
}
