namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Panel of emotes for the avatar; toggled from the HUD.
    /// </summary>
    public class EmotePanelController : UIWindow
    {
        public static EmotePanelController Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleEmotePanel() => Toggle();
    }
}
