/*
 * Entity creator for tracks whose Execute and Undo are both empty, so it does nothing.
 */
using Enviroment;

namespace MVC.Controllers.EntityFactory
{
  public class TrackCreator : EntityCreator
  {
    public TrackCreator(EntityUploadProvider provider) : base(provider)
    {
    }

    public override void Execute(MapEnviroment mapEnviroment)
    {
    }

    public override void Undo()
    {
    }
  }
}
