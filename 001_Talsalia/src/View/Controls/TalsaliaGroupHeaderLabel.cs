/*
 * Sets a header label's font size, weight and padding once, and links its text colour to a
 * resource key chosen by LabelColorStyle.
 */
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A list group header: bold small text on a light band, in the brand purple or, with
    /// LabelColorStyle Gray, in grey.
    /// </summary>
    public class TalsaliaGroupHeaderLabel : Label
    {
        public enum LabelColorStyles
        {
            Default,
            Gray
        }

        /// <summary>
        /// Every change relinks the colour, so switching the style at run time recolours the label.
        /// </summary>
        public static readonly BindableProperty LabelColorStyleProperty = BindableProperty.Create(nameof(LabelColorStyle), typeof(LabelColorStyles), typeof(TalsaliaGroupHeaderLabel), LabelColorStyles.Default, propertyChanged: (b, o, n) => ((TalsaliaGroupHeaderLabel)b).ApplyColorStyle());

        public LabelColorStyles LabelColorStyle
        {
            get => (LabelColorStyles)GetValue(LabelColorStyleProperty);
            set => SetValue(LabelColorStyleProperty, value);
        }

        public TalsaliaGroupHeaderLabel()
        {
            // The small named size is looked up for Label on the current platform.
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            FontAttributes = FontAttributes.Bold;
            Padding = new Thickness(15, 15, 15, 5);
            ApplyColorStyle();
        }

        private void ApplyColorStyle()
        {
            // As a dynamic resource, the colour follows a later replacement of that key's value.
            // Any style other than Gray uses the purple key.
            SetDynamicResource(TextColorProperty, LabelColorStyle == LabelColorStyles.Gray ? "TalsaliaGreyColor" : "TalsaliaPurpleColor");
        }
    }
}
