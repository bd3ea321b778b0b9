/*
 * A plain longitude, latitude and altitude triple. ToGeoPoint copies X, Y and Z unchanged, so the
 * names fit only when the ArcGISPoint is in a geographic reference.
 */
using Esri.GameEngine.Geometry;

namespace MVC
{
    public class GeoPoint
    {
        public double Longitude;
        public double Latitude;
        public double Altitude;
    }

    public static class GeoPointExtensions
    {
        public static GeoPoint ToGeoPoint(this ArcGISPoint point) =>
            new GeoPoint { Longitude = point.X, Latitude = point.Y, Altitude = point.Z };
    }
}
