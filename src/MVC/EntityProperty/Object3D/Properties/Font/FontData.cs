/*
 * Plain holder for a font size, with no table refresh method.
 */
namespace MVC.EntityProperty.Object3D.Properties.Font
{
    public sealed class FontData
    {
        public int FontSize;
    }
}
