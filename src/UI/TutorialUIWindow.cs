namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Window with the controls and first steps; toggled from the HUD.
    /// </summary>
    public class TutorialUIWindow : UIWindow
    {
        public static TutorialUIWindow Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleTutorialWindow() => Toggle();
    }
}
