/*
 * Builds the visual cell for one booking row in a list: a ViewCell wrapping a vertical stack of a
 * two-column grid and a separator line. The left column shows the parking lot name above an
 * optional formatted price. The right column shows an info text above the end date and end time,
 * placed side by side. Every text and colour comes from a binding or a dynamic resource, so the
 * cell holds no data itself and shows whatever binding context it is given. All elements are
 * created first, then configured and nested from the inside out before the finished cell is
 * returned.
 */
using Microsoft.AppCenter.Analytics;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class MyBookingsPage : BindableContentPage
    {
        private sealed partial class ar
        {
            /// <summary>
            /// Creates a new element tree on each call, so no two rows share views. The return type
            /// is object, so a caller needing the ViewCell API must cast it.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Xamarin.Forms.ColumnDefinition columnDefinition = new Xamarin.Forms.ColumnDefinition();
                Xamarin.Forms.ColumnDefinition columnDefinition2 = new Xamarin.Forms.ColumnDefinition();
                Xamarin.Forms.RowDefinition rowDefinition = new Xamarin.Forms.RowDefinition();
                Xamarin.Forms.Label label = new Xamarin.Forms.Label();
                Xamarin.Forms.Label label2 = new Xamarin.Forms.Label();
                Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout();
                Xamarin.Forms.Label label3 = new Xamarin.Forms.Label();
                Xamarin.Forms.Label label4 = new Xamarin.Forms.Label();
                Xamarin.Forms.Label label5 = new Xamarin.Forms.Label();
                Xamarin.Forms.StackLayout stackLayout2 = new Xamarin.Forms.StackLayout();
                Xamarin.Forms.StackLayout stackLayout3 = new Xamarin.Forms.StackLayout();
                Xamarin.Forms.Grid grid = new Xamarin.Forms.Grid();
                Xamarin.Forms.BoxView boxView = new Xamarin.Forms.BoxView();
                Xamarin.Forms.StackLayout stackLayout4 = new Xamarin.Forms.StackLayout();
                Xamarin.Forms.ViewCell viewCell = new Xamarin.Forms.ViewCell();
                // Zero spacing keeps the separator flush against the grid, with no gap between a
                // row's content and its dividing line.
                stackLayout4.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                stackLayout4.Spacing = 0.0;
                grid.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                grid.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                // Thickness order is left, top, right, bottom, so the grid gets 15 on the left and
                // 10 on the other sides.
                grid.Margin = new Xamarin.Forms.Thickness(15.0, 10.0, 10.0, 10.0);
                grid.Padding = new Xamarin.Forms.Thickness(0.0);
                // Column 0 takes whatever width remains after the Auto column 1 is measured. For
                // example, in a 300-unit-wide grid whose right stack needs 90, the left stack gets
                // 210. The right-hand texts are therefore sized first, and the name and price
                // share what is left.
                columnDefinition.Width = new Xamarin.Forms.GridLength(1.0, Xamarin.Forms.GridUnitType.Star);
                grid.ColumnDefinitions.Add(columnDefinition);
                columnDefinition2.Width = Xamarin.Forms.GridLength.Auto;
                grid.ColumnDefinitions.Add(columnDefinition2);
                rowDefinition.Height = new Xamarin.Forms.GridLength(1.0, Xamarin.Forms.GridUnitType.Star);
                grid.RowDefinitions.Add(rowDefinition);
                stackLayout.Spacing = 0.0;
                Xamarin.Forms.Grid.SetColumn(stackLayout, 0);
                Xamarin.Forms.Grid.SetRow(stackLayout, 0);
                stackLayout.VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;
                Xamarin.Forms.Grid.SetColumn(label, 0);
                Xamarin.Forms.Grid.SetRow(label, 0);

                label.SetBinding(Xamarin.Forms.Label.TextProperty, "ParkingLotName");
                label.FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Small, typeof(Xamarin.Forms.Label));
                label.VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;
                label.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                stackLayout.Children.Add(label);

                label2.FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Micro, typeof(Xamarin.Forms.Label));
                label2.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                label2.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
                label2.VerticalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label2.LineBreakMode = Xamarin.Forms.LineBreakMode.NoWrap;
                // When IsPriceVisible is false, the price label is hidden and takes no room in the
                // stack, so the lot name sits alone, centred vertically.
                label2.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "IsPriceVisible");
                // A dynamic resource is looked up by key at runtime and re-applied if that
                // resource changes, so the text colour follows the app's resource dictionaries.
                label2.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "FormLabelColor");
                // N0 formats with group separators and no decimals under the current culture, so
                // 12500.4 shows as "12,500 Ft" under an English culture. The value is rounded, not
                // truncated.
                label2.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("TotalGrossPrice", stringFormat: "{0:N0} Ft"));
                stackLayout.Children.Add(label2);
                grid.Children.Add(stackLayout);

                stackLayout2.Spacing = 0.0;
                Xamarin.Forms.Grid.SetColumn(stackLayout2, 1);
                Xamarin.Forms.Grid.SetRow(stackLayout2, 0);
                stackLayout2.VerticalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;

                label3.FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Small, typeof(Xamarin.Forms.Label));
                label3.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                label3.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label3.VerticalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label3.LineBreakMode = Xamarin.Forms.LineBreakMode.NoWrap;
                label3.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "FormLabelColor");
                label3.SetBinding(Xamarin.Forms.Label.TextProperty, "Info");
                stackLayout2.Children.Add(label3);

                // A horizontal stack puts the end date and end time on one line. EndAndExpand
                // pushes that pair to the right edge, in line with the right-aligned info text
                // above.
                stackLayout3.Orientation = Xamarin.Forms.StackOrientation.Horizontal;
                stackLayout3.HorizontalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand;

                label4.FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Micro, typeof(Xamarin.Forms.Label));
                label4.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                label4.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label4.VerticalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label4.LineBreakMode = Xamarin.Forms.LineBreakMode.NoWrap;
                label4.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "FormLabelColor");
                label4.SetBinding(Xamarin.Forms.Label.TextProperty, "EndDateString");
                stackLayout3.Children.Add(label4);

                label5.SetBinding(Xamarin.Forms.Label.TextProperty, "EndTimeString");
                label5.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                label5.FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Micro, typeof(Xamarin.Forms.Label));
                label5.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label5.VerticalTextAlignment = Xamarin.Forms.TextAlignment.End;
                label5.LineBreakMode = Xamarin.Forms.LineBreakMode.NoWrap;
                label5.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "FormLabelColor");
                stackLayout3.Children.Add(label5);
                stackLayout2.Children.Add(stackLayout3);
                grid.Children.Add(stackLayout2);
                stackLayout4.Children.Add(grid);

                // The separator's size and colour come entirely from the FormSeparator style,
                // since the BoxView sets none of them itself.
                boxView.SetDynamicResource(Xamarin.Forms.VisualElement.StyleProperty, "FormSeparator");
                stackLayout4.Children.Add(boxView);
                // The outer stack becomes the cell's content. The bindings above resolve only once
                // the cell receives a binding context for its row.
                viewCell.View = stackLayout4;
                return viewCell;
            }
        }
    }
}
