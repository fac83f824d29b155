/*
 * Code-behind for a list cell whose content lives in compiled XAML; construction only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPassesListItemView : ViewCell
    {
        public MyPassesListItemView()
        {
            InitializeComponent();
        }
    }
}
