/*
 * Plain data rows for map entities: a shared id pair, then the fields for objects and placemarks.
 * SectionViewBase.ResetProperty copies PropertyObjectTable values by name through Type.GetField.
 * That method finds only public fields, so renaming one or turning it into a property breaks
 * resets for it.
 */
namespace MVC
{
    public class EntityTable
    {
        /// <summary>
        /// Id and EventTableId together, with the context type, identify a spawned entity in
        /// SceneEntitiesController.GetObjectById.
        /// </summary>
        public int Id;
        public int EventTableId;
    }

    public class ObjectTable : EntityTable
    {
        /// <summary>
        /// These are degrees, because Spawn passes them to an ArcGISPoint in WGS84.
        /// </summary>
        public double Longitude;
        public double Latitude;
        public string PrefabId;
        public string ImageUrl;
        public byte[] ImageData;
    }

    public class PlacemarkTable : EntityTable
    {
        public string Name;
        public double Longitude;
        public double Latitude;
        public double Altitude;
        public int FontColor;
        public int Color;
        public string IconUrl;
    }

    /// <summary>
    /// A 3D object's editable properties; PropertiesDefaults.json holds the same fields.
    /// </summary>
    public class PropertyObjectTable
    {
        public bool IsIconOn, FacingToViewerFlag, Autoscale, Clockwise, Beldashka;
        public int FlagList;
        /// <summary>
        /// Spawn uses Height as the object's altitude above the clicked point.
        /// </summary>
        public float Opacity, YDeg, Height, ObjectSize, RotationSpeed;
        public bool AnimationEnabled, AnimationRandomStart;
        public float AnimationSpeed, RotationXDeg, RotationZDeg;
        public bool HMovementIsArcPath;
        public float HMovementSpeed;
        public bool HMovementKeepAboveGround, HMovementOnlyInsideSea, HMovementAvoidLargeTerrainElevations;
    }
}
