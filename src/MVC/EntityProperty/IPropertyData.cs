namespace MVC.EntityProperty
{
    public interface IPropertyData
    {
        /// <summary>
        /// Copies this data's values from the table and returns itself.
        /// </summary>
        IPropertyData UpdateFrom(PropertyObjectTable table);
    }
}
