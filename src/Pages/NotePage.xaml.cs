/*
 * Edits one Note passed in by the caller. Each time the page appears, the note's fields are copied
 * into the entries. Save copies them back onto the same object, validates, then stores it.
 */
using ClassTracker.Models;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace ClassTracker.Pages;

public partial class NotePage : ContentPage
{
	private readonly DatabaseService _db = new();
	public NotePage(Note note)
	{
		InitializeComponent();
		_note = note;
	}

	private readonly Note _note;

	private void Refresh()
	{
		Title = _note.Name;
		TitleEntry.Text = _note.Name;
		NoteBody.Text = _note.Body;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// This overwrites the entries, so unsaved typing is lost when the page reappears.
		Refresh();
	}

	private async void OnSaveClicked(object sender, EventArgs e)
	{
		// Assigned before validation, so the caller's Note keeps these edits even if validation
		// fails or the save throws.
		_note.Name = TitleEntry.Text;
		_note.Body = NoteBody.Text;

		// Validate the note
		var nameError = _note.ValidateName();
		// Stops at the first error, so the body is checked only once the name passes.
		if (!string.IsNullOrEmpty(nameError))
		{
			await DisplayAlert("Validation Error", nameError, "OK");
			return;
		}

		var bodyError = _note.ValidateBody();
		if (!string.IsNullOrEmpty(bodyError))
		{
			await DisplayAlert("Validation Error", bodyError, "OK");
			return;
		}

		try
		{
			await _db.SaveItemAsync(_note);
			await DisplayAlert("Success", "Note saved successfully", "OK");
		}
		catch (Exception ex)
		{
			Log.Error("Failed to save note", ex);
			await DisplayAlert("Error", "Failed to save note", "OK");
		}
	}
	private async void OnShareClicked(object sender, EventArgs e)
	{
		try
		{
			// Shares the note's fields, not the entries, so text that was never assigned by Save
			// is not included.
			await Share.Default.RequestAsync(new ShareTextRequest
			{
				Text = _note.Body,
				Title = _note.Name
			});
		}
		catch (Exception ex)
		{
			Log.Error("Failed to share note", ex);
			await DisplayAlert("Error", "Failed to share note", "OK");
		}
	}
}
