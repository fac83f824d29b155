/*
 * A XAML-backed page deriving from BindableContentPage whose constructor only builds the
 * markup-declared controls.
 */
using Talsalia.Resource;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingPage : BindableContentPage
    {

        public OnBoardingPage()
        {
            // Builds the controls declared in the page's compiled XAML; without it the page stays
            // empty.
            InitializeComponent();
            
        }
    }
}
