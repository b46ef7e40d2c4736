/*
 * Exercises terms through the running app: database setup on a first start, adding and editing
 * terms, adding and deleting courses, deleting a term with everything under it, and the log's
 * level filter. The tests share one database, so they create their own named rows and find them by
 * id or name, or compare counts, rather than assuming empty tables.
 */
using System.Reflection;
using ClassTracker.Models;
using Plugin.LocalNotification;
using static ClassTracker.Tests.Ui;

namespace ClassTracker.Tests;

public class TermTests
{
    [Fact]
    public async Task StartListsTheSavedTerms()
    {
        // As on a first start: no connection and not every table yet, and two loads at once.
        await Db.ExecuteNonQueryAsync("DROP TABLE Note");
        // Clearing the private static connection field makes the next call open a new connection
        // and create the dropped table, as on a first start.
        typeof(DatabaseService).GetField("_db", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        // Two reads started together on the UI thread must both get the recreated, empty Note
        // table instead of failing while the connection is being set up.
        Assert.All(await Host.Phone.OnUiThread(() => Task.WhenAll(Db.GetItemsAsync<Note>(), Db.GetItemsAsync<Note>())), Assert.Empty);

        var term = new Term { Name = "Saved before start" };
        await Db.SaveItemAsync(term);

        var home = await Start();

        // The term was saved before the app started, so it comes from the first load, and its
        // display name is its bare name.
        Assert.Contains(home.Items<Term>("TermsListView"), t => t.Id == term.Id && t.DisplayName == "Saved before start");
    }

    [Fact]
    public async Task AddTermFromHome()
    {
        var home = await Start();
        var before = (await Db.GetItemsAsync<Term>()).Count;

        home.Click("Add New Term");
        // An answer of only spaces counts as empty: an error alert follows the prompt and the term
        // count stays the same.
        await home.Answer("  ");
        Assert.Equal("Error: Term name cannot be empty", await home.Answer());
        Assert.Equal(before, (await Db.GetItemsAsync<Term>()).Count);

        home.Click("Add New Term");
        await home.Answer("Spring Added");
        await Until(() => home.Items<Term>("TermsListView").Any(t => t.Name == "Spring Added"));
        Assert.Single(await Db.GetItemsAsync<Term>(), t => t.Name == "Spring Added");
    }

    [Fact]
    public async Task EditTermOnDetailPage()
    {
        var term = new Term { Name = "To edit" };
        await Db.SaveItemAsync(term);
        var page = await OpenTerm(term);

        page.Get<Entry>("TermNameEntry").Text = " ";
        page.Click("Save Changes");
        Assert.Equal("Validation Error: Name cannot be empty.", await page.Answer());

        page.Get<Entry>("TermNameEntry").Text = "Edited";
        // Equal start and end dates are rejected, so the end must be strictly later; the failed
        // save leaves the stored name unchanged.
        page.Get<DatePicker>("TermStartPicker").Date = Day(30);
        page.Get<DatePicker>("TermEndPicker").Date = Day(30);
        page.Click("Save Changes");
        Assert.Equal("Validation Error: End date must be after start date.", await page.Answer());
        Assert.Equal("To edit", (await Db.GetItemByIdAsync<Term>(term.Id)).Name);

        page.Get<DatePicker>("TermEndPicker").Date = Day(120);
        page.Click("Save Changes");
        Assert.Equal("Success: Term details saved successfully", await page.Answer());
        var saved = await Db.GetItemByIdAsync<Term>(term.Id);
        // One save stores all three edited fields together.
        Assert.Equal(("Edited", Day(30), Day(120)), (saved.Name, saved.StartDate, saved.EndDate));
    }

    [Fact]
    public async Task AddAndDeleteCourseOnTermPage()
    {
        var term = new Term { Name = "With courses" };
        await Db.SaveItemAsync(term);
        var page = await OpenTerm(term);

        page.Click("Add Course");
        await page.Answer("Algebra");
        await Until(() => page.Items<Course>("CoursesListView").Any(c => c.Name == "Algebra"));
        var course = Assert.Single(await Db.GetCoursesForTermAsync(term.Id));

        // The row's first context action deletes the course at once, with no confirmation alert to
        // answer.
        page.ContextAction("CoursesListView", course);
        await Until(() => page.Items<Course>("CoursesListView").Count == 0);
        Assert.Null(await Db.GetItemByIdAsync<Course>(course.Id));
    }

    [Fact]
    public async Task DeleteTermTakesItsCoursesAndRemindersWithIt()
    {
        var term = new Term { Name = "Doomed", StartDate = Day(1), EndDate = Day(100) };
        await Db.SaveItemAsync(term);
        var course = new Course { Name = "Doomed course", TermId = term.Id, StartDate = Day(2), EndDate = Day(50) };
        await Db.SaveItemAsync(course);
        var assessment = new Assessment { Name = "Doomed test", CourseId = course.Id, DueDate = Day(20) };
        await Db.SaveItemAsync(assessment);
        var note = new Note { Name = "Doomed note", CourseId = course.Id };
        await Db.SaveItemAsync(note);
        Assert.True(await term.EnableNotificationsAsync());
        Assert.True(await course.EnableNotificationsAsync());
        Assert.True(await assessment.EnableNotificationsAsync());
        // Reminders are found by the term, course or assessment they belong to; the same ids are
        // later matched against phone notification ids.
        var reminders = (await Db.GetItemsAsync<Notification>()).Where(n => n.TermId == term.Id || n.CourseId == course.Id || n.AssessmentId == assessment.Id).Select(n => n.Id).ToList();
        Assert.Equal(5, reminders.Count);

        var home = await Start();
        // Deleting from the home list must cascade: the course, its assessment and note, every
        // reminder row and every pending phone notification go with the term.
        home.ContextAction("TermsListView", home.Items<Term>("TermsListView").Single(t => t.Id == term.Id));

        await Until(() => !home.Items<Term>("TermsListView").Any(t => t.Id == term.Id));
        Assert.Null(await Db.GetItemByIdAsync<Term>(term.Id));
        Assert.Null(await Db.GetItemByIdAsync<Course>(course.Id));
        Assert.Null(await Db.GetItemByIdAsync<Assessment>(assessment.Id));
        Assert.Null(await Db.GetItemByIdAsync<Note>(note.Id));
        Assert.DoesNotContain(await Db.GetItemsAsync<Notification>(), n => reminders.Contains(n.Id));
        Assert.DoesNotContain(await LocalNotificationCenter.Current.GetPendingNotificationList(), r => reminders.Contains(r.NotificationId));
    }

    [Fact]
    public void LogWritesOnlyAtOrAboveItsLevel()
    {
        var level = Log.LogLevel;
        // With Warning as the threshold, Info is dropped while Warning and Fatal are written with
        // their level tags.
        Log.LogLevel = LogLevel.Warning;
        try
        {
            Log.Info("below-the-level");
            Log.Warning("at-the-level");
            Log.Fatal("above-the-level");
        }
        finally
        {
            // The level is static and shared by all tests, so it is restored even if a logging
            // call throws.
            Log.LogLevel = level;
        }

        var log = Log.GetLogContent();
        Assert.DoesNotContain("below-the-level", log);
        Assert.Contains("[WARNING] at-the-level", log);
        Assert.Contains("[FATAL] above-the-level", log);
    }
}
