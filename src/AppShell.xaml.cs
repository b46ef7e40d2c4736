/*
 * Shell subclass whose layout comes from its paired XAML, loaded by InitializeComponent.
 */
using ClassTracker.Pages;

namespace ClassTracker;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
