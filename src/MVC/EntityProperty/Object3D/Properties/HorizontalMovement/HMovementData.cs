/*
 * Holds horizontal movement settings: arc path, speed, rotation speed and three flags that keep
 * movement above ground, inside sea or away from large terrain elevations. UpdateFrom copies all
 * six from the property table and returns the same instance, so it can be created and filled in
 * one expression.
 */
namespace MVC.EntityProperty.Object3D.Properties.HorizontalMovement
{
    public class HMovementData : IPropertyData
    {
        public bool HMovementIsArcPath;
        public float HMovementSpeed;
        public float RotationSpeed;
        public bool HMovementKeepAboveGround;
        public bool HMovementOnlyInsideSea;
        public bool HMovementAvoidLargeTerrainElevations;

        public IPropertyData UpdateFrom(PropertyObjectTable table)
        {
            HMovementIsArcPath = table.HMovementIsArcPath;
            HMovementSpeed = table.HMovementSpeed;
            RotationSpeed = table.RotationSpeed;
            HMovementKeepAboveGround = table.HMovementKeepAboveGround;
            HMovementOnlyInsideSea = table.HMovementOnlyInsideSea;
            HMovementAvoidLargeTerrainElevations = table.HMovementAvoidLargeTerrainElevations;
            
            return this;
        }
    }
}
