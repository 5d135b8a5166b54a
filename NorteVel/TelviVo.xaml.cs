using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorteVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelviVo : ContentPage
	{
		public TelviVo()
		{
			// Builds the page title and centred logo declared in TelviVo.xaml.
			InitializeComponent();
		}
	}
}
