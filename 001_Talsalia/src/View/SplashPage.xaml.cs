using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    /// <summary>
    /// The first page shown while the app starts up (server check, version check, sign-in); App
    /// replaces it with the start page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashPage : ContentPage
    {
        public SplashPage()
        {
            InitializeComponent();
        }
    }
}
