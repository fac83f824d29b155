// Stand-in for the TK.CustomMap NuGet package, which is not served here: its geographic types.
// Position is a class, not a struct: the app keeps "no centre yet" as null and tests it with
// "!= null" (SearchCenter, MapCenter), which only a reference type makes a real check.
using System;
using System.Globalization;

namespace TK.CustomMap
{
    public class Position : IEquatable<Position>
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => other != null && Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => Equals(obj as Position);
        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.00000}, {1:0.00000}", Latitude, Longitude);
    }

    public struct Distance
    {
        Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    /// <summary>The visible region of a map: a centre and the radius shown around it.</summary>
    public sealed class MapSpan : IEquatable<MapSpan>
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);

        public bool Equals(MapSpan other) => other != null && Equals(Center, other.Center) && Radius.Meters == other.Radius.Meters;
        public override bool Equals(object obj) => Equals(obj as MapSpan);
        public override int GetHashCode() => (Center, Radius.Meters).GetHashCode();
    }
}
