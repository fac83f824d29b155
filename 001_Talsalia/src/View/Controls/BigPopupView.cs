using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A large frame shown over a page as a popup; its content is usually a ScrollView.
    /// </summary>
    public class BigPopupView : Frame
    {
    }
}
