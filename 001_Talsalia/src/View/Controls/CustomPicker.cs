using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// The app's picker; its look comes from CustomPickerStyle.
    /// </summary>
    public class CustomPicker : Picker
    {
    }
}
