/*
 * Options are added to Children, and every change to that collection rebuilds a row of tappable
 * labels, one per option. Changes to a colour, the font size, IsEnabled or SelectedSegment restyle
 * the existing labels without rebuilding them. A tap goes through Select, which sets
 * SelectedSegment (bound two-way) and then raises ValueChanged with both indices. Setting
 * SelectedSegment from code or from a binding restyles the labels but raises no event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// One choice of a SegmentedControl.
    /// </summary>
    public class SegmentedControlOption : Xamarin.Forms.View
    {
        /// <summary>
        /// Text is copied into its label only when the Children collection changes. Changing Text
        /// afterwards does not update the label.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    /// <summary>
    /// The segment a SegmentedControl moved to, and the one it left.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are indices into Children.
        /// </summary>
        public int OldValue { get; set; }
        public int NewValue { get; set; }
    }

    /// <summary>
    /// A row of segments, one per option in Children, of which SelectedSegment is chosen: it is
    /// filled with TintColor and its text drawn in SelectedTextColor, the others show TintColor
    /// text (DisabledColor while the control is disabled). A tap on another segment selects it and
    /// raises ValueChanged.
    /// </summary>
    public class SegmentedControl : ContentView
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Blue, propertyChanged: (b, o, n) => ((SegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.White, propertyChanged: (b, o, n) => ((SegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty DisabledColorProperty = BindableProperty.Create(nameof(DisabledColor), typeof(Color), typeof(SegmentedControl), Color.Gray, propertyChanged: (b, o, n) => ((SegmentedControl)b).UpdateSegments());

        /// <summary>
        /// Zero or below, including the default -1, leaves each label's own font size as it is.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(float), typeof(SegmentedControl), -1f, propertyChanged: (b, o, n) => ((SegmentedControl)b).UpdateSegments());

        /// <summary>
        /// The value is not clamped, so an index outside 0 to Children.Count - 1 leaves every
        /// segment unselected.
        /// </summary>
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SegmentedControl)b).UpdateSegments());

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public Color SelectedTextColor
        {
            get => (Color)GetValue(SelectedTextColorProperty);
            set => SetValue(SelectedTextColorProperty, value);
        }

        public Color DisabledColor
        {
            get => (Color)GetValue(DisabledColorProperty);
            set => SetValue(DisabledColorProperty, value);
        }

        public float FontSize
        {
            get => (float)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public int SelectedSegment
        {
            get => (int)GetValue(SelectedSegmentProperty);
            set => SetValue(SelectedSegmentProperty, value);
        }

        /// <summary>
        /// Holds the option objects only; the labels in _row are what is displayed for them.
        /// </summary>
        public ObservableCollection<SegmentedControlOption> Children { get; } = new ObservableCollection<SegmentedControlOption>();

        private readonly StackLayout _row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public SegmentedControl()
        {
            Content = _row;
            Children.CollectionChanged += Children_CollectionChanged;
        }

        /// <summary>
        /// IsEnabled has no callback in this class, so this override catches its change and
        /// restyles every segment.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                UpdateSegments();
            }
        }

        /// <summary>
        /// Every label is rebuilt from scratch on any add, remove, replace or reset, so label i
        /// always matches option i.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _row.Children.Clear();
            for (var i = 0; i < Children.Count; i++)
            {
                // Copied so each handler keeps its own index, not the loop variable's last value.
                var index = i;
                var segment = new Label { Text = Children[i].Text, Padding = new Thickness(10, 4), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, a) => Select(index);
                segment.GestureRecognizers.Add(tap);
                _row.Children.Add(segment);
            }
            UpdateSegments();
        }

        private void Select(int index)
        {
            // A tap while disabled, or on the segment already selected, changes nothing and raises
            // no event.
            if (!IsEnabled || index == SelectedSegment)
            {
                return;
            }

            // The old index is read before the set, because setting SelectedSegment restyles at
            // once through its callback.
            var old = SelectedSegment;
            SelectedSegment = index;
            ValueChanged?.Invoke(this, new ValueChangedEventArgs { OldValue = old, NewValue = index });
        }

        private void UpdateSegments()
        {
            for (var i = 0; i < _row.Children.Count; i++)
            {
                var segment = (Label)_row.Children[i];
                // With TintColor blue and SelectedTextColor white, the selected label gets a blue
                // background and white text, and each other label gets a transparent background
                // and blue text. While disabled, DisabledColor takes the place of blue.
                var color = IsEnabled ? TintColor : DisabledColor;
                var selected = i == SelectedSegment;
                segment.BackgroundColor = selected ? color : Color.Transparent;
                segment.TextColor = selected ? SelectedTextColor : color;
                if (FontSize > 0)
                {
                    segment.FontSize = FontSize;
                }
            }
        }
    }
}
