/*
 * Declares an empty internal controller class that holds no state or behavior.
 */
namespace Assets.Scripts.MVC.Controllers
{
  internal class TrackPanelController
  {
  }
}
