/*
 * Declares an empty public controller class that holds no state or behavior.
 */
namespace Assets.Scripts.MVC.Controllers.Entities
{
  public class EntityPanelController
  {
  }
}
