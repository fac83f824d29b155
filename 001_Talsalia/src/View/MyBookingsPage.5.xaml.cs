/*
 * Builds, in code, the visual tree for one row of a bookings list and looks up the resources that
 * row needs. LoadDataTemplate creates every element up front, then sets properties and bindings
 * and nests children from the inside out, finishing with a ViewCell. The cell is a vertical stack
 * holding a bordered grid and a separator, and the grid shows an icon, the lot name and address,
 * and the start and end date and time. Resource keys for converters, colours and the separator
 * style go through FindResource, which reads the shared parentValues field first and the
 * application resources second.
 */
using Talsalia.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Talsalia.View
{
    public partial class MyBookingsPage : BindableContentPage
    {
        private sealed partial class aq
        {
            /// <summary>
            /// Each call returns a brand-new ViewCell whose tree shares no element with any earlier
            /// call, so every row gets its own controls. Binding paths resolve against whatever
            /// BindingContext the cell receives, except inside the address stack, which rebinds its
            /// own context further down.
            /// </summary>
            internal object LoadDataTemplate()
            {
                BindingExtension bindingExtension = new BindingExtension();
                ColumnDefinition columnDefinition = new ColumnDefinition();
                ColumnDefinition columnDefinition2 = new ColumnDefinition();
                ColumnDefinition columnDefinition3 = new ColumnDefinition();
                RowDefinition rowDefinition = new RowDefinition();
                Image image = new Image();
                BindingExtension bindingExtension2 = new BindingExtension();
                Label label = new Label();
                BindingExtension bindingExtension3 = new BindingExtension();
                BindingExtension bindingExtension4 = new BindingExtension();
                Label label2 = new Label();
                BindingExtension bindingExtension5 = new BindingExtension();
                Label label3 = new Label();
                StackLayout stackLayout = new StackLayout();
                StackLayout stackLayout2 = new StackLayout();
                ColumnDefinition columnDefinition4 = new ColumnDefinition();
                ColumnDefinition columnDefinition5 = new ColumnDefinition();
                RowDefinition rowDefinition2 = new RowDefinition();
                RowDefinition rowDefinition3 = new RowDefinition();
                RowDefinition rowDefinition4 = new RowDefinition();
                BindingExtension bindingExtension6 = new BindingExtension();
                Label label4 = new Label();
                BindingExtension bindingExtension7 = new BindingExtension();
                Label label5 = new Label();
                BindingExtension bindingExtension8 = new BindingExtension();
                Label label6 = new Label();
                BindingExtension bindingExtension9 = new BindingExtension();
                Label label7 = new Label();
                BindingExtension bindingExtension10 = new BindingExtension();
                Label label8 = new Label();
                Grid grid = new Grid();
                Grid grid2 = new Grid();
                BoxView boxView = new BoxView();
                StackLayout stackLayout3 = new StackLayout();
                ViewCell viewCell = new ViewCell();
                // Giving the cell its own NameScope keeps names registered inside this row
                // separate from those in the page and in other rows.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);
                // Spacing 0 on the outer stack places the separator BoxView directly under the
                // content grid with no gap.
                stackLayout3.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout3.SetValue(StackLayout.SpacingProperty, 0.0);
                grid2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                grid2.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                grid2.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                // The 10-unit padding on every side insets the icon, the text and the date block
                // from the row edges, and column spacing 0 leaves the image's own right margin as
                // the only gap between columns.
                grid2.SetValue(Layout.PaddingProperty, new Thickness(10.0));
                grid2.SetValue(Grid.ColumnSpacingProperty, 0.0);
                // FindResource returns null for a missing key, and casting null to IValueConverter
                // gives a binding with no converter, so IsRunning would then reach BackgroundColor
                // unconverted.
                bindingExtension.Converter = (IValueConverter)FindResource("InProgressBackgroundColorConverter");
                bindingExtension.Path = "IsRunning";
                // ProvideValue turns the configured extension into a BindingBase that SetBinding
                // can attach. The same local is reused for every later binding, and that is fine
                // because each SetBinding takes the value it is given before the next assignment.
                BindingBase value = ((IMarkupExtension<BindingBase>)bindingExtension).ProvideValue(null);
                grid2.SetBinding(VisualElement.BackgroundColorProperty, value);
                // The three columns are Auto, star and Auto: the icon and the date block take
                // their natural widths, and the middle text column gets whatever width is left.
                columnDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid2.ColumnDefinitions.Add(columnDefinition);
                columnDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid2.ColumnDefinitions.Add(columnDefinition2);
                columnDefinition3.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid2.ColumnDefinitions.Add(columnDefinition3);
                rowDefinition.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid2.RowDefinitions.Add(rowDefinition);
                // The icon is fixed at 24 by 24 and carries a right margin of 10, so the Auto
                // column 0 resolves to about 34 units.
                image.SetValue(Grid.ColumnProperty, 0);
                image.SetValue(Grid.RowProperty, 0);
                image.SetValue(Image.AspectProperty, Aspect.AspectFit);
                image.SetValue(VisualElement.HeightRequestProperty, 24.0);
                image.SetValue(VisualElement.WidthRequestProperty, 24.0);
                image.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0, 0.0, 10.0, 0.0));
                image.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                image.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                image.SetValue(Image.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("clock_icon.png"));
                grid2.Children.Add(image);
                // The name-and-address stack sits in the star column, so long lot names and
                // addresses are limited by the space the two Auto columns leave.
                stackLayout2.SetValue(Grid.ColumnProperty, 1);
                stackLayout2.SetValue(Grid.RowProperty, 0);
                stackLayout2.SetValue(StackLayout.SpacingProperty, 0.0);
                // ParkingLotName binds against the row item itself, because this label lies
                // outside the rebinding address stack.
                bindingExtension2.Path = "ParkingLotName";
                value = ((IMarkupExtension<BindingBase>)bindingExtension2).ProvideValue(null);
                label.SetBinding(Label.TextProperty, value);
                label.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Small"));
                stackLayout2.Children.Add(label);
                bindingExtension3.Path = "ParkingLotAddress";
                value = ((IMarkupExtension<BindingBase>)bindingExtension3).ProvideValue(null);
                // Binding BindingContext to ParkingLotAddress makes that object the context of
                // this stack's children. The two labels below therefore read AddressLine1 and
                // AddressLine2 from the address, not from the row item; if ParkingLotAddress is
                // null, both labels simply get no value.
                stackLayout.SetBinding(BindableObject.BindingContextProperty, value);
                stackLayout.SetValue(StackLayout.SpacingProperty, 2.0);
                stackLayout.SetValue(Layout.PaddingProperty, new Thickness(0.0, 2.0, 0.0, 0.0));
                bindingExtension4.Path = "AddressLine1";
                value = ((IMarkupExtension<BindingBase>)bindingExtension4).ProvideValue(null);
                label2.SetBinding(Label.TextProperty, value);
                label2.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Micro"));
                // Unboxing the lookup result into Color requires the key to resolve, because a
                // null result from FindResource makes this cast throw and stops the whole row from
                // being built.
                label2.TextColor = (Color)FindResource("FormLabelColor");
                stackLayout.Children.Add(label2);
                bindingExtension5.Path = "AddressLine2";
                value = ((IMarkupExtension<BindingBase>)bindingExtension5).ProvideValue(null);
                label3.SetBinding(Label.TextProperty, value);
                label3.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Micro"));
                label3.TextColor = (Color)FindResource("FormLabelColor");
                stackLayout.Children.Add(label3);
                stackLayout2.Children.Add(stackLayout);
                grid2.Children.Add(stackLayout2);
                // The date block has no Grid.Row set, so it takes the default row 0, the only row
                // in the outer grid. In column 2 its width request of 155 sets the width of that
                // Auto column.
                grid.SetValue(Grid.ColumnProperty, 2);
                grid.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                grid.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
                grid.SetValue(Grid.RowSpacingProperty, 0.0);
                grid.SetValue(Grid.ColumnSpacingProperty, 2.0);
                grid.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                grid.SetValue(VisualElement.WidthRequestProperty, 155.0);
                // Two 50* columns split the block evenly. With a width of 155 and column spacing
                // 2, each column gets (155 - 2) / 2 = 76.5 units.
                columnDefinition4.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("50*"));
                grid.ColumnDefinitions.Add(columnDefinition4);
                columnDefinition5.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("50*"));
                grid.ColumnDefinitions.Add(columnDefinition5);
                // Three Auto rows stack the info line, the dates and the times, each as tall as
                // its content, with row spacing 0 between them.
                rowDefinition2.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid.RowDefinitions.Add(rowDefinition2);
                rowDefinition3.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid.RowDefinitions.Add(rowDefinition3);
                rowDefinition4.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid.RowDefinitions.Add(rowDefinition4);
                // Spanning both columns lets the Info text use the block's full width in row 0.
                // Right alignment and NoWrap keep it on one line flush with the right edge.
                label4.SetValue(Grid.ColumnProperty, 0);
                label4.SetValue(Grid.RowProperty, 0);
                label4.SetValue(Grid.ColumnSpanProperty, 2);
                label4.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                label4.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Small"));
                label4.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                label4.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label4.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label4.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label4.TextColor = (Color)FindResource("FormLabelColor");
                bindingExtension6.Path = "Info";
                value = ((IMarkupExtension<BindingBase>)bindingExtension6).ProvideValue(null);
                label4.SetBinding(Label.TextProperty, value);
                grid.Children.Add(label4);
                // Column 0 holds the start pair and column 1 the end pair, with dates in row 1 and
                // times in row 2. Start and end therefore read side by side, date above time.
                label5.SetValue(Grid.ColumnProperty, 0);
                label5.SetValue(Grid.RowProperty, 1);
                label5.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                bindingExtension7.Path = "StartDateString";
                value = ((IMarkupExtension<BindingBase>)bindingExtension7).ProvideValue(null);
                label5.SetBinding(Label.TextProperty, value);
                label5.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Micro"));
                label5.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                label5.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label5.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label5.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label5.TextColor = (Color)FindResource("FormLabelColor");
                grid.Children.Add(label5);
                // Medium bold text in the purple resource colour makes the start time stand out
                // from the Micro-sized date above it.
                label6.SetValue(Grid.ColumnProperty, 0);
                label6.SetValue(Grid.RowProperty, 2);
                label6.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                bindingExtension8.Path = "StartTimeString";
                value = ((IMarkupExtension<BindingBase>)bindingExtension8).ProvideValue(null);
                label6.SetBinding(Label.TextProperty, value);
                label6.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                label6.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.End);
                label6.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label6.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label6.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Medium"));
                label6.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                label6.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label6.TextColor = (Color)FindResource("TalsaliaPurpleColor");
                grid.Children.Add(label6);
                // The end-date label repeats the start-date settings in column 1, so both dates
                // line up at the same height.
                label7.SetValue(Grid.ColumnProperty, 1);
                label7.SetValue(Grid.RowProperty, 1);
                label7.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                bindingExtension9.Path = "EndDateString";
                value = ((IMarkupExtension<BindingBase>)bindingExtension9).ProvideValue(null);
                label7.SetBinding(Label.TextProperty, value);
                label7.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Micro"));
                label7.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                label7.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label7.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label7.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label7.TextColor = (Color)FindResource("FormLabelColor");
                grid.Children.Add(label7);
                // The end time mirrors the start time's size, weight and colour in column 1.
                label8.SetValue(Grid.ColumnProperty, 1);
                label8.SetValue(Grid.RowProperty, 2);
                label8.SetValue(Xamarin.Forms.View.MarginProperty, new Thickness(0.0));
                bindingExtension10.Path = "EndTimeString";
                value = ((IMarkupExtension<BindingBase>)bindingExtension10).ProvideValue(null);
                label8.SetBinding(Label.TextProperty, value);
                label8.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                label8.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.End);
                label8.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label8.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
                label8.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Medium"));
                label8.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
                label8.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label8.TextColor = (Color)FindResource("TalsaliaPurpleColor");
                grid.Children.Add(label8);
                // The date block is added to the outer grid only after all of its own children are
                // placed, then the outer grid goes into the top-level stack.
                grid2.Children.Add(grid);
                stackLayout3.Children.Add(grid2);
                // Casting a null lookup to Style just leaves the BoxView without a style rather
                // than throwing, unlike the Color casts above.
                boxView.Style = (Style)FindResource("FormSeparator");
                stackLayout3.Children.Add(boxView);
                // The ViewCell shows only this stack, so the content grid and the separator
                // together make up the whole row.
                viewCell.View = stackLayout3;
                return viewCell;
            }

            /// <summary>
            /// Lookup order decides which of several same-named resources wins. The first
            /// VisualElement in parentValues whose Resources holds the key is used, then
            /// Application.Current.Resources, otherwise null.
            /// </summary>
            private object FindResource(string key)
            {
                // A null parentValues skips straight to the application-level lookup instead of
                // throwing.
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        // Entries that are not VisualElements, or whose Resources is null, are
                        // passed over, and the search moves on to the next entry.
                        VisualElement element = parent as VisualElement;
                        object resource;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out resource))
                        {
                            return resource;
                        }
                    }
                }
                // Application.Current and its Resources are both null-checked, so code that runs
                // with no current application still reaches the null return below.
                object appResource;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out appResource))
                {
                    return appResource;
                }
                // Returning null hands the decision to the caller: reference-type casts accept it,
                // but unboxing it into Color throws.
                return null;
            }
        }
    }
}
