/*
 * Edits one Assessment passed in by the caller. Each time the page appears, it copies that
 * object's fields into the controls and loads the assessment types. The save handler copies the
 * controls back onto the same object, validates it, stores it and then turns its notifications on
 * or off. Load and save failures are logged and shown as alerts.
 */
using Microsoft.Maui.Storage;
using ClassTracker.Models;

namespace ClassTracker.Pages;

public partial class AssessmentPage : ContentPage
{
    readonly Assessment _assessment;

    public AssessmentPage(Assessment assessment)
    {
        InitializeComponent();
        _assessment = assessment;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so coming back from another page reloads the controls from
        // _assessment and replaces any unsaved edits.
        Refresh();
    }

    /// <summary>
    /// Being async void, callers cannot await it, so its try/catch handles every load failure.
    /// </summary>
    async void Refresh()
    {
        var db = new DatabaseService();
        try
        {
            Title = _assessment.Name;
            NameEntry.Text = _assessment.Name;
            DueDatePicker.Date = _assessment.DueDate;
            NotificationCheckbox.IsChecked = _assessment.EnableNotifications;

            var types = await db.GetItemsAsync<AssessmentType>();
            TypePicker.ItemsSource = types;

            // An empty list only raises an alert: the picker stays empty, and saving keeps the
            // existing TypeId.
            if (types.Count == 0)
            {
                Log.Error("No assessment types found", null);
                await DisplayAlert("Error", "No assessment types found", "OK");
            }

            // A TypeId of 0 means no type has been chosen yet. An id that is not in the list makes
            // FirstOrDefault return null and leaves the picker unselected.
            if (_assessment.TypeId != 0)
            {
                TypePicker.SelectedItem = types.FirstOrDefault(t => t.Id == _assessment.TypeId);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to load assessment", ex);
            await DisplayAlert("Error", "Failed to load assessment", "OK");
        }
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        _assessment.Name = NameEntry.Text;
        // A null picker date keeps the previously stored due date.
        _assessment.DueDate = DueDatePicker.Date ?? _assessment.DueDate;
        _assessment.EnableNotifications = NotificationCheckbox.IsChecked;

        var nameError = _assessment.ValidateName();
        if (!string.IsNullOrEmpty(nameError))
        {
            await DisplayAlert("Validation Error", nameError, "OK");
            return;
        }

        var dueDateError = _assessment.ValidateDueDate();
        if (!string.IsNullOrEmpty(dueDateError))
        {
            await DisplayAlert("Validation Error", dueDateError, "OK");
            return;
        }

        // With nothing selected, TypeId keeps its earlier value.
        if (TypePicker.SelectedItem is AssessmentType selectedType)
        {
            _assessment.TypeId = selectedType.Id;
        }

        try
        {
            var db = new DatabaseService();
            await db.SaveItemAsync(_assessment);

            // This runs only after SaveItemAsync has completed without throwing.
            if (_assessment.EnableNotifications)
            {
                await _assessment.EnableNotificationsAsync();
            }
            else
            {
                await _assessment.CancelNotificationsAsync();
            }

            await DisplayAlert("Success", "Assessment details saved successfully", "OK");
        }
        catch (Exception ex)
        {
            Log.Error("Failed to save assessment", ex);
            await DisplayAlert("Error", "Failed to save assessment", "OK");
        }
    }
}
