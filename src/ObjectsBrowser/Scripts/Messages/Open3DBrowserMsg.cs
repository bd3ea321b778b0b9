using MVC;

namespace ObjectsBrowser.Scripts.Messages
{
    /// <summary>
    /// Opens the 3D object browser: NewObject to place a new object at (X, Y) = (longitude,
    /// latitude), otherwise for the object in Context.
    /// </summary>
    public class Open3DBrowserMsg
    {
        public float X;
        public float Y;
        public float Z;
        public bool NewObject;
        public IEntityClipContext Context;
    }
}
