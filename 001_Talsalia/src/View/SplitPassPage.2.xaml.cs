/*
 * Holds the runtime XAML-loading path for SplitPassPage, which parses the page's XAML and applies
 * it to this instance.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("View\\SplitPassPage.xaml")]
    public partial class SplitPassPage : ContentPage
    {
        private void __InitComponentRuntime()
        {

            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Talsalia.View.SplitPassPage));
        }
    }
}
