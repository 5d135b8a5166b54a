// Stand-in for the Xamarin.Forms.MaskedEntry package, which no registry serves here:
// an Entry under the name InventarioPage.xaml uses, with nothing the pages don't use.
namespace Xamarin.Forms.MaskedEntry
{
    public class MaskedEntry : Entry
    {
    }
}
