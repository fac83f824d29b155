using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// An entry that can ask the platform for a Done button above the keyboard (iOS keyboards have
    /// no return key for some layouts); other platforms show their own.
    /// </summary>
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty ShowDoneButtonProperty = BindableProperty.Create(nameof(ShowDoneButton), typeof(bool), typeof(CustomEntry), false);

        public bool ShowDoneButton
        {
            get => (bool)GetValue(ShowDoneButtonProperty);
            set => SetValue(ShowDoneButtonProperty, value);
        }
    }
}
