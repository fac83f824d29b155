// Stand-in for the TK.CustomMap NuGet package, which is not served here: TKCustomMap keeps what a map
// shows (pins, polygons, the region and centre it was moved to, the selected pin) as bindable
// properties; TapPin and TapPolygon act as a finger on the map would, and Describe writes the map
// out as text for a screen that has no map to draw. DescribeOnScreen and TapOnScreen are the hooks
// the Android stand-in's text screen calls: pins are found by title, polygons by their label, which
// is ItemTemplate's text drawn for the polygon (the app's template shows a zone's code).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using TK.CustomMap.Overlays;
using Xamarin.Forms;

namespace TK.CustomMap
{
    public class TKCustomMap : View
    {
        public static readonly BindableProperty CustomPinsProperty =
            BindableProperty.Create(nameof(CustomPins), typeof(IEnumerable<TKCustomMapPin>), typeof(TKCustomMap));
        public static readonly BindableProperty PolygonsProperty =
            BindableProperty.Create(nameof(Polygons), typeof(IEnumerable<TKPolygon>), typeof(TKCustomMap));
        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(TKCustomMapPin), typeof(TKCustomMap), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty PinSelectedCommandProperty =
            BindableProperty.Create(nameof(PinSelectedCommand), typeof(ICommand), typeof(TKCustomMap));
        public static readonly BindableProperty PolygonClickedCommandProperty =
            BindableProperty.Create(nameof(PolygonClickedCommand), typeof(ICommand), typeof(TKCustomMap));
        public static readonly BindableProperty MapCenterProperty =
            BindableProperty.Create(nameof(MapCenter), typeof(Position), typeof(TKCustomMap), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (map, oldValue, newValue) => ((TKCustomMap)map).OnMapCenterChanged((Position)newValue));
        public static readonly BindableProperty MapRegionProperty =
            BindableProperty.Create(nameof(MapRegion), typeof(MapSpan), typeof(TKCustomMap), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (map, oldValue, newValue) => ((TKCustomMap)map).OnMapRegionChanged((MapSpan)newValue));
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(TKCustomMap), false);
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TKCustomMap));

        public IEnumerable<TKCustomMapPin> CustomPins
        {
            get { return (IEnumerable<TKCustomMapPin>)GetValue(CustomPinsProperty); }
            set { SetValue(CustomPinsProperty, value); }
        }

        public IEnumerable<TKPolygon> Polygons
        {
            get { return (IEnumerable<TKPolygon>)GetValue(PolygonsProperty); }
            set { SetValue(PolygonsProperty, value); }
        }

        public TKCustomMapPin SelectedPin
        {
            get { return (TKCustomMapPin)GetValue(SelectedPinProperty); }
            set { SetValue(SelectedPinProperty, value); }
        }

        public ICommand PinSelectedCommand
        {
            get { return (ICommand)GetValue(PinSelectedCommandProperty); }
            set { SetValue(PinSelectedCommandProperty, value); }
        }

        public ICommand PolygonClickedCommand
        {
            get { return (ICommand)GetValue(PolygonClickedCommandProperty); }
            set { SetValue(PolygonClickedCommandProperty, value); }
        }

        public Position MapCenter
        {
            get { return (Position)GetValue(MapCenterProperty); }
            set { SetValue(MapCenterProperty, value); }
        }

        public MapSpan MapRegion
        {
            get { return (MapSpan)GetValue(MapRegionProperty); }
            set { SetValue(MapRegionProperty, value); }
        }

        public bool IsShowingUser
        {
            get { return (bool)GetValue(IsShowingUserProperty); }
            set { SetValue(IsShowingUserProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// A tap on a pin selects it and runs PinSelectedCommand. Tapping the pin that is already
        /// selected does nothing, as on the real map, until the selection is cleared.
        /// </summary>
        public void TapPin(TKCustomMapPin pin)
        {
            if (pin == null || pin == SelectedPin)
                return;

            SelectedPin = pin;
            if (PinSelectedCommand?.CanExecute(pin) == true)
                PinSelectedCommand.Execute(pin);
        }

        /// <summary>A tap inside a polygon runs PolygonClickedCommand with it.</summary>
        public void TapPolygon(TKPolygon polygon)
        {
            if (polygon != null && PolygonClickedCommand?.CanExecute(polygon) == true)
                PolygonClickedCommand.Execute(polygon);
        }

        /// <summary>The map as text: the region, the visible pins and the polygons, one per line.</summary>
        public string Describe()
        {
            var text = new StringBuilder();
            text.Append("Map centre ").Append(MapCenter?.ToString() ?? "not set");
            if (MapRegion != null)
                text.Append(", radius ").Append(Math.Round(MapRegion.Radius.Meters)).Append(" m");
            if (IsShowingUser)
                text.Append(", showing the user");
            text.AppendLine();

            foreach (var pin in (CustomPins ?? Enumerable.Empty<TKCustomMapPin>()).Where(p => p.IsVisible))
            {
                text.Append("Pin ").Append(pin.Title);
                if (!string.IsNullOrEmpty(pin.Subtitle))
                    text.Append(" (").Append(pin.Subtitle).Append(")");
                text.Append(" at ").Append(pin.Position).Append(pin == SelectedPin ? " [selected]" : "").AppendLine();
            }

            var polygons = (Polygons ?? Enumerable.Empty<TKPolygon>()).ToList();
            for (int i = 0; i < polygons.Count; i++)
            {
                var corners = polygons[i].Coordinates ?? new List<Position>();
                var label = Label(polygons[i]);
                text.Append("Polygon ").Append(i + 1).Append(string.IsNullOrEmpty(label) ? "" : " " + label).Append(": ").Append(corners.Count).Append(" corners");
                if (corners.Count > 0)
                    text.Append(" around ").Append(new Position(corners.Average(c => c.Latitude), corners.Average(c => c.Longitude)));
                text.AppendLine();
            }

            return text.ToString().TrimEnd();
        }

        public string DescribeOnScreen() => Describe();

        /// <summary>A tap on the text screen: a visible pin by its title (or "Pin title", as shown), else a polygon by its label.</summary>
        public bool TapOnScreen(string text)
        {
            bool Same(string s) => string.Equals(s?.Trim(), text?.Trim(), StringComparison.OrdinalIgnoreCase);
            var pin = (CustomPins ?? Enumerable.Empty<TKCustomMapPin>()).FirstOrDefault(p => p.IsVisible && (Same(p.Title) || Same("Pin " + p.Title)));
            if (pin != null)
            {
                TapPin(pin);
                return true;
            }
            var polygon = (Polygons ?? Enumerable.Empty<TKPolygon>()).FirstOrDefault(p => Same(Label(p)));
            if (polygon != null)
                TapPolygon(polygon);
            return polygon != null;
        }

        /// <summary>The texts of ItemTemplate's view bound to the polygon, or null without a template.</summary>
        string Label(TKPolygon polygon)
        {
            if (!(ItemTemplate?.CreateContent() is View view))
                return null;
            view.BindingContext = polygon;
            return string.Join(" ", Texts(view).Where(t => !string.IsNullOrWhiteSpace(t))).Trim();
        }

        static IEnumerable<string> Texts(Element e) =>
            e is Label label ? new[] { label.Text } : ((IElementController)e).LogicalChildren.SelectMany(Texts);

        void OnMapRegionChanged(MapSpan region)
        {
            // Moving the map to a region moves its centre there as well.
            if (region != null && !Equals(region.Center, MapCenter))
                MapCenter = region.Center;
        }

        void OnMapCenterChanged(Position center)
        {
            // Moving the centre keeps the zoom: the region follows with the same radius.
            if (center != null && MapRegion != null && !Equals(MapRegion.Center, center))
                MapRegion = MapSpan.FromCenterAndRadius(center, MapRegion.Radius);
        }
    }
}
