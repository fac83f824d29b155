using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Talsalia.Behaviors
{
    /// <summary>
    /// Removes from an entry's text every character that InValidTextRegExp matches, as it is typed
    /// or set. With no expression the text is left alone.
    /// </summary>
    public class EntryCharFilterBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty InValidTextRegExpProperty = BindableProperty.Create(nameof(InValidTextRegExp), typeof(string), typeof(EntryCharFilterBehavior), null);

        public string InValidTextRegExp
        {
            get => (string)GetValue(InValidTextRegExpProperty);
            set => SetValue(InValidTextRegExpProperty, value);
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += Entry_TextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= Entry_TextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrEmpty(InValidTextRegExp))
            {
                return;
            }

            var filtered = Regex.Replace(e.NewTextValue, InValidTextRegExp, string.Empty);
            if (filtered != e.NewTextValue)
            {
                // Setting the text raises TextChanged again, with nothing left to remove.
                ((Entry)sender).Text = filtered;
            }
        }
    }
}
