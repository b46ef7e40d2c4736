/*
 * Shows one term's fields and its courses in a .NET MAUI page, where the user can edit and save
 * the term, add courses by prompt, delete them from a menu item, and open a course's detail page.
 * The Term passed in is kept and changed in place. RefreshItems reloads the course list from the
 * database and copies the term's fields into the controls. It runs on construction, on every
 * appearance, and after each save, add or delete.
 */
using ClassTracker.Models;

namespace ClassTracker.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageTermDetail : ContentPage
{
    readonly DatabaseService _db = new();
    readonly Term _currentTerm;

    public PageTermDetail(Term term)
    {
        InitializeComponent();
        _currentTerm = term;
        RefreshItems();
    }

    /// <summary>
    /// Being async void, no caller can observe its failures, so it catches and reports them itself.
    /// Courses are fetched first, so if that call throws, the controls keep their previous values.
    /// </summary>
    async void RefreshItems()
    {
        try
        {
            CoursesListView.ItemsSource = await _db.GetCoursesForTermAsync(_currentTerm.Id);
            TermNameEntry.Text = _currentTerm.Name;
            TermStartPicker.Date = _currentTerm.StartDate;
            TermEndPicker.Date = _currentTerm.EndDate;
            NotificationCheckbox.IsChecked = _currentTerm.EnableNotifications;
            Title = _currentTerm.DisplayName;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load term detail", ex);
            await DisplayAlert("Error", "Failed to load term detail", "OK");
        }
    }

    async void Update(object? sender, EventArgs e)
    {
        try
        {
            // The edits are written onto the term before validating because ValidateName and
            // ValidateDates check the term itself. If validation fails, the in-memory term still
            // holds the edited but unsaved values.
            _currentTerm.Name = TermNameEntry.Text;
            // The pickers' dates are nullable; a null date keeps the term's current value instead
            // of clearing it.
            _currentTerm.StartDate = TermStartPicker.Date ?? _currentTerm.StartDate;
            _currentTerm.EndDate = TermEndPicker.Date ?? _currentTerm.EndDate;

            // Validate using model
            var nameError = _currentTerm.ValidateName();
            if (!string.IsNullOrEmpty(nameError))
            {
                await DisplayAlert("Validation Error", nameError, "OK");
                return;
            }

            var dateError = await _currentTerm.ValidateDates();
            if (!string.IsNullOrEmpty(dateError))
            {
                await DisplayAlert("Validation Error", dateError, "OK");
                return;
            }

            _currentTerm.Name = TermNameEntry.Text;
            _currentTerm.StartDate = TermStartPicker.Date ?? _currentTerm.StartDate;
            _currentTerm.EndDate = TermEndPicker.Date ?? _currentTerm.EndDate;
            // The notification flag is only copied once validation passes, so it is saved in the
            // same write as the other fields.
            _currentTerm.EnableNotifications = NotificationCheckbox.IsChecked;

            await _db.SaveItemAsync(_currentTerm);

            // Handle notifications
            if (_currentTerm.EnableNotifications)
            {
                await _currentTerm.EnableNotificationsAsync();
            }
            else
            {
                await _currentTerm.CancelNotificationsAsync();
            }

            // RefreshItems is not awaited, so the success alert can appear before the course list
            // has reloaded.
            RefreshItems();
            await DisplayAlert("Success", "Term details saved successfully", "OK");
        }
        catch (Exception ex)
        {
            Log.Error("Failed to update term", ex);
            await DisplayAlert("Error", "Failed to update term", "OK");
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Besides the constructor's call, this reloads data when returning from a course page, so
        // changes made there show up.
        RefreshItems();
    }

    async void OnCourseClicked(object? sender, SelectedItemChangedEventArgs e)
    {
        try
        {
            if (e.SelectedItem is not Course course)
                return;

            // Clearing the selection afterwards lets the same course be tapped again, since the
            // event only fires when the selection changes.
            await Navigation.PushAsync(new PageCourseDetail(course));
            ((ListView)sender!).SelectedItem = null;
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load course detail", ex);
            await DisplayAlert("Error", "Failed to load course detail", "OK");
        }
    }

    async void OnAddCourseClicked(object? sender, EventArgs e)
    {
        try
        {
            var name = await DisplayPromptAsync("Add Course", "Enter course name:");

            // A cancelled prompt returns null and is rejected the same way as a blank name.
            if (string.IsNullOrWhiteSpace(name))
            {
                await DisplayAlert("Error", "Course name cannot be empty", "OK");
                return;
            }

            await _db.SaveItemAsync(new Course
            {
                TermId = _currentTerm.Id,
                Name = name
            });

            RefreshItems();
        }
        catch (Exception ex)
        {
            Log.Error("Failed to add course", ex);
            await DisplayAlert("Error", "Failed to add course", "OK");
        }
    }

    async void OnDeleteClicked(object? sender, EventArgs e)
    {
        try
        {
            // There is no confirmation step. If the parameter is not a Course, nothing is deleted,
            // but the list is still refreshed.
            if (((MenuItem)sender!).CommandParameter is Course course)
                await course.DeleteAsync();
            RefreshItems();
        }
        catch (Exception ex)
        {
            Log.Error("Failed to delete course", ex);
            await DisplayAlert("Error", "Failed to delete course", "OK");
        }
    }
}
