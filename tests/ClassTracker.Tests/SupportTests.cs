/*
 * Checks the debug tools and log pages as a user would: sending a test notification, adding sample
 * data, reconciling stored reminders with the phone's pending ones, cancelling them all, and
 * viewing, sharing and clearing the log. Console output the phone prints is caught with Printed,
 * and every confirmation is answered through Answer before the database is read.
 */
using ClassTracker.Models;
using ClassTracker.Pages;
using Plugin.LocalNotification;
using static ClassTracker.Tests.Ui;

namespace ClassTracker.Tests;

public class SupportTests
{
    /// <summary>
    /// Returns only once the reconciliation status label begins with "Active", so no test acts on
    /// the page before it has compared reminder rows with the phone's pending list.
    /// </summary>
    static async Task<DebugPage> OpenDebugTools()
    {
        var home = await Start();
        home.Click("Debug Tools");
        await Until(() => Nav.CurrentPage is DebugPage);
        var page = (DebugPage)Nav.CurrentPage;
        await Until(() => page.Get<Label>("ReconciliationStatus").Text.StartsWith("Active"));
        return page;
    }

    [Fact]
    public async Task DebugToolsSendTheTestNotificationAndPopulateTestData()
    {
        var page = await OpenDebugTools();

        // Printed redirects the console only inside this block, so the printed notification is
        // caught and the console is restored even if the wait times out.
        using (var printed = new Printed())
        {
            page.Click("SendTestNotification");
            await Until(() => printed.Text.Contains("Notification: Notification Test: If you see this, notifications are working!"));
        }

        // Another term is saved first, so the test data's records get ids other than 1.
        await Db.SaveItemAsync(new Term { Name = "Saved before the test data" });
        page.Click("PopulateTestData");
        Assert.Equal("Debug: Add test data?", await page.Answer(true));
        // The data is written after the alert is answered, so the test polls until both
        // assessments exist instead of reading at once.
        await Until(() => Db.GetItemsAsync<Assessment>().Result.Count(a => a.Name is "Task 1" or "Task 2") == 2);
        var term = Assert.Single(await Db.GetItemsAsync<Term>(), t => t.Name == "Fall 2021");
        var course = Assert.Single(await Db.GetCoursesForTermAsync(term.Id));
        Assert.Equal(("C# 101", "Jordan Sample"), (course.Name, course.InstructorName));
        Assert.Equal(["Task 1", "Task 2"], (await Db.GetAssessmentsForCourseAsync(course.Id)).Select(a => a.Name).Order());
    }

    [Fact]
    public async Task DebugToolsListRemindersAfterReconcilingAndCancelAll()
    {
        await NotificationService.CancelAllNotifications();
        // Three mismatches are set up: a future row the phone lacks, a past row, and below a phone
        // notification with no row behind it.
        var missingOnPhone = new Notification { Title = "Missing on phone", Time = DateTime.Now.AddDays(3) };
        var past = new Notification { Title = "Past", Time = DateTime.Now.AddDays(-3) };
        await Db.SaveItemAsync(missingOnPhone);
        await Db.SaveItemAsync(past);
        await LocalNotificationCenter.Current.Show(new NotificationRequest { NotificationId = 9100, Title = "No row", Schedule = new() { NotifyTime = DateTime.Now.AddDays(2) } });

        var page = await OpenDebugTools();

        Assert.Equal("Active: 1 | Inactive: 1", page.Get<Label>("ReconciliationStatus").Text);
        Assert.Equal("2 notification(s) in database", page.Get<Label>("NotificationCount").Text);
        // Rows are listed earliest first, and the second " | " part of each description carries
        // the status.
        Assert.Equal(["Past | Status: Inactive", "Missing on phone | Status: Active"],
            page.Items<NotificationRequest>("NotificationsListView").Select(r => $"{r.Title} | {r.Description.Split(" | ")[1]}"));
        // After reconciling, only the future row is pending, under its row id; the unmatched phone
        // notification is gone and the past row is not scheduled.
        Assert.Equal([missingOnPhone.Id], (await LocalNotificationCenter.Current.GetPendingNotificationList()).Select(r => r.NotificationId));

        page.Click("Cancel All");
        // The confirmation counts the two database rows, while the success message counts only the
        // one notification that was pending.
        Assert.Equal("Confirm Cancel All: Are you sure you want to cancel all 2 scheduled notifications?", await page.Answer(true));
        Assert.Equal("Success: Cancelled 1 notification(s)", await page.Answer());
        Assert.Empty(await LocalNotificationCenter.Current.GetPendingNotificationList());
        Assert.Empty(await Db.GetItemsAsync<Notification>());
    }

    [Fact]
    public async Task LogsPageShowsClearsAndSharesTheLog()
    {
        Log.Error("Something for support");
        var debugPage = await OpenDebugTools();
        debugPage.Click("View Logs");
        await Until(() => Nav.CurrentPage is LogsPage);
        var page = (LogsPage)Nav.CurrentPage;
        Assert.Contains("[ERROR] Something for support", page.Get<Label>("LogView").Text);

        using (var printed = new Printed())
        {
            page.Click("Share Log");
            // The share prints its title line followed by the log text, so both parts are awaited.
            await Until(() => printed.Text.Contains("Share: Share Logs\n") && printed.Text.Contains("[ERROR] Something for support"));
        }

        page.Click("Clear Log");
        Assert.Equal("Log file is empty.", page.Get<Label>("LogView").Text);
        Assert.Equal("Log file is empty.", Log.GetLogContent());
    }
}
