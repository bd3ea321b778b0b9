/*
 * The 3D object browser publishes this each time it closes; it carries no data.
 */
namespace ObjectsBrowser.Scripts.Messages
{
    public class Close3DBrowserMsg
    {
    }
}
