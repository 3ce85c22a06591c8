/*
 * Closes a simple information window when its serialized close button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Miveno.Scripts.UI
{
    public class FirstLoginInformationWindow : UIWindow {
        [SerializeField] private Button      closeButton; // Serialized field for the close button

        private void Awake() {
            base.Awake();
            SetupButtons();
        }
        
        private void SetupButtons() {
            // Clearing the runtime listeners first keeps the handler from being registered twice
            // if SetupButtons runs again.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(OnCloseButtonClicked);
        }
        
        private void OnCloseButtonClicked() {
            Deactivate(0); // Deactivate the window
        }
    }
    
}
