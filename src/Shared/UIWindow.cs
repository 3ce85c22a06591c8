namespace Miveno
{
    /// <summary>
    /// A panel that stands as a window of its own.
    /// </summary>
    public class UIWindow : UIPanel
    {
    }
}
