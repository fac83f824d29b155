/*
 * Builds in code the row template for a list of bookings, using Xamarin.Forms. Each row is a
 * ViewCell. It holds a grid with a clock icon, the zone code and name, and a right-aligned block
 * showing a parking label, the start date and the start time, with a separator below. Row content
 * comes from bindings to the item's IsRunning, ZoneCode, Name, StartDateString and StartTimeString
 * properties. Colors, a converter and a style are fetched by key through FindStaticResource, which
 * checks page resources before application resources and throws if neither has the key.
 */
using System.Collections.Generic;

using GalaSoft.MvvmLight.Ioc;
using Talsalia.Converters;
using Talsalia.View;
using Talsalia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class MyBookingsPage : global::Talsalia.View.BindableContentPage
    {
        /// <summary>
        /// Every read of this property returns a new DataTemplate. The lambda runs each time the
        /// list needs a cell, so each row gets its own view tree and repeats its resource lookups.
        /// </summary>
        private DataTemplate BookingListTemplate
        {
            get
            {
                return new DataTemplate(() =>
                {
                    var bookingCell = new ViewCell();

                    var rootLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0D
                    };

                    var bookingGrid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0D),
                        Padding = new Thickness(10D),
                        ColumnSpacing = 0D
                    };
                    // The row background follows the item's IsRunning value, mapped through the
                    // converter stored under that key. The cast fails if the resource is not an
                    // IValueConverter. A missing key throws KeyNotFoundException when a cell is
                    // built, not when the page loads.
                    bookingGrid.SetBinding(VisualElement.BackgroundColorProperty,
                        new Binding("IsRunning", converter: (IValueConverter)FindStaticResource("InProgressBackgroundColorConverter")));
                    // The icon and time columns size to their content. The star column between
                    // them takes whatever width is left, so long zone names squeeze only the
                    // middle column.
                    bookingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    bookingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1D, GridUnitType.Star) });
                    bookingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    bookingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1D, GridUnitType.Star) });

                    var clockImage = new Image
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 24D,
                        WidthRequest = 24D,
                        Margin = new Thickness(0D, 0D, 10D, 0D),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Source = ImageSource.FromFile("clock_icon.png")
                    };
                    // Column 0 and row 0 are the defaults already, but setting them keeps the
                    // placement explicit next to the other children.
                    Grid.SetColumn(clockImage, 0);
                    Grid.SetRow(clockImage, 0);
                    bookingGrid.Children.Add(clockImage);

                    var zoneLayout = new StackLayout
                    {
                        Spacing = 0D,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // The zone stack is added to the grid only after its children are filled in,
                    // so the grid receives a complete subtree.
                    Grid.SetColumn(zoneLayout, 1);
                    Grid.SetRow(zoneLayout, 0);

                    var zoneCodeLabel = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    };
                    zoneCodeLabel.SetBinding(Label.TextProperty, "ZoneCode");
                    zoneLayout.Children.Add(zoneCodeLabel);

                    // The name sits in its own nested stack so its 2-unit top padding separates it
                    // from the zone code without changing the outer stack's zero spacing.
                    var nameLayout = new StackLayout
                    {
                        Spacing = 2D,
                        Padding = new Thickness(0D, 2D, 0D, 0D)
                    };

                    var nameLabel = new Label
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        TextColor = (Color)FindStaticResource("FormLabelColor")
                    };
                    nameLabel.SetBinding(Label.TextProperty, "Name");
                    nameLayout.Children.Add(nameLabel);

                    zoneLayout.Children.Add(nameLayout);
                    bookingGrid.Children.Add(zoneLayout);

                    // The 155-unit width request keeps the time block the same width from row to
                    // row, whatever length its texts have.
                    var timeGrid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        RowSpacing = 0D,
                        ColumnSpacing = 2D,
                        Margin = new Thickness(0D),
                        WidthRequest = 155D
                    };
                    // No row is set, so the time block takes row 0 of the booking grid, the only
                    // row defined.
                    Grid.SetColumn(timeGrid, 2);
                    // This grid has a single column, so the star weight of 50 only matters
                    // relative to other star columns. Here it simply fills the requested width.
                    timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50D, GridUnitType.Star) });
                    // Three auto-height rows stack, top to bottom, the parking label (row 0), the
                    // date (row 1) and the time (row 2).
                    timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var streetParkingLabel = new Label
                    {
                        Margin = new Thickness(0D),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.End,
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = (Color)FindStaticResource("FormLabelColor"),
                        Text = global::Talsalia.Resource.TalsaliaResources.StreetParkingLabelText
                    };
                    Grid.SetColumn(streetParkingLabel, 0);
                    Grid.SetRow(streetParkingLabel, 0);
                    timeGrid.Children.Add(streetParkingLabel);

                    var startDateLabel = new Label
                    {
                        Margin = new Thickness(0D),
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.End,
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = (Color)FindStaticResource("FormLabelColor")
                    };
                    startDateLabel.SetBinding(Label.TextProperty, "StartDateString");
                    Grid.SetColumn(startDateLabel, 0);
                    Grid.SetRow(startDateLabel, 1);
                    timeGrid.Children.Add(startDateLabel);

                    var startTimeLabel = new Label
                    {
                        Margin = new Thickness(0D),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.End,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = (Color)FindStaticResource("TalsaliaPurpleColor")
                    };
                    startTimeLabel.SetBinding(Label.TextProperty, "StartTimeString");
                    Grid.SetColumn(startTimeLabel, 0);
                    Grid.SetRow(startTimeLabel, 2);
                    timeGrid.Children.Add(startTimeLabel);

                    bookingGrid.Children.Add(timeGrid);
                    rootLayout.Children.Add(bookingGrid);

                    // The separator follows the grid in a stack with zero spacing, so it sits
                    // directly under each row's content.
                    var separator = new BoxView
                    {
                        Style = (Style)FindStaticResource("FormSeparator")
                    };
                    rootLayout.Children.Add(separator);

                    // The whole stack becomes the cell's view. The factory returns a fresh cell on
                    // each call, so no views are shared between rows.
                    bookingCell.View = rootLayout;
                    return bookingCell;
                });
            }
        }

        /// <summary>
        /// Looks up a resource by key in a set order. The page's own dictionary comes first, then
        /// the application's. If both define "FormLabelColor", the page's value wins.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            // Resources may be null on a page that declares none, so it is checked before
            // TryGetValue.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // The exception carries the missing key as its message, which makes a misspelled
            // resource name easy to trace.
            throw new KeyNotFoundException(key);
        }
    }
}
