using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// The app's panel frame; its look comes from its style (RoundedFrameStyle).
    /// </summary>
    public class TalsaliaFrame : Frame
    {
    }
}
