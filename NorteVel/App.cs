/*
 * Opens the app on MainPage wrapped in a NavigationPage, so pages can be pushed.
 */
using Xamarin.Forms;

namespace NorteVel
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
