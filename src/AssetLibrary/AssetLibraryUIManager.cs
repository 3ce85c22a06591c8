namespace Miveno.Scripts.AssetLibrary
{
    /// <summary>
    /// Asset library window for placing prefabs; toggled from the HUD.
    /// </summary>
    public class AssetLibraryUIManager : UIWindow
    {
        public static AssetLibraryUIManager Instance;

        private void Awake()
        {
            base.Awake();
            Instance = this;
        }

        public void ToggleAssetLibraryUI() => Toggle();
    }
}
