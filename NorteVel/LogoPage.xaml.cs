using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorteVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoPage : ContentPage
	{
		public LogoPage()
		{
			// Builds the page title and centred logo declared in LogoPage.xaml.
			InitializeComponent();
		}
	}
}
