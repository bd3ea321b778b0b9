/*
 * Holds the X and Z rotation in degrees. UpdateFrom refreshes both from the table's rotation
 * fields and returns the same instance.
 */
namespace MVC.EntityProperty.Object3D.Properties.Axis
{
    public class AxisData : IPropertyData
    {
        public float XDeg;
        public float ZDeg;

        public IPropertyData UpdateFrom(PropertyObjectTable table)
        {
            XDeg = table.RotationXDeg;
            ZDeg = table.RotationZDeg;

            return this;
        }
    }
}
