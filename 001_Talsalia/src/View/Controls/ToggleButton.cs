/*
 * Makes a shadowless frame whose only content is a centred label showing Title. The styles of the
 * frame and the label are assigned from outside, through the Style properties of each.
 */
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// One choice of a ToggleButtonContainer: Title is shown, Value is what picking it selects. The
    /// container styles it and handles its taps.
    /// </summary>
    public class ToggleButton : Frame
    {
        /// <summary>
        /// Title is copied into the label on each change. Value has no callback here; its changes
        /// reach others only through PropertyChanged.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ToggleButton), null, propertyChanged: (b, o, n) => ((ToggleButton)b).TitleLabel.Text = (string)n);

        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(int), typeof(ToggleButton), 0);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Internal, so ToggleButtonContainer can set the label's Style next to the frame's.
        /// </summary>
        internal Label TitleLabel { get; }

        public ToggleButton()
        {
            HasShadow = false;
            // Filling both directions and centring the text places the title in the middle of the
            // whole frame.
            TitleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Content = TitleLabel;
        }
    }
}
