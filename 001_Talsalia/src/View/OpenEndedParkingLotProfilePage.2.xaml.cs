/*
 * Builds the visual tree for one item of a data template: a vertical stack holding a grid of four
 * caption/value label rows, followed by a separator. Captions come from localized resource
 * strings. The value labels bind to the item's PlugType, Power, IsCableAttached and
 * ChargerNumberInfoString properties. Every style and the converter are fetched through
 * FindResource, which searches the elements in parentValues first and then the application's
 * resources.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Talsalia.Resource;

namespace Talsalia.View
{
    public partial class OpenEndedParkingLotProfilePage : BindableContentPage
    {
        private sealed partial class bk
        {
            /// <summary>
            /// Creates a new, independent tree on each call. The bindings set no Source, so they
            /// resolve against whatever BindingContext the templated host gives the returned stack.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var container = new StackLayout();
                // Gives each generated tree its own name scope, kept apart from the page's scope
                // and from other item copies.
                NameScope.SetNameScope(container, new NameScope());
                // Zero spacing places the separator directly under the grid with no gap.
                container.Spacing = 0d;

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(15d, 5d, 10d, 5d)
                };
                // Two star columns of equal weight (50 and 50) split the available width in half
                // between captions and values.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                // Four auto rows, one per caption/value pair; each row is as tall as its tallest
                // label.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Charger plug type
                var plugTypeLabel = new Label();
                Grid.SetRow(plugTypeLabel, 0);
                Grid.SetColumn(plugTypeLabel, 0);
                // A missing style key makes FindResource throw, so the whole template creation
                // fails rather than falling back to a default style.
                plugTypeLabel.Style = (Style)FindResource("SettingsBlockLabelStyle");
                plugTypeLabel.Text = TalsaliaResources.ChargerPlugTypeLabelText;
                grid.Children.Add(plugTypeLabel);

                var plugTypeValue = new Label();
                Grid.SetRow(plugTypeValue, 0);
                Grid.SetColumn(plugTypeValue, 1);
                plugTypeValue.Style = (Style)FindResource("SettingsBlockRightLabelStyle");
                plugTypeValue.SetBinding(Label.TextProperty, new Binding("PlugType"));
                grid.Children.Add(plugTypeValue);

                // Max power
                var maxPowerLabel = new Label();
                Grid.SetRow(maxPowerLabel, 1);
                Grid.SetColumn(maxPowerLabel, 0);
                maxPowerLabel.Style = (Style)FindResource("SettingsBlockLabelStyle");
                maxPowerLabel.Text = TalsaliaResources.ChargerMaxPowerLabelText;
                grid.Children.Add(maxPowerLabel);

                var maxPowerValue = new Label();
                Grid.SetRow(maxPowerValue, 1);
                Grid.SetColumn(maxPowerValue, 1);
                maxPowerValue.Style = (Style)FindResource("SettingsBlockRightLabelStyle");
                // N1 gives one decimal place with the current culture's group separators, e.g.
                // Power 22 shows "22.0 kW" and 1234.5 shows "1,234.5 kW" under an en-US culture.
                maxPowerValue.SetBinding(Label.TextProperty, new Binding("Power", stringFormat: "{0:N1} kW"));
                grid.Children.Add(maxPowerValue);

                // Cable attached
                var cableAttachedLabel = new Label();
                Grid.SetRow(cableAttachedLabel, 2);
                Grid.SetColumn(cableAttachedLabel, 0);
                cableAttachedLabel.Style = (Style)FindResource("SettingsBlockLabelStyle");
                cableAttachedLabel.Text = TalsaliaResources.ChargerCableAttachedLabelText;
                grid.Children.Add(cableAttachedLabel);

                var cableAttachedValue = new Label();
                Grid.SetRow(cableAttachedValue, 2);
                Grid.SetColumn(cableAttachedValue, 1);
                cableAttachedValue.Style = (Style)FindResource("SettingsBlockRightLabelStyle");
                // The resource is cast directly, so a non-converter under this key throws
                // InvalidCastException here.
                var cableAttachedConverter = (IValueConverter)FindResource("CableAttachedConverter");
                cableAttachedValue.SetBinding(Label.TextProperty, new Binding("IsCableAttached", converter: cableAttachedConverter));
                grid.Children.Add(cableAttachedValue);

                // Total and free spaces
                var totalSpacesLabel = new Label();
                Grid.SetRow(totalSpacesLabel, 3);
                Grid.SetColumn(totalSpacesLabel, 0);
                totalSpacesLabel.Style = (Style)FindResource("SettingsBlockLabelStyle");
                totalSpacesLabel.Text = TalsaliaResources.TotalAndFree;
                grid.Children.Add(totalSpacesLabel);

                var totalSpacesValue = new Label();
                Grid.SetRow(totalSpacesValue, 3);
                Grid.SetColumn(totalSpacesValue, 1);
                totalSpacesValue.Style = (Style)FindResource("SettingsBlockRightLabelStyle");
                totalSpacesValue.SetBinding(Label.TextProperty, new Binding("ChargerNumberInfoString"));
                grid.Children.Add(totalSpacesValue);

                container.Children.Add(grid);

                var separator = new BoxView();
                separator.Style = (Style)FindResource("FormSeparator");
                container.Children.Add(separator);

                return container;
            }

            /// <summary>
            /// Returns the first match in parentValues order, so a nearer entry shadows the same
            /// key further along the list or at application level. Entries that are not
            /// VisualElements are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // The null-conditional lets a missing Application instance fall through to the
                // exception instead of throwing a null reference error.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
