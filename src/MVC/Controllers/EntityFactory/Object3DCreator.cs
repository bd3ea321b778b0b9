/*
 * Map-click creator for 3D objects. Execute publishes an Open3DBrowserMsg on the default
 * dispatcher with the clicked point's X, Y and Z cast to float and NewObject set; Undo does
 * nothing.
 */
using Enviroment;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Messages;

namespace MVC.Controllers.EntityFactory
{
  public class Object3DCreator : EntityCreator
  {
    public Object3DCreator(EntityUploadProvider provider) : base(provider)
    {
    }

    public override void Execute(MapEnviroment enviroment)
    {
      Dispatcher.Default.Pub(new Open3DBrowserMsg()
      {
        X = (float)enviroment.ArcGISPoint.X,
        Y = (float)enviroment.ArcGISPoint.Y,
        Z = (float)enviroment.ArcGISPoint.Z,
        NewObject = true
      });
    }

    public override void Undo()
    {
    }
  }
}
