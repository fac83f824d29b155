// Stand-in for the TK.CustomMap NuGet package, which is not served here: the observable pin and
// polygon models the map draws.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TK.CustomMap
{
    public abstract class TKBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    public class TKCustomMapPin : TKBase
    {
        string title;
        string subtitle;
        Position position;
        bool isCalloutClickable;
        bool showCallout;
        ImageSource image;
        Point anchor;
        bool isDraggable;
        bool isVisible = true;

        public string Title { get => title; set => SetField(ref title, value); }
        public string Subtitle { get => subtitle; set => SetField(ref subtitle, value); }
        public Position Position { get => position; set => SetField(ref position, value); }
        public bool IsCalloutClickable { get => isCalloutClickable; set => SetField(ref isCalloutClickable, value); }
        public bool ShowCallout { get => showCallout; set => SetField(ref showCallout, value); }
        public ImageSource Image { get => image; set => SetField(ref image, value); }
        public Point Anchor { get => anchor; set => SetField(ref anchor, value); }
        public bool IsDraggable { get => isDraggable; set => SetField(ref isDraggable, value); }
        public bool IsVisible { get => isVisible; set => SetField(ref isVisible, value); }
    }
}

namespace TK.CustomMap.Overlays
{
    public abstract class TKOverlay : TKBase
    {
        Color color;

        public Color Color { get => color; set => SetField(ref color, value); }
    }

    public class TKPolygon : TKOverlay
    {
        List<Position> coordinates = new List<Position>();
        Color strokeColor;
        float strokeWidth;

        public List<Position> Coordinates { get => coordinates; set => SetField(ref coordinates, value); }
        public Color StrokeColor { get => strokeColor; set => SetField(ref strokeColor, value); }
        public float StrokeWidth { get => strokeWidth; set => SetField(ref strokeWidth, value); }
    }
}
