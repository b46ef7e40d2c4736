/*
 * Shows the log text in LogView, reloading it when the page is built and after the clear button
 * empties the log and records that it was cleared. Share sends the same text to the platform share
 * sheet.
 */
using ClassTracker.Pages;

namespace ClassTracker.Pages;

public partial class LogsPage : ContentPage
{
	public LogsPage()
	{
		InitializeComponent();
		Refresh();
	}
	private void OnClearLogsClicked(object sender, EventArgs e)
	{
		Log.ClearLogs();
		Log.Info("Logs cleared by user.");
		// The view is not bound to the log, so it must be reloaded by hand after any change.
		Refresh();
	}

	private void Refresh()
	{
		LogView.Text = Log.GetLogContent();
	}

	private async void OnShareClicked(object sender, EventArgs e)
	{
		try
		{
			await Share.Default.RequestAsync(new ShareTextRequest
			{
				Text = Log.GetLogContent(),
				Title = "Share Logs"
			});
		}
		catch (Exception ex)
		{
			Log.Error("Failed to share logs", ex);
			await DisplayAlert("Error", "Failed to share logs", "OK");
		}
	}
}
