/*
 * Loads the app's XAML, switches the starting thread's UI culture to invariant, then shows
 * MainPage inside a navigation stack.
 */
namespace galnotix;

public partial class App : Microsoft.Maui.Controls.Application
{
   
    public App()
    {
        InitializeComponent();

        // Setting the culture to InvariantCulture
        System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
        // NavigationPage makes MainPage the root page, so other pages can be pushed on top of it.
        MainPage = new Microsoft.Maui.Controls.NavigationPage(new MainPage());
    }
}
