// Starts the app on the stand-in phone and prints what its home page shows.
using Host;

var appData = args.Length > 0
    ? args[0]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ClassTracker");
Phone.Install(appData);

var window = Phone.Start();
var home = ((NavigationPage)window.Page!).RootPage;
var terms = (ListView)home.FindByName("TermsListView");

// PageHome loads its terms when it appears, without being awaited.
for (var waited = 0; terms.ItemsSource is null && waited < 100; waited++)
    await Task.Delay(100);

Console.WriteLine(home.Title);
foreach (var term in terms.ItemsSource?.Cast<ClassTracker.Models.Term>() ?? [])
    Console.WriteLine($"  {term.DisplayName}");
