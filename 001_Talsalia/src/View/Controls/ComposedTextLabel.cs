using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A label that shows InputSection: a FormattedString as formatted text, anything else as its
    /// text.
    /// </summary>
    public class ComposedTextLabel : Label
    {
        public static readonly BindableProperty InputSectionProperty = BindableProperty.Create(nameof(InputSection), typeof(object), typeof(ComposedTextLabel), null, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var label = (ComposedTextLabel)bindable;
            if (newValue is FormattedString formatted)
            {
                label.FormattedText = formatted;
            }
            else
            {
                label.FormattedText = null;
                label.Text = newValue?.ToString();
            }
        });

        public object InputSection
        {
            get => GetValue(InputSectionProperty);
            set => SetValue(InputSectionProperty, value);
        }
    }
}
