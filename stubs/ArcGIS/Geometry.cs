// Stand-in for the ArcGIS Maps SDK's geometry types (Esri.GameEngine.Geometry), written for this project's scripts.
namespace Esri.GameEngine.Geometry
{
    public class ArcGISSpatialReference
    {
        public ArcGISSpatialReference(int wkid) => WKID = wkid;

        public int WKID { get; }
    }

    public class ArcGISPoint
    {
        public ArcGISPoint(double x, double y, double z) : this(x, y, z, null) { }

        public ArcGISPoint(double x, double y, double z, ArcGISSpatialReference spatialReference)
        {
            X = x;
            Y = y;
            Z = z;
            SpatialReference = spatialReference;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public ArcGISSpatialReference SpatialReference { get; }
    }
}
