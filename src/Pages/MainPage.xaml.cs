namespace ClassTracker.Pages;

public partial class PageHome : ContentPage
{
    public PageHome()
    {
        // Builds the page from its XAML markup; skipping it leaves the page empty.
        InitializeComponent();
    }
}
