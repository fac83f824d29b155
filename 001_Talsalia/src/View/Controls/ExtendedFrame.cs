using System.Linq;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A frame whose outline (OutlineColor) is drawn BorderWidth wide.
    /// </summary>
    public class ExtendedFrame : Frame
    {
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(float), typeof(ExtendedFrame), 1f);

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        /// <summary>
        /// False when a tap command on the frame would refuse to run, so a press effect is not
        /// shown for a tap that does nothing. A frame with no tap command gives true.
        /// </summary>
        public bool CanExecuteGestureCommand()
        {
            return !GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command != null && !t.Command.CanExecute(t.CommandParameter));
        }
    }
}
