// Stand-in for the TK.CustomMap NuGet package, which is not served here: its port of the Google Maps
// polygon utilities. ContainsLocation counts crossings of a ray to the north pole with the polygon's
// edges, taken as great circles (geodesic) or rhumb lines; IsLocationOnEdge measures the distance
// from the point to each edge on a sphere of the Earth's mean radius and compares it with the
// tolerance in metres.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TK.CustomMap.Utilities
{
    public static class GmsPolyUtil
    {
        const double EarthRadiusMeters = 6371009;

        public static bool ContainsLocation(Position point, IEnumerable<Position> polygon, bool geodesic)
        {
            var corners = polygon.ToList();
            if (corners.Count == 0)
                return false;

            double lat3 = Radians(point.Latitude), lng3 = Radians(point.Longitude);
            double lat1 = Radians(corners[corners.Count - 1].Latitude), lng1 = Radians(corners[corners.Count - 1].Longitude);
            int crossings = 0;
            foreach (var corner in corners)
            {
                double dLng3 = Wrap(lng3 - lng1);
                // The point is a corner.
                if (lat3 == lat1 && dLng3 == 0)
                    return true;

                double lat2 = Radians(corner.Latitude), lng2 = Radians(corner.Longitude);
                if (Crosses(lat1, lat2, Wrap(lng2 - lng1), lat3, dLng3, geodesic))
                    crossings++;
                lat1 = lat2;
                lng1 = lng2;
            }
            return crossings % 2 != 0;
        }

        public static bool IsLocationOnEdge(Position point, IEnumerable<Position> polygon, bool geodesic, double tolerance)
        {
            var corners = polygon.ToList();
            if (corners.Count == 0)
                return false;

            double angle = tolerance / EarthRadiusMeters, havTolerance = Hav(angle);
            double lat3 = Radians(point.Latitude), lng3 = Radians(point.Longitude);
            double lat1 = Radians(corners[corners.Count - 1].Latitude), lng1 = Radians(corners[corners.Count - 1].Longitude);
            foreach (var corner in corners)
            {
                double lat2 = Radians(corner.Latitude), lng2 = Radians(corner.Longitude);
                if (geodesic ? OnGreatCircleSegment(lat1, lng1, lat2, lng2, lat3, lng3, havTolerance)
                             : OnRhumbSegment(lat1, lng1, lat2, lng2, lat3, lng3, angle, havTolerance))
                    return true;
                lat1 = lat2;
                lng1 = lng2;
            }
            return false;
        }

        /// <summary>
        /// Whether the edge from (lat1, 0) to (lat2, lng2) crosses the meridian lng3 north of lat3,
        /// longitudes taken relative to the edge's start.
        /// </summary>
        static bool Crosses(double lat1, double lat2, double lng2, double lat3, double lng3, bool geodesic)
        {
            // Both ends on the same side of lng3, or a pole involved.
            if ((lng3 >= 0 && lng3 >= lng2) || (lng3 < 0 && lng3 < lng2))
                return false;
            if (lat3 <= -Math.PI / 2 || lat1 <= -Math.PI / 2 || lat2 <= -Math.PI / 2 || lat1 >= Math.PI / 2 || lat2 >= Math.PI / 2 || lng2 <= -Math.PI)
                return false;

            double linearLat = (lat1 * (lng2 - lng3) + lat2 * lng3) / lng2;
            // Northern hemisphere and the point under the straight lat-lng line, or southern and above.
            if (lat1 >= 0 && lat2 >= 0 && lat3 < linearLat)
                return false;
            if (lat1 <= 0 && lat2 <= 0 && lat3 >= linearLat)
                return true;
            if (lat3 >= Math.PI / 2)
                return true;

            // Compare lat3 with the edge's latitude at lng3 through a strictly increasing function.
            return geodesic
                ? Math.Tan(lat3) >= (Math.Tan(lat1) * Math.Sin(lng2 - lng3) + Math.Tan(lat2) * Math.Sin(lng3)) / Math.Sin(lng2)
                : Mercator(lat3) >= (Mercator(lat1) * (lng2 - lng3) + Mercator(lat2) * lng3) / lng2;
        }

        static bool OnGreatCircleSegment(double lat1, double lng1, double lat2, double lng2, double lat3, double lng3, double havTolerance)
        {
            double havDist13 = HavDistance(lat1, lat3, lng1 - lng3);
            double havDist23 = HavDistance(lat2, lat3, lng2 - lng3);
            if (havDist13 <= havTolerance || havDist23 <= havTolerance)
                return true;

            // Cross-track distance from the point to the edge's great circle.
            double havCrossTrack = HavFromSin(SinFromHav(havDist13) * SinDeltaBearing(lat1, lng1, lat2, lng2, lat3, lng3));
            if (havCrossTrack > havTolerance)
                return false;

            // Along-track: the foot of the perpendicular must lie between the edge's ends.
            double havDist12 = HavDistance(lat1, lat2, lng1 - lng2);
            double term = havDist12 + havCrossTrack * (1 - 2 * havDist12);
            if (havDist13 > term || havDist23 > term)
                return false;
            if (havDist12 < 0.74)
                return true;

            double cosCrossTrack = 1 - 2 * havCrossTrack;
            double a = (havDist13 - havCrossTrack) / cosCrossTrack, b = (havDist23 - havCrossTrack) / cosCrossTrack;
            double sa = Math.Sqrt(a * (1 - a)), sb = Math.Sqrt(b * (1 - b));
            return 2 * (sa + sb - 2 * (sa * b + sb * a)) > 0;
        }

        /// <summary>Nearest point of the edge in Mercator space (where a rhumb line is straight), then its distance.</summary>
        static bool OnRhumbSegment(double lat1, double lng1, double lat2, double lng2, double lat3, double lng3, double angle, double havTolerance)
        {
            if (Math.Max(lat1, lat2) < lat3 - angle || Math.Min(lat1, lat2) > lat3 + angle)
                return false;

            double y1 = Mercator(lat1), y2 = Mercator(lat2), y3 = Mercator(lat3), dy = y2 - y1;
            double x2 = Wrap(lng2 - lng1), x3Base = Wrap(lng3 - lng1), len2 = x2 * x2 + dy * dy;
            foreach (var x3 in new[] { x3Base, x3Base + 2 * Math.PI, x3Base - 2 * Math.PI })
            {
                double t = len2 <= 0 ? 0 : Math.Max(0, Math.Min(1, (x3 * x2 + (y3 - y1) * dy) / len2));
                double latClosest = 2 * Math.Atan(Math.Exp(y1 + t * dy)) - Math.PI / 2;
                if (HavDistance(lat3, latClosest, x3 - t * x2) < havTolerance)
                    return true;
            }
            return false;
        }

        /// <summary>Sine of the angle at point 1 between the directions to point 3 and to point 2.</summary>
        static double SinDeltaBearing(double lat1, double lng1, double lat2, double lng2, double lat3, double lng3)
        {
            double sinLat1 = Math.Sin(lat1), cosLat2 = Math.Cos(lat2), cosLat3 = Math.Cos(lat3);
            double lng31 = lng3 - lng1, lng21 = lng2 - lng1;
            double a = Math.Sin(lng31) * cosLat3;
            double c = Math.Sin(lng21) * cosLat2;
            double b = Math.Sin(lat3 - lat1) + 2 * sinLat1 * cosLat3 * Hav(lng31);
            double d = Math.Sin(lat2 - lat1) + 2 * sinLat1 * cosLat2 * Hav(lng21);
            double denom = (a * a + b * b) * (c * c + d * d);
            return denom <= 0 ? 1 : (a * d - b * c) / Math.Sqrt(denom);
        }

        static double Radians(double degrees) => degrees * Math.PI / 180;
        static double Wrap(double lng) => lng >= -Math.PI && lng < Math.PI ? lng : ((lng + Math.PI) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI) - Math.PI;
        static double Mercator(double lat) => Math.Log(Math.Tan(lat * 0.5 + Math.PI / 4));
        static double Hav(double x) => Math.Sin(x * 0.5) * Math.Sin(x * 0.5);
        static double HavDistance(double lat1, double lat2, double dLng) => Hav(lat1 - lat2) + Hav(dLng) * Math.Cos(lat1) * Math.Cos(lat2);
        static double SinFromHav(double h) => 2 * Math.Sqrt(h * (1 - h));
        static double HavFromSin(double x) => x * x / (1 + Math.Sqrt(1 - x * x)) * 0.5;
    }
}
