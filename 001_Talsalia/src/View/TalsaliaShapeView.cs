/*
 * Every change to any of the six bindable properties, and every size change, rebuilds the geometry
 * of the single Path held as the view's content, so nothing is cached between draws. Draw works
 * out the stroke-inset bounds and dispatches on ShapeType. Circle and Arc compute the same centre
 * and radius from those bounds, so an indicator arc lies exactly on the outline a Circle would
 * draw. Arc maps percentages to points with PointAt and falls back to Circle for a full turn.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Talsalia.View
{
    /// <summary>
    /// Draws a shape outline StrokeWidth wide in StrokeColor, fitted into the view less its
    /// padding: a Box, a Circle, a CircleIndicator (an arc from the top, clockwise, over
    /// IndicatorPercentage of the circle) or a CircleIndicatorEx (an arc from
    /// IndicatorStartPercentage to IndicatorEndPercentage). Percentages run from 0 to 100.
    /// </summary>
    public class TalsaliaShapeView : ContentView
    {
        public static readonly BindableProperty ShapeTypeProperty = BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(TalsaliaShapeView), ShapeType.Box, propertyChanged: Redraw);

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(TalsaliaShapeView), Color.Black, propertyChanged: Redraw);

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(TalsaliaShapeView), 1f, propertyChanged: Redraw);

        public static readonly BindableProperty IndicatorPercentageProperty = BindableProperty.Create(nameof(IndicatorPercentage), typeof(float), typeof(TalsaliaShapeView), 0f, propertyChanged: Redraw);

        public static readonly BindableProperty IndicatorStartPercentageProperty = BindableProperty.Create(nameof(IndicatorStartPercentage), typeof(float), typeof(TalsaliaShapeView), 0f, propertyChanged: Redraw);

        public static readonly BindableProperty IndicatorEndPercentageProperty = BindableProperty.Create(nameof(IndicatorEndPercentage), typeof(float), typeof(TalsaliaShapeView), 0f, propertyChanged: Redraw);

        public ShapeType ShapeType
        {
            get => (ShapeType)GetValue(ShapeTypeProperty);
            set => SetValue(ShapeTypeProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public float IndicatorPercentage
        {
            get => (float)GetValue(IndicatorPercentageProperty);
            set => SetValue(IndicatorPercentageProperty, value);
        }

        public float IndicatorStartPercentage
        {
            get => (float)GetValue(IndicatorStartPercentageProperty);
            set => SetValue(IndicatorStartPercentageProperty, value);
        }

        public float IndicatorEndPercentage
        {
            get => (float)GetValue(IndicatorEndPercentageProperty);
            set => SetValue(IndicatorEndPercentageProperty, value);
        }

        /// <summary>
        /// Stretch.None keeps the geometry at the coordinates Draw computes instead of scaling it
        /// to fill the view.
        /// </summary>
        private readonly Path _path = new Path { Aspect = Stretch.None };

        public TalsaliaShapeView()
        {
            Content = _path;
            // Width and Height are only meaningful after layout, so drawing also runs on every
            // size change; until they are large enough Draw clears the path.
            SizeChanged += (sender, e) => Draw();
        }

        /// <summary>
        /// Shared change callback for all six properties: any of them invalidates the whole
        /// geometry, so a new value shows at once.
        /// </summary>
        private static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((TalsaliaShapeView)bindable).Draw();
        }

        private void Draw()
        {
            // Stroke colour and thickness are reapplied on every draw, so a colour or width change
            // takes the same path as a shape change.
            _path.Stroke = new SolidColorBrush(StrokeColor);
            _path.StrokeThickness = StrokeWidth;

            // The stroke is centred on the outline, so the outline is inset by half its width.
            var inset = StrokeWidth / 2;
            // Example: a 100 by 60 view with padding 10 on every side and StrokeWidth 4 gives
            // width 100 - 20 - 4 = 76 and height 60 - 20 - 4 = 36, placed at (2, 2).
            var width = Width - Padding.HorizontalThickness - StrokeWidth;
            var height = Height - Padding.VerticalThickness - StrokeWidth;
            // A view too small for its padding and stroke draws nothing instead of a shape with
            // negative size.
            if (width <= 0 || height <= 0)
            {
                _path.Data = null;
                return;
            }

            var bounds = new Rectangle(inset, inset, width, height);
            switch (ShapeType)
            {
                case ShapeType.Box:
                    _path.Data = new RectangleGeometry(bounds);
                    break;
                case ShapeType.Circle:
                    _path.Data = Circle(bounds);
                    break;
                case ShapeType.CircleIndicator:
                    _path.Data = Arc(bounds, 0, IndicatorPercentage);
                    break;
                case ShapeType.CircleIndicatorEx:
                    _path.Data = Arc(bounds, IndicatorStartPercentage, IndicatorEndPercentage);
                    break;
            }
        }

        private static Geometry Circle(Rectangle bounds)
        {
            // The circle is the largest that fits the shorter side, centred in the bounds, so a
            // non-square view still gets a circle and not an ellipse; 76 by 36 gives radius 18.
            var radius = Math.Min(bounds.Width, bounds.Height) / 2;
            return new EllipseGeometry(bounds.Center, radius, radius);
        }

        private static Geometry Arc(Rectangle bounds, float startPercentage, float endPercentage)
        {
            // Both ends are clamped to 0..100 first, so 120 acts as 100 and -5 as 0.
            var start = Math.Max(0, Math.Min(100, startPercentage));
            var end = Math.Max(0, Math.Min(100, endPercentage));
            // An empty or reversed range draws nothing; the arc never wraps past the top from a
            // later start to an earlier end.
            if (end <= start)
            {
                return null;
            }
            // A full turn would start and end on the same point, which an arc segment renders as
            // nothing, so the whole circle is drawn instead.
            if (end - start >= 100)
            {
                return Circle(bounds);
            }

            var radius = Math.Min(bounds.Width, bounds.Height) / 2;
            var figure = new PathFigure { StartPoint = PointAt(bounds.Center, radius, start), IsClosed = false };
            // Sweeps clockwise from start to end; the large-arc flag is set past half a turn, so
            // 10 to 75 (65 percent) takes the long way round.
            figure.Segments.Add(new ArcSegment(PointAt(bounds.Center, radius, end), new Size(radius, radius), 0, SweepDirection.Clockwise, end - start > 50));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// The point on the circle that lies the given percentage of a turn clockwise from the top.
        /// </summary>
        private static Point PointAt(Point center, double radius, double percentage)
        {
            // Example: 25 percent gives an angle of π/2, so sin is 1 and cos 0 and the point lies
            // right of the centre; screen Y grows downwards, hence the minus that puts 0 at the
            // top.
            var angle = percentage / 100 * 2 * Math.PI;
            return new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
        }
    }
}
