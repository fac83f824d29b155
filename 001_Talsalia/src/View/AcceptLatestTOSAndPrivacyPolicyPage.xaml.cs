/*
 * Compiled-XAML page whose code only loads its layout and blocks leaving via back.
 */
using Talsalia.Messages;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptLatestTOSAndPrivacyPolicyPage : ContentPage
    {
        public AcceptLatestTOSAndPrivacyPolicyPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returning true consumes the back press, so the page stays shown.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
