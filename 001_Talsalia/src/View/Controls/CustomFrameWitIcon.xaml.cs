/*
 * A frame control that shows a text message next to an image, with four bindable properties for
 * the text, the image source, the text colour and the font size. Each property's change callback
 * copies the new value into the child elements MessageLabel and Image, which InitializeComponent
 * creates from the markup. The CLR properties only read and write these bindable properties, so
 * any change runs the matching callback.
 */
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    public partial class CustomFrameWithIcon : ExtendedFrame
    {

        //данные, отображаемые во фрейме
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(CustomFrameWithIcon), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            // The callback runs only when the bindable is this control, and it writes the message
            // text into the label; a null value clears the text.
            CustomFrameWithIcon frame = bindable as CustomFrameWithIcon;
            if (frame != null && oldValue != newValue)
                frame.MessageLabel.Text = newValue?.ToString();
        });

        //изображение, отображаемое во фрейме
        public static readonly BindableProperty ImageSrcProperty = BindableProperty.Create(nameof(ImageSrc), typeof(string), typeof(CustomFrameWithIcon), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            CustomFrameWithIcon frame = bindable as CustomFrameWithIcon;
            if (frame != null && oldValue != newValue)
                frame.Image.Source = (newValue?.ToString());
        });

        //цвет текста
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CustomFrameWithIcon), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            CustomFrameWithIcon frame = bindable as CustomFrameWithIcon;
            if (frame != null && oldValue != newValue)
                frame.MessageLabel.TextColor = (Color) newValue;
        });

        //размер шрифта для текста
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(CustomFrameWithIcon), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            CustomFrameWithIcon frame = bindable as CustomFrameWithIcon;
            if (frame != null && oldValue != newValue)
                frame.MessageLabel.FontSize = (double) newValue;
        });



        //свойства прикрепленные к свойствам, привязанным ранее
        public string Message
        {
            // Reads and writes go through the bindable property, so bindings and direct
            // assignments share one stored value and trigger the same callback.
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public string ImageSrc
        {
            get => (string)GetValue(ImageSrcProperty);
            set => SetValue(ImageSrcProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// The converter lets markup give named sizes such as "Large" as well as numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public CustomFrameWithIcon()
        {
            // Creates MessageLabel and Image; it must run before any property callback, since
            // every callback writes to those elements.
            InitializeComponent();
        }
    }
}
