/*
 * Builds a fixed three-column grid once, in the constructor, and keeps its image and two labels in
 * private fields. Each property's change callback pushes the new value straight onto those parts,
 * so the grid is never rebuilt. The command and its parameter are read only when the row is
 * tapped. A single tap recognizer on the whole view checks CanExecute with the parameter before
 * calling Execute.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Talsalia.View.Controls
{
    /// <summary>
    /// A settings row: an icon (ImageSrc, in a column ImageColumnWidth wide), LeftText and, on the
    /// right, MiddleText. A tap on the row runs ItemSelectCommand with ItemSelectCommandParameter.
    /// </summary>
    public class SettingsMenuItem : ContentView
    {
        /// <summary>
        /// Callbacks run only when a value actually changes. A property left at its default never
        /// touches its part, and that part keeps its own default.
        /// </summary>
        public static readonly BindableProperty LeftTextProperty = BindableProperty.Create(nameof(LeftText), typeof(string), typeof(SettingsMenuItem), null, propertyChanged: (b, o, n) => ((SettingsMenuItem)b)._leftLabel.Text = (string)n);

        public static readonly BindableProperty MiddleTextProperty = BindableProperty.Create(nameof(MiddleText), typeof(string), typeof(SettingsMenuItem), null, propertyChanged: (b, o, n) => ((SettingsMenuItem)b)._middleLabel.Text = (string)n);

        /// <summary>
        /// A file name becomes a file image source; null clears the image.
        /// </summary>
        public static readonly BindableProperty ImageSrcProperty = BindableProperty.Create(nameof(ImageSrc), typeof(string), typeof(SettingsMenuItem), null, propertyChanged: (b, o, n) => ((SettingsMenuItem)b)._image.Source = n == null ? null : ImageSource.FromFile((string)n));

        /// <summary>
        /// Replaces the width of column 0 in place. The constructor created that column from the
        /// default of 30.
        /// </summary>
        public static readonly BindableProperty ImageColumnWidthProperty = BindableProperty.Create(nameof(ImageColumnWidth), typeof(GridLength), typeof(SettingsMenuItem), new GridLength(30), propertyChanged: (b, o, n) => ((SettingsMenuItem)b)._grid.ColumnDefinitions[0].Width = (GridLength)n);

        public static readonly BindableProperty ItemSelectCommandProperty = BindableProperty.Create(nameof(ItemSelectCommand), typeof(ICommand), typeof(SettingsMenuItem), null);

        public static readonly BindableProperty ItemSelectCommandParameterProperty = BindableProperty.Create(nameof(ItemSelectCommandParameter), typeof(object), typeof(SettingsMenuItem), null);

        /// <summary>
        /// One colour is applied to both labels, as FontSize below is applied to both.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SettingsMenuItem), Color.Default, propertyChanged: (b, o, n) =>
        {
            var item = (SettingsMenuItem)b;
            item._leftLabel.TextColor = (Color)n;
            item._middleLabel.TextColor = (Color)n;
        });

        /// <summary>
        /// The default -1 is never pushed, because setting no value raises no change. A later value
        /// goes to both labels.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SettingsMenuItem), -1d, propertyChanged: (b, o, n) =>
        {
            var item = (SettingsMenuItem)b;
            item._leftLabel.FontSize = (double)n;
            item._middleLabel.FontSize = (double)n;
        });

        public string LeftText
        {
            get => (string)GetValue(LeftTextProperty);
            set => SetValue(LeftTextProperty, value);
        }

        public string MiddleText
        {
            get => (string)GetValue(MiddleTextProperty);
            set => SetValue(MiddleTextProperty, value);
        }

        public string ImageSrc
        {
            get => (string)GetValue(ImageSrcProperty);
            set => SetValue(ImageSrcProperty, value);
        }

        public GridLength ImageColumnWidth
        {
            get => (GridLength)GetValue(ImageColumnWidthProperty);
            set => SetValue(ImageColumnWidthProperty, value);
        }

        public ICommand ItemSelectCommand
        {
            get => (ICommand)GetValue(ItemSelectCommandProperty);
            set => SetValue(ItemSelectCommandProperty, value);
        }

        public object ItemSelectCommandParameter
        {
            get => GetValue(ItemSelectCommandParameterProperty);
            set => SetValue(ItemSelectCommandParameterProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// The converter lets XAML give a named size as well as a number.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        private readonly Grid _grid;
        private readonly Image _image;
        private readonly Label _leftLabel;
        private readonly Label _middleLabel;

        public SettingsMenuItem()
        {
            // The 15 by 12 padding is part of the tappable area, since the recognizer sits on this
            // view.
            Padding = new Thickness(15, 12);
            BackgroundColor = Color.White;

            // The icon is requested at 20 by 20 and aligned to the start of a column that is 30
            // wide by default.
            _image = new Image { Aspect = Aspect.AspectFit, HeightRequest = 20, WidthRequest = 20, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            // The left text sits in the star column and is cut off at its tail when it does not
            // fit.
            _leftLabel = new Label { VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.TailTruncation };
            _middleLabel = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End };

            _grid = new Grid { ColumnSpacing = 10 };
            // Column 0 takes the current ImageColumnWidth, column 1 takes what remains, and column
            // 2 sizes to the middle text, so long middle text narrows the left text.
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = ImageColumnWidth });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.Children.Add(_image, 0, 0);
            _grid.Children.Add(_leftLabel, 1, 0);
            _grid.Children.Add(_middleLabel, 2, 0);
            Content = _grid;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // CanExecute gets the same parameter that Execute then receives. With no command
                // bound, a tap does nothing.
                if (ItemSelectCommand != null && ItemSelectCommand.CanExecute(ItemSelectCommandParameter))
                {
                    ItemSelectCommand.Execute(ItemSelectCommandParameter);
                }
            };
            GestureRecognizers.Add(tap);
        }
    }
}
