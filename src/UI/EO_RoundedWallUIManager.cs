namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Menu of the rounded wall; closed when the main menu opens.
    /// </summary>
    public class EO_RoundedWallUIManager : UIWindow
    {
        public static EO_RoundedWallUIManager Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleMenu() => Toggle();
    }
}
