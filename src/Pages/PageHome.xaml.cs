using ClassTracker.Models;
using Microsoft.Maui.Controls;
using System;

namespace ClassTracker.Pages
{
    public partial class PageHome : ContentPage
    {
        /// <summary>
        /// Each page instance opens its own DatabaseService; other pages are not shown sharing this
        /// one.
        /// </summary>
        private readonly DatabaseService _db = new DatabaseService();

        public PageHome()
        {
            InitializeComponent();
#if !DEBUG
            // Hidden in Release builds only, so a Debug build reaches the debug tools.
            DebugToolsButton.IsVisible = false;
#endif
        }

        // Refreshes data on terms list.
        private async void RefreshItems()
        {
            try
            {
                TermsListView.ItemsSource = await _db.GetItemsAsync<Term>();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load terms", ex);
                await DisplayAlert("Error", "Failed to load terms", "OK");
            }
        }

        //Refreshes items on pushing to This page
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every return to this page, so terms added or deleted on pushed pages show
            // up; async void, so this returns before loading finishes.
            RefreshItems();
        }

        //Add Term
        private async void OnAddTermClicked(object sender, EventArgs e)
        {
            try
            {
                string TermName = await DisplayPromptAsync("Add Term", "Enter term name:");
                // A cancelled prompt returns null, so cancelling lands here and shows the
                // empty-name alert too.
                if (string.IsNullOrWhiteSpace(TermName))
                {
                    await DisplayAlert("Error", "Term name cannot be empty", "OK");
                    return;
                }

                Term NewTerm = new Term { Name = TermName, };
                await _db.SaveItemAsync(NewTerm);
                // Reload after the save so the new term appears in the list.
                RefreshItems();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to add term", ex);
                await DisplayAlert("Error", "Failed to add term", "OK");
            }
        }

        //Traverse to detial of selected term.
        private async void OnTermClicked(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Clearing the selection below raises ItemSelected again with null, which this
                // check ignores.
                if (e.SelectedItem is Term SelectedTerm)
                {
                    await Navigation.PushAsync(new PageTermDetail(SelectedTerm));
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load term detail", ex);
                await DisplayAlert("Error", "Failed to load term detail", "OK");
            }
        }

        //Handles Context Action of Deleting Term
        private async void OnDeleteClicked(object sender, EventArgs e)
        {
            try
            {
                var SelectedTerm = ((MenuItem)sender).CommandParameter as Term;
             
                if (SelectedTerm != null)
                {
                    await SelectedTerm.DeleteAsync();
                }

                // Runs even when no term came from the menu item, so the list still reloads.
                RefreshItems();
            }

            catch (Exception ex)
            {
                Log.Error("Failed to delete term", ex);
                await DisplayAlert("Error", "Failed to delete term", "OK");
            }
        }

        // Hidden Debug Page
        private async void OnDebugClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DebugPage());
        }

    }
}
