using Enviroment;

namespace MVC.Controllers.EntityFactory
{
    /// <summary>
    /// A toolbar tool: Execute runs it at a clicked map point.
    /// </summary>
    public abstract class EntityCreator
    {
        protected EntityCreator(EntityUploadProvider provider) => Provider = provider;

        protected EntityUploadProvider Provider { get; }

        public abstract void Execute(MapEnviroment mapEnviroment);

        public abstract void Undo();
    }
}
