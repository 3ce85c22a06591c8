namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Screenshot window; toggled from the HUD.
    /// </summary>
    public class ScreenshotController : UIWindow
    {
        public static ScreenshotController Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleScreenshotUI() => Toggle();
    }
}
