/*
 * Shows one course for editing, along with its assessments and notes. RefreshItems fills every
 * control from the Course object handed to the constructor. It runs again after each save, add and
 * delete, and each time the page appears. Update copies the controls back into that same object,
 * checks it, stores it and then schedules or cancels its reminders. The add and delete handlers
 * change child rows directly and refresh afterwards, and tapping a row opens that row's own page.
 */
using ClassTracker.Models;

namespace ClassTracker.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageCourseDetail : ContentPage
{
    readonly DatabaseService _db = new();
    /// <summary>
    /// This object is shared with the page that opened this one. Update writes into it, and its
    /// fields keep the edited values even when validation refuses and nothing is stored.
    /// </summary>
    readonly Course _currentCourse;

    public PageCourseDetail(Course course)
    {
        InitializeComponent();
        _currentCourse = course;
        // This call is not awaited, so the constructor returns before the lists and controls are
        // filled. OnAppearing then starts a second load of the same data.
        RefreshItems();
    }

    /// <summary>
    /// Declared async void because the constructor and event handlers start it. Nothing awaits it,
    /// so errors are caught and reported here instead.
    /// </summary>
    async void RefreshItems()
    {
        try
        {
            AssessmentsListView.ItemsSource = await _db.GetAssessmentsForCourseAsync(_currentCourse.Id);
            NotesListView.ItemsSource = await _db.GetNotesForCourseAsync(_currentCourse.Id);
            var statuses = await _db.GetItemsAsync<CourseStatus>();
            StatusPicker.ItemsSource = statuses;
            // Picks the status whose Id matches the course. If none does, the picker shows no
            // selection and Update then keeps the stored CourseStatusId.
            StatusPicker.SelectedItem = statuses.FirstOrDefault(s => s.Id == _currentCourse.CourseStatusId);
            CourseNameEntry.Text = _currentCourse.Name;
            CourseStartPicker.Date = _currentCourse.StartDate;
            CourseEndPicker.Date = _currentCourse.EndDate;
            InstructorNameEntry.Text = _currentCourse.InstructorName;
            InstructorPhoneEntry.Text = _currentCourse.InstructorPhone;
            InstructorEmailEntry.Text = _currentCourse.InstructorEmail;
            NotificationCheckbox.IsChecked = _currentCourse.NotificationsEnabled;
            Title = _currentCourse.DisplayName;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load course detail", ex);
            await DisplayAlert("Error", "Failed to load course detail", "OK");
        }
    }

    async void Update(object? sender, EventArgs e)
    {
        try
        {
            _currentCourse.Name = CourseNameEntry.Text;
            // When the picker has no date, the course keeps its current one.
            _currentCourse.StartDate = CourseStartPicker.Date ?? _currentCourse.StartDate;
            _currentCourse.EndDate = CourseEndPicker.Date ?? _currentCourse.EndDate;
            if (StatusPicker.SelectedItem is CourseStatus status)
                _currentCourse.CourseStatusId = status.Id;
            _currentCourse.InstructorName = InstructorNameEntry.Text;
            _currentCourse.InstructorPhone = InstructorPhoneEntry.Text;
            _currentCourse.InstructorEmail = InstructorEmailEntry.Text;
            _currentCourse.NotificationsEnabled = NotificationCheckbox.IsChecked;

            // Only the first failing check is shown; the dates are also held inside the term's.
            var error = _currentCourse.ValidateName()
                ?? await _currentCourse.ValidateDates()
                ?? _currentCourse.ValidateInstructorEmail();
            // Nothing is stored on refusal. Once the user fixes the field and saves again, the
            // next rule in the chain is checked.
            if (!string.IsNullOrEmpty(error))
            {
                await DisplayAlert("Validation Error", error, "OK");
                return;
            }

            // The course is stored before its reminders are touched. The true or false returned by
            // EnableNotificationsAsync or CancelNotificationsAsync is not checked, so the success
            // alert follows either way.
            await _db.SaveItemAsync(_currentCourse);

            if (_currentCourse.NotificationsEnabled)
            {
                await _currentCourse.EnableNotificationsAsync();
            }
            else
            {
                await _currentCourse.CancelNotificationsAsync();
            }

            // Not awaited, so the success alert can appear before the controls reload.
            RefreshItems();
            await DisplayAlert("Success", "Course details saved successfully", "OK");
        }
        catch (Exception ex)
        {
            Log.Error("Failed to update course", ex);
            await DisplayAlert("Error", "Failed to update course", "OK");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        RefreshItems();
    }

    async void OnItemClicked(object? sender, SelectedItemChangedEventArgs e)
    {
        try
        {
            // Only assessments and notes open a page. Any other value, including the null raised
            // when the selection is cleared below, leaves here without navigating.
            Page? page = e.SelectedItem switch
            {
                Assessment assessment => new AssessmentPage(assessment),
                Note note => new NotePage(note),
                _ => null
            };
            if (page is null)
                return;

            // After the new page is pushed, the list's selection is cleared so the same row can be
            // tapped again. That clearing fires this handler once more with null, which the switch
            // above turns away; the cast assumes the sender is a ListView.
            await Navigation.PushAsync(page);
            ((ListView)sender!).SelectedItem = null;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to open course item", ex);
            await DisplayAlert("Error", "Failed to open course item", "OK");
        }
    }

    /// <summary>
    /// The new row carries this course's Id as its CourseId and keeps Id 0, so saving inserts it
    /// under this course.
    /// </summary>
    void OnAddAssessmentClicked(object? sender, EventArgs e) =>
        AddItem("Assessment", name => _db.SaveItemAsync(new Assessment { CourseId = _currentCourse.Id, Name = name }));

    void OnAddNoteClicked(object? sender, EventArgs e) =>
        AddItem("Note", name => _db.SaveItemAsync(new Note { CourseId = _currentCourse.Id, Name = name }));

    /// <summary>
    /// Shared by both add buttons: kind is used in the prompt and the messages, and save stores the
    /// typed name.
    /// </summary>
    async void AddItem(string kind, Func<string, Task<int>> save)
    {
        try
        {
            var name = await DisplayPromptAsync($"Add {kind}", $"Enter {kind.ToLower()} name:");

            // A cancelled prompt gives null, which is refused the same way as an empty or blank
            // name, so nothing is saved.
            if (string.IsNullOrWhiteSpace(name))
            {
                await DisplayAlert("Error", $"{kind} name cannot be empty", "OK");
                return;
            }

            // The lists are reloaded only after the save completes, rather than updated by hand.
            await save(name);
            RefreshItems();
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to add {kind.ToLower()}", ex);
            await DisplayAlert("Error", $"Failed to add {kind.ToLower()}", "OK");
        }
    }

    /// <summary>
    /// Wired to each row's context menu item, whose CommandParameter is the row. A parameter of any
    /// other type deletes nothing but still refreshes the page.
    /// </summary>
    async void OnDeleteClicked(object? sender, EventArgs e)
    {
        try
        {
            // Each goes through its own DeleteAsync, so an assessment's reminders go with it.
            switch (((MenuItem)sender!).CommandParameter)
            {
                case Assessment assessment:
                    await assessment.DeleteAsync();
                    break;
                case Note note:
                    await note.DeleteAsync();
                    break;
            }
            RefreshItems();
        }
        catch (Exception ex)
        {
            Log.Error("Failed to delete course item", ex);
            await DisplayAlert("Error", "Failed to delete course item", "OK");
        }
    }
}
