/*
 * Pairs an entity's table with its extra data. An object also carries its editable property table,
 * while a placemark has only its table. The explicit IEntityContext.Table lets shared code read
 * either one as an EntityTable.
 */
namespace MVC
{
    public interface IEntityContext
    {
        EntityTable Table { get; }
    }

    public interface IEntityClipContext : IEntityContext
    {
    }

    public class ObjectContext : IEntityClipContext
    {
        public ObjectTable Table { get; set; }
        public PropertyObjectTable PropertyTable { get; set; }
        EntityTable IEntityContext.Table => Table;
    }

    public class PlacemarkContext : IEntityClipContext
    {
        public PlacemarkTable Table { get; set; }
        EntityTable IEntityContext.Table => Table;
    }
}
