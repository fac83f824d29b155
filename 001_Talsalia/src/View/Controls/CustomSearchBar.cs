/*
 * Declares the bar tint, bar style and search bar style as bindable properties with defaults.
 * Nothing in this class reads them or reacts when they change; a new value is only stored.
 */
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A search bar with the bar styling iOS offers (tint, bar style, search bar style); other
    /// platforms keep their own look.
    /// </summary>
    public class CustomSearchBar : SearchBar
    {
        /// <summary>
        /// Values for BarStyle, which starts at Default.
        /// </summary>
        public enum BarStyles
        {
            Default,
            Black
        }

        /// <summary>
        /// Values for SearchBarStyle, which starts at Default.
        /// </summary>
        public enum SearchBarStyles
        {
            Default,
            Prominent,
            Minimal
        }

        /// <summary>
        /// Color.Default is the starting tint. The property has no change callback, like the other
        /// two.
        /// </summary>
        public static readonly BindableProperty BarTintColorProperty = BindableProperty.Create(nameof(BarTintColor), typeof(Color), typeof(CustomSearchBar), Color.Default);

        public static readonly BindableProperty BarStyleProperty = BindableProperty.Create(nameof(BarStyle), typeof(BarStyles), typeof(CustomSearchBar), BarStyles.Default);

        public static readonly BindableProperty SearchBarStyleProperty = BindableProperty.Create(nameof(SearchBarStyle), typeof(SearchBarStyles), typeof(CustomSearchBar), SearchBarStyles.Default);

        public Color BarTintColor
        {
            get => (Color)GetValue(BarTintColorProperty);
            set => SetValue(BarTintColorProperty, value);
        }

        public BarStyles BarStyle
        {
            get => (BarStyles)GetValue(BarStyleProperty);
            set => SetValue(BarStyleProperty, value);
        }

        public SearchBarStyles SearchBarStyle
        {
            get => (SearchBarStyles)GetValue(SearchBarStyleProperty);
            set => SetValue(SearchBarStyleProperty, value);
        }
    }
}
