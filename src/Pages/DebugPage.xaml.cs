/*
 * Runs a debug screen that lists notifications from NotificationService, counts those marked
 * active or inactive, and offers buttons to send a test notification, cancel all notifications,
 * open the logs page and add a sample term, course and two assessments to the database.
 * LoadScheduledNotifications is the shared path: the constructor starts it without waiting, and
 * the refresh, reconciliation and cancel handlers run it again. Its result is kept in
 * _scheduledNotifications, which the cancel handler reads. Each event handler logs its failures
 * and shows an alert so exceptions do not escape the async void handler.
 */
namespace ClassTracker.Pages;

using ClassTracker.Models;
using Plugin.LocalNotification;

public partial class DebugPage : ContentPage
{
	/// <summary>
	/// Stays null until the first load succeeds; a failed load leaves the previous list in place,
	/// because the assignment never runs.
	/// </summary>
	private List<NotificationRequest> _scheduledNotifications;

	public DebugPage()
	{
		InitializeComponent();
		// The task is discarded, so the page can appear before the list fills in;
		// LoadScheduledNotifications reports its own errors.
		_ = LoadScheduledNotifications();
	}

	/// <summary>
	/// Saves the parent before its children, in this order, so that each child record takes the Id
	/// just given to its parent.
	/// </summary>
	private static async void PopulateTestData()
	{
		try
		{
			var db = new DatabaseService();

			var term = new Term
			{
				Name = "Fall 2021",
				StartDate = new DateTime(2021, 9, 1),
				EndDate = new DateTime(2021, 12, 1)
			};
			await db.SaveItemAsync(term);

			// SaveItemAsync's insert sets Id, so the course and the assessments below attach to
			// the records just saved.
			var course = new Course
			{
				TermId = term.Id,
				Name = "C# 101",
				StartDate = new DateTime(2021, 9, 1),
				EndDate = new DateTime(2021, 12, 1),
				InstructorName = "Jordan Sample",
				InstructorPhone = "555-010-2000",
				InstructorEmail = "jordan.sample@university.example"
			};
			await db.SaveItemAsync(course);

			var firstAssessment = new Assessment
			{
				CourseId = course.Id,
				Name = "Task 1",
				TypeId = 1,
				DueDate = new DateTime(2021, 10, 1)
			};
			await db.SaveItemAsync(firstAssessment);

			var secondAssessment = new Assessment
			{
				CourseId = course.Id,
				Name = "Task 2",
				TypeId = 2,
				DueDate = new DateTime(2021, 10, 15)
			};
			await db.SaveItemAsync(secondAssessment);
		}
		catch (Exception ex)
		{
			// This catch is the only one that sees errors from the saves, because the caller does
			// not await this method.
			Log.Error("Failed to populate test data", ex);
		}
	}

	private async void OnSendNotification(object sender, EventArgs e)
	{
		try
		{
			if (!await NotificationService.SendTestNotification())
			{
				await DisplayAlert("Error", "Failed to send test notification", "OK");
			}
		}
		catch (Exception ex)
		{
			Log.Error("Failed to send test notification", ex);
			await DisplayAlert("Error", "Failed to send test notification", "OK");
		}
	}

	private async void OnClickPopulate(object sender, EventArgs e)
	{
		try
		{
			if (await DisplayAlert("Debug", "Add test data?", "Yes", "No"))
			{
				// The call is not awaited, so the confirmation prompt is the only part this try
				// block guards.
				PopulateTestData();
			}
		}
		catch (Exception ex)
		{
			Log.Error("Failed to populate test data", ex);
			await DisplayAlert("Error", "Failed to populate test data", "OK");
		}
	}

	private async void OnViewLogsClicked(object sender, EventArgs e)
	{
		try
		{
			await Navigation.PushAsync(new LogsPage());
		}
		catch (Exception ex)
		{
			Log.Error("Failed to navigate to logs page", ex);
			await DisplayAlert("Error", "Failed to open logs", "OK");
		}
	}

	private async Task<bool> LoadScheduledNotifications()
	{
		try
		{
			// Placeholder text is shown while the service call is pending.
			NotificationCount.Text = "Loading notifications with reconciliation...";
			ReconciliationStatus.Text = "Performing automatic synchronization...";

			_scheduledNotifications = await NotificationService.GetScheduledNotifications();

			NotificationCount.Text = _scheduledNotifications.Count == 0
				? "No scheduled notifications"
				: $"{_scheduledNotifications.Count} notification(s) in database";

			int activeCount = 0;
			int inactiveCount = 0;
			foreach (var notification in _scheduledNotifications)
			{
				// Matching is by substring in Description, and Active is tested first. For
				// example, three notifications, two with "Status: Active" and one with no status,
				// give "3 notification(s)" but "Active: 2 | Inactive: 0".
				if (notification.Description.Contains("Status: Active"))
				{
					activeCount++;
				}
				else if (notification.Description.Contains("Status: Inactive"))
				{
					inactiveCount++;
				}
			}

			ReconciliationStatus.Text = $"Active: {activeCount} | Inactive: {inactiveCount}";
			NotificationsListView.ItemsSource = _scheduledNotifications;

			Log.Debug($"DebugPage loaded {_scheduledNotifications.Count} notifications (Active: {activeCount}, Inactive: {inactiveCount})");
			// True lets callers show a success alert only after the counts and list are updated.
			return true;
		}
		catch (Exception ex)
		{
			Log.Error("Failed to load scheduled notifications", ex);
			NotificationCount.Text = "Error loading notifications";
			ReconciliationStatus.Text = "Synchronization failed";
			// On failure this method shows its own alert and returns false, so callers do not show
			// a second one.
			await DisplayAlert("Error", "Failed to load scheduled notifications", "OK");
			return false;
		}
	}

	private async void OnRefreshNotifications(object sender, EventArgs e)
	{
		try
		{
			// The alert shows once the list and counts are updated, and not when the load failed.
			if (await LoadScheduledNotifications())
			{
				await DisplayAlert("Success", "Notifications list refreshed with automatic reconciliation", "OK");
			}
		}
		catch (Exception ex)
		{
			Log.Error("Failed to refresh notifications", ex);
			await DisplayAlert("Error", "Failed to refresh notifications", "OK");
		}
	}

	private async void OnForceReconciliation(object sender, EventArgs e)
	{
		try
		{
			// This goes through the same LoadScheduledNotifications call as refresh, once the user
			// dismisses this alert.
			await DisplayAlert("Force Reconciliation", "Performing forced synchronization between database and LocalNotificationCenter...", "OK");
			// The completion alert shows once the new counts appear, and not when the reload failed.
			if (await LoadScheduledNotifications())
			{
				await DisplayAlert("Success", "Forced reconciliation completed", "OK");
			}
		}
		catch (Exception ex)
		{
			Log.Error("Failed to force reconciliation", ex);
			await DisplayAlert("Error", "Failed to force reconciliation", "OK");
		}
	}

	private async void OnCancelAllNotifications(object sender, EventArgs e)
	{
		try
		{
			// The check uses the list from the last successful load, so it may not match the
			// service's current state.
			if (_scheduledNotifications == null || _scheduledNotifications.Count == 0)
			{
				await DisplayAlert("Info", "No notifications to cancel", "OK");
				return;
			}

			if (!await DisplayAlert("Confirm Cancel All", $"Are you sure you want to cancel all {_scheduledNotifications.Count} scheduled notifications?", "Yes", "No"))
			{
				return;
			}

			int cancelledCount = await NotificationService.CancelAllNotifications();
			if (cancelledCount > 0)
			{
				await DisplayAlert("Success", $"Cancelled {cancelledCount} notification(s)", "OK");
				// The list is reloaded only when something was cancelled; otherwise the shown list
				// stays as it was.
				await LoadScheduledNotifications();
			}
			else
			{
				await DisplayAlert("Info", "No notifications were cancelled", "OK");
			}
		}
		catch (Exception ex)
		{
			Log.Error("Failed to cancel all notifications", ex);
			await DisplayAlert("Error", "Failed to cancel notifications", "OK");
		}
	}
}
