/*
 * Starts the app on the home page inside a navigation stack.
 */
using ClassTracker.Pages;
namespace ClassTracker
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new NavigationPage(new PageHome());
        }
    }
}
