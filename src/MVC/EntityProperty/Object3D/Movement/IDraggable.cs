namespace MVC.EntityProperty.Object3D.Movement
{
    /// <summary>
    /// Marks a scene object the drag controller may move.
    /// </summary>
    public interface IDraggable
    {
    }
}
