/*
 * Checks that ticking or unticking reminders on the term, course and assessment pages keeps the
 * stored reminder rows and the notification centre's pending list in step. Reminders reads the
 * matching rows and asserts that each one is pending under the same id, title and time, so every
 * call both returns rows and verifies them. The centre keeps a request pending only while its time
 * is ahead, and it holds requests across tests, so the second test cancels the one it leaves
 * behind.
 */
using ClassTracker.Models;
using ClassTracker.Pages;
using Plugin.LocalNotification;
using static ClassTracker.Tests.Ui;

namespace ClassTracker.Tests;

public class ReminderTests
{
    /// <summary>
    /// The centre's single shared instance, which lives for the whole test run.
    /// </summary>
    static LocalNotificationCenter Phone => LocalNotificationCenter.Current;

    /// <summary>The stored reminders that match, each checked to be pending on the phone under its row's id.</summary>
    static async Task<List<Notification>> Reminders(Func<Notification, bool> owned)
    {
        var rows = (await Db.GetItemsAsync<Notification>()).Where(owned).ToList();
        var pending = await Phone.GetPendingNotificationList();
        // A row with no matching pending request fails the test, so an empty result proves only
        // that no rows matched.
        foreach (var row in rows)
            Assert.Contains(pending, r => r.NotificationId == row.Id && r.Title == row.Title && r.Schedule.NotifyTime == row.Time);
        return rows;
    }

    static async Task Save(Page page, bool notify)
    {
        page.Get<CheckBox>("NotificationCheckbox").IsChecked = notify;
        page.Click("Save Changes");
        // A refused save would show a validation alert instead and fail here.
        Assert.StartsWith("Success", await page.Answer());
    }

    [Fact]
    public async Task SavingWithNotifyTickedSchedulesOneReminderPerRowAndUntickingRemovesThem()
    {
        var term = new Term { Name = "Reminded", StartDate = Day(-5), EndDate = Day(90) };
        await Db.SaveItemAsync(term);
        var course = new Course { Name = "Reminded course", TermId = term.Id, StartDate = Day(3), EndDate = Day(60) };
        await Db.SaveItemAsync(course);
        var assessment = new Assessment { Name = "Reminded test", CourseId = course.Id, DueDate = Day(20) };
        await Db.SaveItemAsync(assessment);
        var termPage = await OpenTerm(term);
        termPage.Tap<Course>("CoursesListView", c => c.Id == course.Id);
        var coursePage = await Opened<PageCourseDetail>();
        coursePage.Tap<Assessment>("AssessmentsListView", a => a.Id == assessment.Id);
        var assessmentPage = await Opened<AssessmentPage>();

        // The order is assessment, then course, then term, each saved with reminders on;
        // afterwards all three are turned off.
        await Save(assessmentPage, true);
        Assert.Single(await Reminders(n => n.AssessmentId == assessment.Id));
        await Back();
        await Save(coursePage, true);
        var first = await Reminders(n => n.CourseId == course.Id);
        Assert.Equal(["Course Start", "Course End"], first.Select(n => n.Title));
        // Saved again, still ticked, with the end a week later: the reminders follow the new dates.
        coursePage.Get<DatePicker>("CourseEndPicker").Date = Day(67);
        await Save(coursePage, true);
        Assert.Equal([("Course Start", Day(3)), ("Course End", Day(67))], (await Reminders(n => n.CourseId == course.Id)).Select(n => (n.Title, n.Time)));
        // Neither the first pair's ids nor the old end at day 60 may stay pending, which shows
        // that the resave replaces the reminders rather than adding to them.
        Assert.DoesNotContain(await Phone.GetPendingNotificationList(), r => first.Any(n => n.Id == r.NotificationId) || r.Schedule.NotifyTime == Day(60));
        await Back();
        // The term started five days ago: only its end is still ahead.
        await Save(termPage, true);
        Assert.Equal("Term End", Assert.Single(await Reminders(n => n.TermId == term.Id)).Title);

        // The ids are collected while the reminders still exist, so the checks after unticking can
        // look for exactly these.
        var ids = (await Reminders(n => n.TermId == term.Id || n.CourseId == course.Id || n.AssessmentId == assessment.Id)).Select(n => n.Id).ToList();
        await Save(termPage, false);
        termPage.Tap<Course>("CoursesListView", c => c.Id == course.Id);
        coursePage = await Opened<PageCourseDetail>();
        await Save(coursePage, false);
        coursePage.Tap<Assessment>("AssessmentsListView", a => a.Id == assessment.Id);
        await Save(await Opened<AssessmentPage>(), false);

        // Empty here means that no stored rows with those ids remain.
        Assert.Empty(await Reminders(n => ids.Contains(n.Id)));
        Assert.DoesNotContain(await Phone.GetPendingNotificationList(), r => ids.Contains(r.NotificationId));
    }

    [Fact]
    public async Task StartCancelsPendingRemindersWhoseTimeHasPassed()
    {
        // This request is due in 300 ms, so after the 400 ms wait its time has passed. It is still
        // pending, though, because the centre delivers a request only at the moment it is shown.
        await Phone.Show(new NotificationRequest { NotificationId = 9001, Title = "Soon past", Schedule = new() { NotifyTime = DateTime.Now.AddMilliseconds(300) } });
        await Phone.Show(new NotificationRequest { NotificationId = 9002, Title = "Ahead", Schedule = new() { NotifyTime = DateTime.Now.AddDays(1) } });
        await Task.Delay(400);

        // Starting the app must drop the request whose time has passed and keep the one due
        // tomorrow.
        await Start();

        await Until(() => !Phone.GetPendingNotificationList().Result.Any(r => r.NotificationId == 9001));
        Assert.Contains(await Phone.GetPendingNotificationList(), r => r.NotificationId == 9002);
        // Removed so that the shared centre holds nothing left over from this test.
        Phone.Cancel(9002);
    }
}
