/*
 * Code-behind for a list cell defined wholly in compiled XAML; its constructor only loads that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryItemView : ViewCell
    {
        public HistoryItemView()
        {
            InitializeComponent();
        }
    }
}
