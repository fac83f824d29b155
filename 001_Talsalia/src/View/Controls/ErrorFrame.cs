using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A warning frame: Message in red beside a warning icon, with a red outline.
    /// </summary>
    public class ErrorFrame : CustomFrameWithIcon
    {
        public ErrorFrame()
        {
            ImageSrc = "warning_big_icon.png";
            SetDynamicResource(BorderColorProperty, "TalsaliaRedColor");
            SetDynamicResource(TextColorProperty, "TalsaliaRedColor");
        }
    }
}
