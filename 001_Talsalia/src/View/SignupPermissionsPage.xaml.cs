/*
 * Page whose layout comes from paired XAML, compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPermissionsPage : BindableContentPage
    {
        public SignupPermissionsPage()
        {
            // Builds the XAML-declared controls; they don't exist before this runs.
            this.InitializeComponent();
        }
    }
}
