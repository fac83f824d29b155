/*
 * Builds five tappable star images once, in the constructor, and keeps them in a fixed array.
 * Changes to Rating, StarImage and BlankImage all lead to UpdateStars, which repaints every star.
 * Taps go through Rate to RateCommand. The control never sets Rating itself, so a tap shows no
 * change until the bound value is updated.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// Five stars: the first Rating show StarImage, the rest BlankImage. Unless IsReadOnly, a tap
    /// on the n-th star runs RateCommand with n; Rating changes when the bound value does.
    /// </summary>
    public class RatingControl : ContentView
    {
        /// <summary>
        /// Sets both the array size and the loop bounds in the constructor and UpdateStars.
        /// </summary>
        private const int StarCount = 5;

        /// <summary>
        /// Null is drawn like 0, with all stars blank. A value above five fills all five stars; a
        /// value at or below zero fills none.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(int?), typeof(RatingControl), null, propertyChanged: (b, o, n) => ((RatingControl)b).UpdateStars());

        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(RatingControl), false);

        public static readonly BindableProperty RateCommandProperty = BindableProperty.Create(nameof(RateCommand), typeof(ICommand), typeof(RatingControl), null);

        public static readonly BindableProperty StarImageProperty = BindableProperty.Create(nameof(StarImage), typeof(ImageSource), typeof(RatingControl), null, propertyChanged: (b, o, n) => ((RatingControl)b).UpdateStars());

        public static readonly BindableProperty BlankImageProperty = BindableProperty.Create(nameof(BlankImage), typeof(ImageSource), typeof(RatingControl), null, propertyChanged: (b, o, n) => ((RatingControl)b).UpdateStars());

        public int? Rating
        {
            get => (int?)GetValue(RatingProperty);
            set => SetValue(RatingProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public ICommand RateCommand
        {
            get => (ICommand)GetValue(RateCommandProperty);
            set => SetValue(RateCommandProperty, value);
        }

        public ImageSource StarImage
        {
            get => (ImageSource)GetValue(StarImageProperty);
            set => SetValue(StarImageProperty, value);
        }

        public ImageSource BlankImage
        {
            get => (ImageSource)GetValue(BlankImageProperty);
            set => SetValue(BlankImageProperty, value);
        }

        private readonly Image[] _stars = new Image[StarCount];

        public RatingControl()
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
            for (var i = 0; i < StarCount; i++)
            {
                // Copied on each pass so each tap handler keeps its own 1-based value: index 0
                // rates 1 and index 4 rates 5.
                var value = i + 1;
                // The stars get AutomationIds star1 to star5, matching the value each one rates.
                var star = new Image { Aspect = Aspect.AspectFit, HeightRequest = 30, WidthRequest = 30, AutomationId = "star" + value };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => Rate(value);
                star.GestureRecognizers.Add(tap);
                _stars[i] = star;
                row.Children.Add(star);
            }
            // The constructor does not call UpdateStars, so the stars get images only once Rating,
            // StarImage or BlankImage changes.
            Content = row;
        }

        /// <summary>
        /// The tap is dropped when the control is read-only, when no command is bound, or when the
        /// command refuses the value.
        /// </summary>
        private void Rate(int value)
        {
            if (!IsReadOnly && RateCommand != null && RateCommand.CanExecute(value))
            {
                RateCommand.Execute(value);
            }
        }

        private void UpdateStars()
        {
            for (var i = 0; i < StarCount; i++)
            {
                // With Rating 3, stars 0 to 2 get StarImage and stars 3 and 4 get BlankImage.
                _stars[i].Source = i < (Rating ?? 0) ? StarImage : BlankImage;
            }
        }
    }
}
