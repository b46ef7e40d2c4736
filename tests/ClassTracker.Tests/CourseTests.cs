/*
 * Drives the course page the way a user would, starting from the term page, and checks both what
 * the page says and what is stored. Each test opens a saved course through OpenCourse, changes
 * controls, clicks a button and reads the alert text, which comes back as the title, a colon and
 * the message. The waits with Until cover the list reloads that the page starts without awaiting.
 * The refusal tests change one field at a time so each Save meets the next validation rule, then
 * check that the stored row is unchanged.
 */
using ClassTracker.Models;
using ClassTracker.Pages;
using static ClassTracker.Tests.Ui;

namespace ClassTracker.Tests;

public class CourseTests
{
    /// <summary>
    /// Saves a term, a course in it and what seed adds to the course, starts the app and opens
    /// the course from the term page.
    /// </summary>
    static async Task<(PageCourseDetail Page, Course Course)> OpenCourse(Func<Course, Task>? seed = null)
    {
        // The course runs from day 1 to day 50, inside the term's day 1 to day 100. Its dates
        // therefore pass the rule that a course lies within its term, until a test moves them out.
        var term = new Term { Name = "Course term", StartDate = Day(1), EndDate = Day(100) };
        await Db.SaveItemAsync(term);
        // CourseStatusId 4 is the status the picker shows as Plan To Take, as the first test
        // checks.
        var course = new Course { Name = "Biology", TermId = term.Id, StartDate = Day(1), EndDate = Day(50), CourseStatusId = 4 };
        await Db.SaveItemAsync(course);
        // Seeding runs after the course is saved, so the callback gets its Id. With no seed, a
        // completed task is awaited.
        await (seed?.Invoke(course) ?? Task.CompletedTask);
        var termPage = await OpenTerm(term);
        // The row is picked by Id rather than by name.
        termPage.Tap<Course>("CoursesListView", c => c.Id == course.Id);
        var page = await Opened<PageCourseDetail>();
        return (page, course);
    }

    /// <summary>
    /// Clicks the button and returns the alert the page answers with, so refusals and successes are
    /// read the same way.
    /// </summary>
    static async Task<string> Save(Page page, string button = "Save Changes")
    {
        page.Click(button);
        return await page.Answer();
    }

    [Fact]
    public async Task EditAndSaveCourse()
    {
        var (page, course) = await OpenCourse();
        Assert.Equal("Plan To Take", ((CourseStatus)page.Get<Picker>("StatusPicker").SelectedItem).Name);

        page.Get<Entry>("CourseNameEntry").Text = "Biology II";
        page.Get<DatePicker>("CourseStartPicker").Date = Day(5);
        page.Get<DatePicker>("CourseEndPicker").Date = Day(60);
        // Picking In Progress saves CourseStatusId 1, which the assertion below reads back.
        page.Get<Picker>("StatusPicker").SelectedItem = page.Get<Picker>("StatusPicker").ItemsSource.Cast<CourseStatus>().Single(s => s.Name == "In Progress");
        page.Get<Entry>("InstructorNameEntry").Text = "Dana Reyes";
        page.Get<Entry>("InstructorPhoneEntry").Text = "555-0100";
        page.Get<Entry>("InstructorEmailEntry").Text = "dana.reyes@school.example";
        // Day 5 to day 60 passes every rule: the end comes after the start, both dates fall within
        // the term's day 1 to day 100, and the email is a plain address.
        Assert.Equal("Success: Course details saved successfully", await Save(page));

        var saved = await Db.GetItemByIdAsync<Course>(course.Id);
        Assert.Equal(("Biology II", Day(5), Day(60), 1), (saved.Name, saved.StartDate, saved.EndDate, saved.CourseStatusId));
        Assert.Equal(("Dana Reyes", "555-0100", "dana.reyes@school.example"), (saved.InstructorName, saved.InstructorPhone, saved.InstructorEmail));
    }

    [Fact]
    public async Task CourseRefusalsAreNotSaved()
    {
        var (page, course) = await OpenCourse();
        var name = page.Get<Entry>("CourseNameEntry");
        var start = page.Get<DatePicker>("CourseStartPicker");
        var end = page.Get<DatePicker>("CourseEndPicker");
        var email = page.Get<Entry>("InstructorEmailEntry");

        name.Text = "";
        Assert.Equal("Validation Error: Name cannot be empty.", await Save(page));
        // Each step fixes the previous fault and introduces the next. Day 40 to day 10 ends before
        // it starts. Day 10 to day 150 is in order but runs past the term's day 100. Day 10 to day
        // 40 then fits, so only the email with a display name is left to fail.
        name.Text = "Renamed";
        (start.Date, end.Date) = (Day(40), Day(10));
        Assert.Equal("Validation Error: End date must be after start date.", await Save(page));
        (start.Date, end.Date) = (Day(10), Day(150));
        Assert.Equal("Validation Error: Course dates must be within term dates.", await Save(page));
        end.Date = Day(40);
        email.Text = "Dana <dana@school.example>";
        Assert.Equal("Validation Error: Please enter a valid email address.", await Save(page));

        // The page's Course object now holds Renamed, but the stored row still has the original
        // name and an empty email, because every save was refused.
        Assert.Equal(("Biology", ""), ((await Db.GetItemByIdAsync<Course>(course.Id)).Name, (await Db.GetItemByIdAsync<Course>(course.Id)).InstructorEmail));
    }

    [Fact]
    public async Task AddOpenEditAndSaveAssessmentAndNote()
    {
        var (page, course) = await OpenCourse();

        page.Click("Add Assessment");
        await page.Answer("Midterm");
        // The page reloads its lists without awaiting, so the test waits for the count instead of
        // reading it at once.
        await Until(() => page.Items<Assessment>("AssessmentsListView").Count == 1);
        page.Click("Add Note");
        await page.Answer("Reading");
        await Until(() => page.Items<Note>("NotesListView").Count == 1);

        page.Tap<Assessment>("AssessmentsListView", a => a.Name == "Midterm");
        var assessmentPage = await Opened<AssessmentPage>();
        assessmentPage.Get<Entry>("NameEntry").Text = "Midterm Exam";
        assessmentPage.Get<DatePicker>("DueDatePicker").Date = Day(14);
        // Index 1 in the type picker is stored as TypeId 2, as checked below.
        assessmentPage.Get<Picker>("TypePicker").SelectedIndex = 1;
        Assert.Equal("Success: Assessment details saved successfully", await Save(assessmentPage));
        await Back();
        // Going back makes the course page appear again and reload. The row then shows its new
        // name followed by the due date in parentheses.
        await Until(() => page.Items<Assessment>("AssessmentsListView").Single().DisplayName == $"Midterm Exam ({Day(14).ToShortDateString()})");
        var assessment = Assert.Single(await Db.GetAssessmentsForCourseAsync(course.Id));
        Assert.Equal((Day(14), 2), (assessment.DueDate, assessment.TypeId));

        page.Tap<Note>("NotesListView", n => n.Name == "Reading");
        var notePage = await Opened<NotePage>();
        notePage.Get<Entry>("TitleEntry").Text = "Reading list";
        notePage.Get<Editor>("NoteBody").Text = "Chapters 1 to 3";
        Assert.Equal("Success: Note saved successfully", await Save(notePage));
        await Back();
        await Until(() => page.Items<Note>("NotesListView").Single().DisplayName == "Reading list");
        Assert.Equal("Chapters 1 to 3", Assert.Single(await Db.GetNotesForCourseAsync(course.Id)).Body);
    }

    [Fact]
    public async Task AssessmentAndNoteRefusalsAreNotSaved()
    {
        var (page, course) = await OpenCourse(async c =>
        {
            await Db.SaveItemAsync(new Assessment { Name = "Final", CourseId = c.Id, DueDate = Day(30) });
            await Db.SaveItemAsync(new Note { Name = "Long", CourseId = c.Id });
        });
        page.Click("Add Assessment");
        // A blank name and a cancelled prompt (null) are both refused. The second Answer reads the
        // error alert that follows the prompt.
        await page.Answer(" ");
        Assert.Equal("Error: Assessment name cannot be empty", await page.Answer());
        page.Click("Add Note");
        await page.Answer(null);
        Assert.Equal("Error: Note name cannot be empty", await page.Answer());

        page.Tap<Assessment>("AssessmentsListView", a => a.Name == "Final");
        var assessmentPage = await Opened<AssessmentPage>();
        assessmentPage.Get<Entry>("NameEntry").Text = "";
        Assert.Equal("Validation Error: Name cannot be empty.", await Save(assessmentPage));
        assessmentPage.Get<Entry>("NameEntry").Text = "Final";
        assessmentPage.Get<DatePicker>("DueDatePicker").Date = Day(-1);
        // Day -1 passes the name check and fails only the due-date rule.
        Assert.Equal("Validation Error: Due date cannot be in the past.", await Save(assessmentPage));
        await Back();

        page.Tap<Note>("NotesListView", n => n.Name == "Long");
        var notePage = await Opened<NotePage>();
        notePage.Get<Entry>("TitleEntry").Text = "";
        Assert.Equal("Validation Error: Name cannot be empty.", await Save(notePage));
        notePage.Get<Entry>("TitleEntry").Text = "Long";
        notePage.Get<Editor>("NoteBody").Text = new string('x', 2001);
        // 2001 characters is one past the 2000 limit.
        Assert.Equal("Validation Error: Note body cannot exceed 2000 characters.", await Save(notePage));

        var assessment = Assert.Single(await Db.GetAssessmentsForCourseAsync(course.Id));
        Assert.Equal(("Final", Day(30)), (assessment.Name, assessment.DueDate));
        var note = Assert.Single(await Db.GetNotesForCourseAsync(course.Id));
        // The seeded note had no body, so an empty body shows that the long one was never stored.
        Assert.Equal(("Long", ""), (note.Name, note.Body));
    }

    [Fact]
    public async Task DeleteAssessmentAndNoteFromTheirLists()
    {
        var assessment = new Assessment { Name = "Quiz", DueDate = Day(10) };
        var (page, course) = await OpenCourse(async c =>
        {
            assessment.CourseId = c.Id;
            await Db.SaveItemAsync(assessment);
            // A reminder is scheduled before the page opens, so the test can check that deleting
            // from the list also removes it.
            Assert.True(await assessment.EnableNotificationsAsync());
            await Db.SaveItemAsync(new Note { Name = "Scratch", CourseId = c.Id });
        });
        // ContextAction fires the row's delete menu item with the first row as its parameter.
        page.ContextAction("AssessmentsListView", page.Items<Assessment>("AssessmentsListView")[0]);
        await Until(() => page.Items<Assessment>("AssessmentsListView").Count == 0);
        page.ContextAction("NotesListView", page.Items<Note>("NotesListView")[0]);
        await Until(() => page.Items<Note>("NotesListView").Count == 0);
        Assert.Empty(await Db.GetAssessmentsForCourseAsync(course.Id));
        Assert.Empty(await Db.GetNotesForCourseAsync(course.Id));
        // Checked by AssessmentId: the assessment's reminder rows must be gone along with it.
        Assert.DoesNotContain(await Db.GetItemsAsync<Notification>(), n => n.AssessmentId == assessment.Id);
    }

    [Fact]
    public async Task ShareNoteFromNotePage()
    {
        var (page, _) = await OpenCourse(c => Db.SaveItemAsync(new Note { Name = "Lab notes", Body = "Bring goggles", CourseId = c.Id }));
        page.Tap<Note>("NotesListView", n => n.Name == "Lab notes");
        var notePage = await Opened<NotePage>();

        using var printed = new Printed();
        notePage.Click("Share");
        // The text printed for a share request is its title, a newline and then the note body.
        await Until(() => printed.Text.Contains("Share: Lab notes\nBring goggles"));
    }
}
