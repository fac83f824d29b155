/*
 * Builds, entirely in code, the cell shown for each booking in a list: a one-row, two-column grid
 * with zone info and gross price on the left and a fixed caption with end date and time on the
 * right, followed by a separator line. The nested template class has a single method that creates
 * a fresh ViewCell on every call, so rows share no views. All changing text comes from bindings on
 * the cell's binding context, while colors and the separator style are looked up in application
 * resources as the cell is built.
 */
using Talsalia.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBookingsPage : BindableContentPage
    {
        /// <summary>
        /// Holds no state and only groups the cell-building code inside the page class.
        /// </summary>
        private sealed class BookingItemTemplate
        {
            /// <summary>
            /// Returns object rather than ViewCell, which matches the Func&lt;object&gt; shape a
            /// DataTemplate constructor accepts; each call builds a complete new view tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The star column takes whatever width the auto column leaves. In a 360-wide row
                // the margins remove 25, so if the right-hand content measures 120 the left column
                // gets 215.
                ColumnDefinition colDefPrice = new ColumnDefinition();
                colDefPrice.Width = new GridLength(1, GridUnitType.Star);

                ColumnDefinition colDef = new ColumnDefinition();
                colDef.Width = new GridLength(1, GridUnitType.Auto);

                RowDefinition rowDef = new RowDefinition();
                rowDef.Height = new GridLength(1, GridUnitType.Star);

                // The left margin of 15, against 10 elsewhere, indents the content slightly from
                // the row edge.
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(15, 10, 10, 10),
                    Padding = new Thickness(0)
                };

                grid.ColumnDefinitions.Add(colDefPrice);
                grid.ColumnDefinitions.Add(colDef);
                grid.RowDefinitions.Add(rowDef); 

                // Left column holds the zone text on top and the price underneath, vertically
                // centered as a pair.
                StackLayout stackLayout0 = new StackLayout()
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(stackLayout0, 0);
                Grid.SetRow(stackLayout0, 0);

                Label parklingIdFirstRow = new Label();
                Grid.SetColumn(parklingIdFirstRow, 0);
                Grid.SetRow(parklingIdFirstRow, 0);
                // The path is resolved against the cell's binding context, so an item without
                // ZoneInfo leaves the label empty rather than failing.
                parklingIdFirstRow.SetBinding(Label.TextProperty, new Binding("ZoneInfo"));
                parklingIdFirstRow.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));              
                parklingIdFirstRow.VerticalOptions = LayoutOptions.CenterAndExpand;
                parklingIdFirstRow.VerticalTextAlignment = TextAlignment.Center;
                stackLayout0.Children.Add(parklingIdFirstRow);

                // The resource lookup throws when the cell is built if FormLabelColor is missing
                // or is not a Color.
                Label streetLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"]

                };
                // N0 rounds to whole units and adds group separators from the current culture, so
                // 12345.6 shows as "12,346 Ft" under an English culture.
                streetLabel.SetBinding(Label.TextProperty, "TotalGrossPrice", stringFormat: "{0:N0} Ft");

                stackLayout0.Children.Add(streetLabel);
                grid.Children.Add(stackLayout0);

                StackLayout stackLayout1 = new StackLayout()
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(stackLayout1, 1);
                Grid.SetRow(stackLayout1, 0);

                // Caption text is static, taken from the localized resources rather than bound.
                Label parkingEndLabel = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"],
                    Text = TalsaliaResources.StreetParkingLabelText
                };
                stackLayout1.Children.Add(parkingEndLabel);

                // Date and time sit side by side, pushed to the right edge under the caption.
                StackLayout stackLayout2 = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };

                Label endDate = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"]
                };
                // Date and time are bound as ready-made strings, so their formatting is left to
                // the bound item.
                endDate.SetBinding(Label.TextProperty, new Binding("EndDateString"));


                stackLayout2.Children.Add(endDate);

                Label endTime = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)Application.Current.Resources["FormLabelColor"]
                };
                endTime.SetBinding(Label.TextProperty, new Binding("EndTimeString"));
                stackLayout2.Children.Add(endTime);

                stackLayout1.Children.Add(stackLayout2);
                grid.Children.Add(stackLayout1);

                // Wraps the grid so the separator can be stacked directly beneath it with no gap.
                StackLayout mainStackLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };

                mainStackLayout.Children.Add(grid);

                // The cast fails at build time if FormSeparator is missing or is not a Style.
                mainStackLayout.Children.Add(new BoxView { Style = (Style)App.Current.Resources["FormSeparator"] });

                // The outer stack, grid plus separator, becomes the cell's view.
                return new ViewCell { View = mainStackLayout };
            }
        }
    }
}
