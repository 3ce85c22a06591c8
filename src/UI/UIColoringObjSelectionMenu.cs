namespace Miveno.Scripts.UI
{
    /// <summary>
    /// Menu to pick the object to colour; closed when the main menu opens.
    /// </summary>
    public class UIColoringObjSelectionMenu : UIWindow
    {
        public static UIColoringObjSelectionMenu Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleUIColoringObjSelectionMenu() => Toggle();
    }
}
