/*
 * Holds an object's animation settings. UpdateFrom copies the enabled flag, random-start flag and
 * speed from the table and returns the same instance, so a call can be chained.
 */
namespace MVC.EntityProperty.Object3D.Properties.Animation {
    public class AnimationData : IPropertyData {
        public bool Enabled;
        public bool RandomStart;
        public float Speed;
        public IPropertyData UpdateFrom(PropertyObjectTable table) {
            Enabled = table.AnimationEnabled;
            RandomStart = table.AnimationRandomStart;
            Speed = table.AnimationSpeed;

            return this;
        }
    }
}
