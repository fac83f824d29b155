/*
 * Keeps a horizontal row of image dots in step with a collection and a selected index. Setting
 * ItemsSource moves the change subscription to the new collection and rebuilds the row with one
 * Image per item. Every later change notification from that collection rebuilds the row again.
 * Each rebuild ends in UpdateIndicators, which also runs on its own when Position, a size or an
 * image file changes; those changes only restyle the existing dots.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A row of dots, one per item of ItemsSource: the dot at Position shows SelectedIndicator,
    /// the others UnselectedIndicator, each IndicatorWidth by IndicatorHeight.
    /// </summary>
    public class CarouselIndicators : StackLayout
    {
        /// <summary>
        /// A new source swaps the subscription and rebuilds every dot (see OnItemsSourceChanged).
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselIndicators), null, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// Position is compared to each dot's index as is. A value below zero, or at or past the
        /// item count, leaves every dot unselected: Position 3 with three items shows three
        /// unselected dots.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0, propertyChanged: (b, o, n) => ((CarouselIndicators)b).UpdateIndicators());

        public static readonly BindableProperty IndicatorHeightProperty = BindableProperty.Create(nameof(IndicatorHeight), typeof(double), typeof(CarouselIndicators), 16d, propertyChanged: (b, o, n) => ((CarouselIndicators)b).UpdateIndicators());

        public static readonly BindableProperty IndicatorWidthProperty = BindableProperty.Create(nameof(IndicatorWidth), typeof(double), typeof(CarouselIndicators), 16d, propertyChanged: (b, o, n) => ((CarouselIndicators)b).UpdateIndicators());

        /// <summary>
        /// Both indicators are image file names. Null leaves the matching dots with no source.
        /// </summary>
        public static readonly BindableProperty SelectedIndicatorProperty = BindableProperty.Create(nameof(SelectedIndicator), typeof(string), typeof(CarouselIndicators), null, propertyChanged: (b, o, n) => ((CarouselIndicators)b).UpdateIndicators());

        public static readonly BindableProperty UnselectedIndicatorProperty = BindableProperty.Create(nameof(UnselectedIndicator), typeof(string), typeof(CarouselIndicators), null, propertyChanged: (b, o, n) => ((CarouselIndicators)b).UpdateIndicators());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public double IndicatorHeight
        {
            get => (double)GetValue(IndicatorHeightProperty);
            set => SetValue(IndicatorHeightProperty, value);
        }

        public double IndicatorWidth
        {
            get => (double)GetValue(IndicatorWidthProperty);
            set => SetValue(IndicatorWidthProperty, value);
        }

        public string SelectedIndicator
        {
            get => (string)GetValue(SelectedIndicatorProperty);
            set => SetValue(SelectedIndicatorProperty, value);
        }

        public string UnselectedIndicator
        {
            get => (string)GetValue(UnselectedIndicatorProperty);
            set => SetValue(UnselectedIndicatorProperty, value);
        }

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        /// <summary>
        /// The old collection is unsubscribed before the new one is subscribed, so a replaced
        /// collection no longer triggers rebuilds. A source that raises no change notifications,
        /// such as an array, is counted only when it is assigned.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var indicators = (CarouselIndicators)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= indicators.Items_CollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += indicators.Items_CollectionChanged;
            }
            indicators.BuildIndicators();
        }

        /// <summary>
        /// Any kind of change rebuilds the whole row, so the dot count always matches a fresh
        /// enumeration of ItemsSource.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildIndicators();
        }

        /// <summary>
        /// Items are only counted, never read. A null or empty source leaves no dots.
        /// </summary>
        private void BuildIndicators()
        {
            Children.Clear();
            if (ItemsSource != null)
            {
                foreach (var item in ItemsSource)
                {
                    Children.Add(new Image { Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center });
                }
            }
            // New dots have no size or source yet; this call gives them both.
            UpdateIndicators();
        }

        private void UpdateIndicators()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                // With three dots and Position 1, dot 1 gets SelectedIndicator, and dots 0 and 2
                // get UnselectedIndicator.
                var dot = (Image)Children[i];
                dot.WidthRequest = IndicatorWidth;
                dot.HeightRequest = IndicatorHeight;
                var file = i == Position ? SelectedIndicator : UnselectedIndicator;
                dot.Source = file == null ? null : ImageSource.FromFile(file);
            }
        }
    }
}
