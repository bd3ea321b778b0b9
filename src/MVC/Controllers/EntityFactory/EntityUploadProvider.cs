using System.Collections.Generic;
using System.Threading.Tasks;
using MVC.EntityProperty;

namespace MVC.Controllers.EntityFactory
{
    /// <summary>
    /// Keeps the created entities, numbering them from 1, and has the scene show each one.
    /// </summary>
    public class EntityUploadProvider
    {
        private readonly SceneEntitiesController _scene;
        private readonly List<IEntityClipContext> _entities = new();

        public EntityUploadProvider(SceneEntitiesController scene) => _scene = scene;

        public Task CreateEntities(List<IEntityClipContext> contexts)
        {
            foreach (var context in contexts)
            {
                _entities.Add(context);
                context.Table.Id = _entities.Count;
                _scene.Spawn(context);
            }
            return Task.CompletedTask;
        }
    }
}
