/*
 * Code-behind for a list cell whose layout and bindings all come from its compiled XAML; the
 * constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishedChargingProcessListItemView : ViewCell
    {
        public FinishedChargingProcessListItemView()
        {
            InitializeComponent();
        }
    }
}
