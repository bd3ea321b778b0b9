namespace MVC.EntityProperty.Object3D.Properties.Levitation
{
    /// <summary>
    /// The main section's values, copied from the table.
    /// </summary>
    public class MainData : IPropertyData
    {
        public bool IsIconOn, FacingToViewerFlag, Autoscale, Clockwise, Beldashka;
        public int FlagList;
        public float Opacity, YDeg, Height, ObjectSize, RotationSpeed;

        public IPropertyData UpdateFrom(PropertyObjectTable table)
        {
            IsIconOn = table.IsIconOn;
            FacingToViewerFlag = table.FacingToViewerFlag;
            Autoscale = table.Autoscale;
            Clockwise = table.Clockwise;
            Beldashka = table.Beldashka;
            FlagList = table.FlagList;
            Opacity = table.Opacity;
            YDeg = table.YDeg;
            Height = table.Height;
            ObjectSize = table.ObjectSize;
            RotationSpeed = table.RotationSpeed;
            return this;
        }
    }
}
