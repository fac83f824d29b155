/*
 * Draws one horizontal row per item, holding a mark label and a text label, and keeps the marks in
 * step with SelectedIndex. BuildChoices rebuilds every row when the source is replaced or an
 * observable source changes. UpdateChoices only restyles the existing rows and runs on every
 * change of selection, color or font size. A tap writes its row's index to SelectedIndex, and the
 * two-way binding carries it back to the source.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A group of radio choices, one per item of ItemsSource (shown by its text). SelectedIndex is
    /// the position of the chosen item, two-way; a tap on a choice selects it.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        /// Characters placed in the mark label of the chosen row and of every other row.
        /// </summary>
        private const string SelectedMark = "\u25C9";
        private const string UnselectedMark = "\u25CB";

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(BindableRadioGroup), null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// The default of -1 matches no row, so a new group shows nothing chosen.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(BindableRadioGroup), -1, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((BindableRadioGroup)b).UpdateChoices());

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BindableRadioGroup), Color.Default, propertyChanged: (b, o, n) => ((BindableRadioGroup)b).UpdateChoices());

        /// <summary>
        /// The default of -1 means the labels keep their own font size, because UpdateChoices
        /// applies only positive values.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BindableRadioGroup), -1d, propertyChanged: (b, o, n) => ((BindableRadioGroup)b).UpdateChoices());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// The converter lets XAML give named sizes such as "Large" as well as numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var group = (BindableRadioGroup)bindable;
            // Unhooks from the replaced collection so that its later changes no longer rebuild
            // this group.
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= group.Items_CollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += group.Items_CollectionChanged;
            }
            // Rebuilds in every case; a null source leaves the group empty.
            group.BuildChoices();
        }

        /// <summary>
        /// Any change, whether add, remove or reset, rebuilds every row. SelectedIndex is kept as a
        /// position: with index 2 and an item inserted at 0, the mark stays on the third row, which
        /// now shows a different item.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildChoices();
        }

        private void BuildChoices()
        {
            // Old rows are removed first, so rows never pile up across rebuilds.
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            var index = 0;
            foreach (var item in ItemsSource)
            {
                // Copies the counter for each row so that each tap handler captures its own index.
                // Capturing index itself would give every row the final count.
                var choiceIndex = index++;
                var choice = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 8, Padding = new Thickness(0, 5) };
                // The mark label must stay the first child, because UpdateChoices reads the
                // children by position.
                choice.Children.Add(new Label { VerticalTextAlignment = TextAlignment.Center });
                // A null item shows as empty text.
                choice.Children.Add(new Label { Text = item?.ToString(), VerticalTextAlignment = TextAlignment.Center });
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectedIndex = choiceIndex;
                choice.GestureRecognizers.Add(tap);
                Children.Add(choice);
            }
            // New rows get their marks, colors and sizes at once, without waiting for a property
            // change.
            UpdateChoices();
        }

        private void UpdateChoices()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                // Skips any child that does not have the two-label shape built by BuildChoices.
                if (Children[i] is StackLayout choice && choice.Children.Count == 2)
                {
                    var mark = (Label)choice.Children[0];
                    var text = (Label)choice.Children[1];
                    // With SelectedIndex 1, only the second row gets the chosen mark; -1 or an
                    // index past the last row marks no row.
                    mark.Text = i == SelectedIndex ? SelectedMark : UnselectedMark;
                    mark.TextColor = TextColor;
                    text.TextColor = TextColor;
                    // A value that is not positive, including the -1 default, leaves the label
                    // sizes untouched. Setting -1 after a positive size does not undo that size.
                    if (FontSize > 0)
                    {
                        mark.FontSize = FontSize;
                        text.FontSize = FontSize;
                    }
                }
            }
        }
    }
}
